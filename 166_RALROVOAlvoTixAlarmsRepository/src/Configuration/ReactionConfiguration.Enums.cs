using System;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.AlarmsRepository.Configuration
{
	/// <summary>
	/// Flags: Read | Write is 3.
	/// </summary>
	[Flags]
	public enum GSMAccessRight
	{
		None = 0,
		Read = 1,
		Write = 2
	}

	/// <summary>
	/// The order of values matters; None means no reaction.
	/// </summary>
	public enum UsedSettings
	{
		None,
		Individual,
		Common,
		// the mode a new settings object starts with (the IDE's property grid marks it as default)
		Default = None
	}
}
