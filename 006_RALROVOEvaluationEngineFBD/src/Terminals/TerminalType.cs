using System;

namespace RALROVO.EvaluationEngine.FBD.Terminals
{
	/// <summary>
	/// Enum describing the kind of the hook.
	/// </summary>
	public enum TerminalType
	{
		/// <summary>
		/// Plural names; each value names a group of terminals.
		/// </summary>
		Inputs,
		Outputs,
		Parameters
	} // enum TerminalType
}
