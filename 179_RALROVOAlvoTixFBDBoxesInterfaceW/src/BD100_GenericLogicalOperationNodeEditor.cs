using System;
using System.Windows.Forms;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.CustomDialogs;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
    /// <summary>
    /// IFBDEditor implementation for the BD100_GenericLogicalOperationNode
    /// </summary>
    public class BD100_GenericLogicalOperationNodeEditor : IFBDEditor
    {
        EditorAccess m_EditorAccess;

        #region #### BEGIN => CONSTRUCTOR ####
        //------------------------------------------------------------------------------------
        /// <summary>Default constructor</summary>
        //------------------------------------------------------------------------------------
        public BD100_GenericLogicalOperationNodeEditor(EditorAccess editorAccess)
        {
            // Kept only to forward group image lookups. This editor draws nothing and has no help
            // text, so it needs no resources.
            m_EditorAccess = editorAccess;
        }
        #endregion #### END => CONSTRUCTOR ####

        #region #### BEGIN => IFBDEEDITOR IMPLEMENTATION ####
        //-------------------------------------------------------------------------------------
        /// <summary>
        /// Draws the box image
        /// </summary>
        /// <param name="bitmap">Target bitmap</param>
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
        public object GetSmallImage(FunctionNode box)
        {
            // With no small image, this block gets whatever default the host shows for null.
            return null;
        }

        //------------------------------------------------------------------------------------
        /// <summary>
        /// Return the name of the group  image 
        /// </summary>
        /// <returns>the name of the group  image </returns>
        //------------------------------------------------------------------------------------
        public object GetGroupImage(string name)
        {
            // Group images are shared and resolved by the host, not stored per editor.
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
        public string GetTerminalDescription(FunctionNode box, string terminal_name)
        {
            // This block has no terminal help, so every terminal gets an empty description rather
            // than null.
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
            // A box of another type reaches the dialog as null, because the as-cast yields null
            // instead of throwing.
            BD100Dialog ret = new BD100Dialog(box as BD100_GenericLogicalOperation, extended_params);
            // The dialog goes back as IDisposable, so whoever calls this decides when to show and
            // dispose it.
            return ret;
        }
        #endregion #### END => IFBDEDITOR IMPLEMENTATION ####
    }
}
