/*
 * Supplies the picture, small icon and terminal help of one box type to the diagram editor via
 * IFBDEditor. The constructor caches the full image, the small image and a help ResourceManager,
 * and each becomes null if its load throws. DrawBox, GetSmallImage and GetTerminalDescription only
 * read these fields. Their failures are caught, so a missing resource leaves the box blank, the
 * icon null or the description empty.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Collections;
using System.Drawing;

using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
    public class B90_ComCheckNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
    {
        /// <summary>
        /// The host access object from the constructor, used only by GetGroupImage.
        /// </summary>
        private EditorAccess m_EditorAccess = null;

        /// <summary>
        /// Empty table that is never filled in this class; it accompanies m_resources into
        /// EditorHelper.GetTerminalDescription.
        /// </summary>
        private Hashtable m_terminal_strings;
        private Image m_image;
        private Image m_SMALL_image;
        private System.Resources.ResourceManager m_resources;

        public B90_ComCheckNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess = m_EditorAccess;
            
            m_terminal_strings = new Hashtable();
            
            // load the image for the box
            try { m_image = ResourceAccess.GetImageResource("B90_ComCheckNode.png"); }
            catch { m_image = null; }

            // load a small version of the image for the box
            try { m_SMALL_image = ResourceAccess.GetImageResource("SMALL_B90_ComCheckNode.gif"); }
            catch { m_SMALL_image = null; }
            
            // load the help
            try { m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B90", Assembly.GetExecutingAssembly()); }
            catch { m_resources = null; }
        }

        #region Drawing related members

        /// <summary>
        /// Stretches m_image to the bitmap's full size; for 80x80 the destination rectangle is
        /// (0,0,80,80).
        /// </summary>
        public void DrawBox(/*Bitmap*/ object bitmap, FunctionNode box)
        {
            Graphics g = Graphics.FromImage(bitmap as Bitmap);
            // When m_image is null, DrawImage throws ArgumentNullException and the empty catch
            // leaves the bitmap unchanged.
            try { g.DrawImage(m_image, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height)); }
            catch { }
            // Reached whether drawing worked or failed, since the catch swallows the exception, so
            // the Graphics is always disposed.
            g.Dispose();
        }

        /* you shouldn't: call DrawBox from GetSmallImage */
        public object GetSmallImage(FunctionNode box)                  { return m_SMALL_image; }
        /// <summary>
        /// Group images belong to the host; the name passes through unchanged.
        /// </summary>
        public object GetGroupImage(string name)                       { return m_EditorAccess.GetGroupImage(name); }

        #endregion

        #region Context Help related members

        /// <summary>
        /// The box is not consulted; help varies only with terminal_name.
        /// </summary>
        public string GetTerminalDescription(FunctionNode box,
                                             string terminal_name)
        {
            try { return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources); }
            catch { }
            // Used when the helper throws: the caller receives an empty string rather than an
            // exception.
            return "";
        }

        #endregion

        #region Custom Editor dialog related members

        /// <summary>
        /// No custom dialog is provided; null is returned for any input.
        /// </summary>
        public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params) { return null; }

        #endregion
    }
}
