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
		/// The editors 282's TPG/alarm descriptors name (None is no editor)
		/// </summary>
		None = NotDefined,
		Runtime = 4,
		Dialog = 8,
		ST = 16,
		TPG = 32,
		/// <summary>
		/// All editors
		/// </summary>
		All = 63,
	}
}
