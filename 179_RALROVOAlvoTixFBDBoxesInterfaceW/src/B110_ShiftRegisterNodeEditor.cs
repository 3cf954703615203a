/*
 * Holds the images and help strings that the diagram editor shows for one box type. All loading
 * happens in the constructor: the box picture, its small variant and a help ResourceManager, each
 * set to null if loading throws. Drawing scales the stored picture onto the caller's bitmap. The
 * small picture is returned as stored, and group images come from EditorAccess. Terminal
 * descriptions come from EditorHelper, with an empty string as the fallback.
 */
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;
using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
    
    public class B110_ShiftRegisterNodeEditor : IFBDEditor {
        private EditorAccess m_EditorAccess;
        private Hashtable m_terminal_strings;
        private Image m_image;
        private Image m_SMALL_image;
        private ResourceManager m_resources;

        public B110_ShiftRegisterNodeEditor(EditorAccess m_EditorAccess) {
            this.m_EditorAccess = m_EditorAccess;
            m_terminal_strings = new Hashtable();
            try {
                m_image = ResourceAccess.GetImageResource("B110_ShiftRegisterNode.png");
            }
            catch {
                m_image = null;
            }
            try {
                m_SMALL_image = ResourceAccess.GetImageResource("SMALL_B110_ShiftRegisterNode.gif");
            }
            catch {
                m_SMALL_image = null;
            }
            
            try {
               m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B110", Assembly.GetExecutingAssembly());
            }
            catch {
                m_resources = null;
            }
        }

        public void DrawBox(object bitmap, FunctionNode box) {
            Graphics g = Graphics.FromImage((Bitmap)bitmap);
            try {
            // For example, a 100 by 60 bitmap gets the picture drawn into a 100 by 60 rectangle at
            // the origin, whatever the picture's own size.
            g.DrawImage(m_image, new RectangleF(0.0f, 0.0f, (float)((Bitmap)bitmap).Width, (float)((Bitmap)bitmap).Height));
            }
            catch {}
            g.Dispose();
        }

        public object GetSmallImage(FunctionNode box) {
            // This may be null if the small image failed to load in the constructor.
            return m_SMALL_image;
        }

        public object GetGroupImage(string name) {
            return m_EditorAccess.GetGroupImage(name);
        }

        public string GetTerminalDescription(RALROVO.EvaluationEngine.FBD.FunctionNode box, string terminal_name) 
        {
            try {
                // The box argument is not used, so the answer depends only on the terminal name
                // and this editor's hashtable and resources.
                return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
            }
            catch {}
            return "";
        }

        public IDisposable CustomDialog(RALROVO.EvaluationEngine.FBD.FunctionNode box, CustomEditorExtendedParams extended_params) {
            return null;
        }
    }
}
