/*
 * Supplies the diagram editor with the picture, small icon and terminal help text for a
 * summation/subtraction block that has two variants, chosen by the node's Mode value. The
 * constructor loads one full-size and one small image per variant, plus one help resource set per
 * variant, leaving any that fail to load as null. DrawBox, GetSmallImage and
 * GetTerminalDescription cast the box and read Mode on every call, so no per-node state is kept
 * here. Plus uses the "plus_only" images and the B53 fields; PlusMinus uses the "all" images and
 * the B54 fields.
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
	/// IFBDEditor implementation for the B53_plus_to_B54_SummationSubtraction
	/// </summary>
	public class B53_to_B54_SummationSubtractionNodeEditor : IFBDEditor
	{
		/// <summary>
		/// Shared editor services from the constructor; only GetGroupImage uses them.
		/// </summary>
		EditorAccess m_EditorAccess;

        #region #### BEGIN => FIELDs ####
        //------------------------------------------------------------------------------------

        Hashtable m_terminal_strings_B53;
        /// <summary>
        /// One terminal-string table per mode, each handed with its matching resource manager to
        /// EditorHelper.GetTerminalDescription: B53 for Plus, B54 for PlusMinus.
        /// </summary>
        Hashtable m_terminal_strings_B54;

        /// <summary>
        /// m_resources_B53 is read from the IntegratedHelp.B49 resource set and m_resources_B54
        /// from IntegratedHelp.B50; either stays null if its ResourceManager could not be built.
        /// </summary>
        ResourceManager m_resources_B53;
        ResourceManager m_resources_B54;


        /// <summary>
        /// plus_only images belong to Mode Plus and all images to Mode PlusMinus. Any may be null
        /// after a failed load, and DrawBox then draws nothing for that mode.
        /// </summary>
        Image m_image_plus_only;
        Image m_SMALL_image_plus_only;
        Image m_image_all;
        Image m_SMALL_image_all;
        #endregion #### END => FIELDs ####

		#region #### BEGIN => CONSTRUCTOR ####
		//------------------------------------------------------------------------------------
		/// <summary>Default constructor</summary>
		//------------------------------------------------------------------------------------
        public B53_to_B54_SummationSubtractionNodeEditor(EditorAccess m_EditorAccess)
		{
			this.m_EditorAccess = m_EditorAccess;
            //------------------------------------------------------
            m_terminal_strings_B53 = new Hashtable();
            m_terminal_strings_B54 = new Hashtable();

            //--------------load help sentence-----------------------
            try
            {
                // The help set is chosen by the base name passed here, not by the field name, so
                // changing the help text for Plus means changing this string.
                m_resources_B53 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B49", Assembly.GetExecutingAssembly());
            }
            catch { m_resources_B53 = null; }

            try
            {
                m_resources_B54 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B50", Assembly.GetExecutingAssembly());
            }
            catch { m_resources_B54 = null; }

            //---------------------------------------------------------------
            try { m_image_plus_only = ResourceAccess.GetImageResource("B53_to_B54_SummationSubtractionNodeplus_only.png"); }
            catch { m_image_plus_only = null; }
            // Every image load is wrapped separately, so a missing image only nulls its own field
            // and the constructor does not throw for it.
            try { m_SMALL_image_plus_only = ResourceAccess.GetImageResource("SMALL_B53_to_B54_SummationSubtractionNodeplus_only.gif"); }
            catch { m_SMALL_image_plus_only = null; }
            try { m_image_all = ResourceAccess.GetImageResource("B53_to_B54_SummationSubtractionNodeall.png"); }
            catch { m_image_all = null; }
            try { m_SMALL_image_all = ResourceAccess.GetImageResource("SMALL_B53_to_B54_SummationSubtractionNodeall.gif"); }
            catch { m_SMALL_image_all = null; }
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
            // node is null when box is another type; reading Mode then throws inside the try and
            // the bitmap is left unchanged.
            B53_to_B54_SummationSubtractionNode node = box as B53_to_B54_SummationSubtractionNode;
            
            try
            {
                if (node.Mode == B53_to_B54_SummationSubtractionNode.ModeType.Plus)
                {
                    // The image is stretched to the whole bitmap, e.g. a 32x32 bitmap gets it
                    // scaled into RectangleF(0, 0, 32, 32).
                    g.DrawImage(m_image_plus_only, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
                }
                // Separate ifs on one enum value, so at most one image is drawn; any other Mode
                // draws nothing.
                if (node.Mode == B53_to_B54_SummationSubtractionNode.ModeType.PlusMinus)
                {
                    g.DrawImage(m_image_all, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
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
			// box is expected to be a B53_to_B54_SummationSubtractionNode; the icon follows the
			// same Mode choice as DrawBox.
			B53_to_B54_SummationSubtractionNode node = box as B53_to_B54_SummationSubtractionNode;            

            #region
            if (node.Mode == B53_to_B54_SummationSubtractionNode.ModeType.Plus)
            {
                return m_SMALL_image_plus_only;
            }

            if (node.Mode == B53_to_B54_SummationSubtractionNode.ModeType.PlusMinus)
            {
                return m_SMALL_image_all;
            }            
            #endregion
            
			// Reached only when Mode is neither Plus nor PlusMinus.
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
			B53_to_B54_SummationSubtractionNode node = box as B53_to_B54_SummationSubtractionNode;

            #region
            try
            {
                if (node.Mode == B53_to_B54_SummationSubtractionNode.ModeType.Plus)
                {
                    // Plus reads from the B53 table and the B49 resource set; PlusMinus below
                    // reads from the B54 table and the B50 set, so the help text switches with
                    // Mode.
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B53, terminal_name, m_resources_B53);
                }
                if (node.Mode == B53_to_B54_SummationSubtractionNode.ModeType.PlusMinus)
                {
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B54, terminal_name, m_resources_B54);
                }
            }
            catch { }
			
            #endregion
            
            // Returned when Mode matches neither case or when anything in the try threw, including
            // the cast leaving node null.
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
