/*
 * Supplies the diagram editor with the picture, small icon and terminal help text for a control
 * sequence block that has two variants, chosen by the node's Acting value. The constructor loads
 * one full-size and one small image per variant, plus one help resource set per variant, leaving
 * any that fail to load as null. DrawBox, GetSmallImage and GetTerminalDescription cast the box
 * and read Acting on every call, so no per-node state is kept here. Direct uses the B30 help and
 * the "direct" images; Reverse uses the B31 help and the "reverse" images. Group images come from
 * the shared EditorAccess, and no custom dialog is built.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Reflection;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
	/// <summary>
	/// IFBDEditor implementation for the B30_to_B31_OnOffControlSequence
	/// </summary>
	public class B30_to_B31_OnOffControlSequenceNodeEditor : IFBDEditor
	{
		/// <summary>
		/// Shared editor services from the constructor; only GetGroupImage uses them.
		/// </summary>
		EditorAccess m_EditorAccess;

        #region #### BEGIN => FIELDs ####
        //------------------------------------------------------------------------------------

        Hashtable m_terminal_strings_B30;
        /// <summary>
        /// One terminal-string table per variant, each handed with its matching resource manager to
        /// EditorHelper.GetTerminalDescription: B30 for Direct, B31 for Reverse.
        /// </summary>
        Hashtable m_terminal_strings_B31;

        /// <summary>
        /// Help resource sets read from this assembly's IntegratedHelp.B30 and IntegratedHelp.B31
        /// resources; either stays null if its ResourceManager could not be built.
        /// </summary>
        ResourceManager m_resources_B30;
        ResourceManager m_resources_B31;


        /// <summary>
        /// Full-size and small images per variant. Any of them may be null after a failed load;
        /// DrawImage then throws inside DrawBox's try and nothing is drawn for that variant.
        /// </summary>
        Image m_image_direct;
        Image m_SMALL_image_direct;
        Image m_image_reverse;
        Image m_SMALL_image_reverse;
        #endregion #### END => FIELDs ####

		#region #### BEGIN => CONSTRUCTOR ####
		//------------------------------------------------------------------------------------
		/// <summary>Default constructor</summary>
		//------------------------------------------------------------------------------------
        public B30_to_B31_OnOffControlSequenceNodeEditor(EditorAccess m_EditorAccess)
		{
			this.m_EditorAccess = m_EditorAccess;
            //------------------------------------------------------
            m_terminal_strings_B30 = new Hashtable();
            m_terminal_strings_B31 = new Hashtable();

            //--------------load help sentence-----------------------
            try
            {
                // Each ResourceManager is built in its own try, so a failure for one variant does
                // not affect the other.
                m_resources_B30 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B30", Assembly.GetExecutingAssembly());
            }
            catch { m_resources_B30 = null; }

            try
            {
                m_resources_B31 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B31", Assembly.GetExecutingAssembly());
            }
            catch { m_resources_B31 = null; }

            //---------------------------------------------------------------
            try { m_image_direct = ResourceAccess.GetImageResource("B30_to_B31_OnOffControlSequenceNodedirect.png"); }
            catch { m_image_direct = null; }
            // Every image load is wrapped separately, so a missing image only nulls its own field
            // and the constructor does not throw for it.
            try { m_SMALL_image_direct = ResourceAccess.GetImageResource("SMALL_B30_to_B31_OnOffControlSequenceNodedirect.gif"); }
            catch { m_SMALL_image_direct = null; }
            try { m_image_reverse = ResourceAccess.GetImageResource("B30_to_B31_OnOffControlSequenceNodereverse.png"); }
            catch { m_image_reverse = null; }
            try { m_SMALL_image_reverse = ResourceAccess.GetImageResource("SMALL_B30_to_B31_OnOffControlSequenceNodereverse.gif"); }
            catch { m_SMALL_image_reverse = null; }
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
			// The target arrives as object and is used as a Bitmap; this Graphics draws into it
			// and is disposed at the end.
			Graphics g = Graphics.FromImage((Image)(bitmap as Bitmap));
            
            #region
            // node is null when box is another type; reading Acting then throws inside the try and
            // the bitmap is left unchanged.
            B30_to_B31_OnOffControlSequenceNode node = box as B30_to_B31_OnOffControlSequenceNode;
            
            try
            {
                if (node.Acting == B30_to_B31_OnOffControlSequenceNode.ActingType.Direct)
                {
                    // The image is stretched to the whole bitmap, e.g. a 64x48 bitmap gets it
                    // scaled into RectangleF(0, 0, 64, 48).
                    g.DrawImage(m_image_direct, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
                }
                // The two checks are separate ifs on one enum value, so at most one draws; any
                // other Acting value draws nothing.
                if (node.Acting == B30_to_B31_OnOffControlSequenceNode.ActingType.Reverse)
                {
                    g.DrawImage(m_image_reverse, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
                }
            }
            catch { }
            #endregion

			// Runs after the try/catch, so the Graphics is released even when drawing failed.
			g.Dispose();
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
			// box is expected to be a B30_to_B31_OnOffControlSequenceNode; the icon follows the
			// same Acting choice as DrawBox.
			B30_to_B31_OnOffControlSequenceNode node = box as B30_to_B31_OnOffControlSequenceNode;            

            #region
            if (node.Acting == B30_to_B31_OnOffControlSequenceNode.ActingType.Direct)
            {
                return m_SMALL_image_direct;
            }

            if (node.Acting == B30_to_B31_OnOffControlSequenceNode.ActingType.Reverse)
            {
                return m_SMALL_image_reverse;
            }            
            #endregion
            
			// Reached only when Acting is neither Direct nor Reverse.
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
			// Passes the name straight to EditorAccess.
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
			B30_to_B31_OnOffControlSequenceNode node = box as B30_to_B31_OnOffControlSequenceNode;

            #region
            try
            {
                if (node.Acting == B30_to_B31_OnOffControlSequenceNode.ActingType.Direct)
                {
                    // Direct pairs the B30 table with the B30 resources; Reverse below pairs the
                    // B31 ones, so the help text switches with Acting.
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B30, terminal_name, m_resources_B30);
                }
                if (node.Acting == B30_to_B31_OnOffControlSequenceNode.ActingType.Reverse)
                {
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B31, terminal_name, m_resources_B31);
                }
            }
            catch { }
			
            #endregion
            
            // Returned when Acting matches neither case or when anything in the try threw,
            // including the cast leaving node null.
            return String.Empty;         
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
            // No dialog is created; null is returned for every box.
            return null;
		}
		#endregion #### END => IFBDEEDITOR IMPLEMENTATION ####
	}
}
