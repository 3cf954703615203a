using System;
using System.Windows.Forms;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.CustomDialogs;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
	/// <summary>
	/// IFBDEditor implementation for the B80_LinearInterpolationNode
	/// </summary>
	public class B80_LinearInterpolationNodeEditor : IFBDEditor
	{
		EditorAccess m_EditorAccess;

		#region #### BEGIN => CONSTRUCTOR ####
		//------------------------------------------------------------------------------------
		/// <summary>Default constructor</summary>
		//------------------------------------------------------------------------------------
		public B80_LinearInterpolationNodeEditor(EditorAccess editorAccess)
		{
			// Kept only to forward group image lookups. This block is configured through its
			// dialog and loads no pictures or help.
			m_EditorAccess = editorAccess;
		}
		#endregion #### END => CONSTRUCTOR ####

		#region #### BEGIN => IFBDEEDITOR IMPLEMENTATION ####
		//-------------------------------------------------------------------------------------
		/// <summary>
		/// Draws the box image
		/// </summary>      
		/// <param name="box">Function node object</param>
		//-------------------------------------------------------------------------------------
		public void DrawBox(object /*IntPtr*/ bitmap, FunctionNode box)
		{
		}
		//------------------------------------------------------------------------------------
		/// <summary>
		/// Return the custom small image of node
		/// </summary>
		/// <param name="box">custom function block</param>
		/// <returns>small image of node</returns>
		//------------------------------------------------------------------------------------
		public object /*IntPtr*/ GetSmallImage(FunctionNode box)
		{
			// With no small image, the host's default for null applies.
			return null;
		}
		//------------------------------------------------------------------------------------
		/// <summary>
		/// Return the name of the group  image 
		/// </summary>
		/// <returns>the name of the group  image </returns>
		//------------------------------------------------------------------------------------
		public object /*IntPtr*/ GetGroupImage(string name)
		{
			return m_EditorAccess.GetGroupImage(name);
		}
		//-------------------------------------------------------------------------------------
		/// <summary>
		/// Returns the terminals's description
		/// </summary>
		/// <param name="box">custom function block</param>
		/// <param name="terminal_name">Name of the terminal</param>
		/// <returns>terminal's description</returns>
		//-------------------------------------------------------------------------------------
		public string GetTerminalDescription(FunctionNode box, String terminal_name)
		{
			// This block has no terminal help, so every terminal gets an empty string rather than
			// null.
			return "";
		}
		//-------------------------------------------------------------------------------------
		/// <summary>
		/// Launches the custom dialog box for custom configuration of the box.
		/// </summary>
		/// <param name="box">The customized FunctionNode object</param>
		/// <param name="extended_params">CustomEditorExtendedParams parameter object</param>
		/// <returns>
		/// Dialog object
		/// </returns>
		//--------------------------------------------------------------------------------------
		public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
		{
			// A box of another type reaches the dialog as null, because the as-cast does not
			// throw.
			B80_LinearInterpolationDialog ret = new B80_LinearInterpolationDialog(box as B80_LinearInterpolationNode, extended_params);
			// The caller receives the dialog as IDisposable and decides when to show and dispose
			// it.
			return ret;
		}
		#endregion #### END => IFBDEEDITOR IMPLEMENTATION ####
	}
}
