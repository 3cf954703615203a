using System;

namespace RALROVO.EvaluationEngine.FBD.UI
{
	/// <summary>
	/// Interface for RCIGStandalone.FBDEditor.
	/// Used by editor to get image for the FB and extended default file.
	/// </summary>
	public interface IFBDEditorAccess
	{
		/// <summary>
		/// Types for which GetEditor can be asked for an editor.
		/// </summary>
		Type [] ImplementedTypes{get;}
		IFBDEditor GetEditor(Type box_type);
	}
} // FBDEditor
