using System;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
	/// <summary>
	/// Editors a property grid descriptor is meant for
	/// </summary>
	[Flags]
	public enum TargetEditor
	{
		/// <summary>
		/// No editor
		/// </summary>
		NotDefined = 0,
		/// <summary>
		/// Variable browser
		/// </summary>
		VariableBrowser = 1,
		/// <summary>
		/// FBD editor
		/// </summary>
		FBDEditor = 2,
		/// <summary>
		/// All editors
		/// </summary>
		All = 3,
	}
}
