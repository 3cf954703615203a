/*
 * Serves one box type that has two modes, multiplier and linear_function, and chooses the artwork
 * and help text from the node's current Mode on each call. The constructor builds one help
 * ResourceManager and one empty hashtable per mode. It also loads a full and a small image for
 * each mode, nulling any field whose load throws. DrawBox, GetSmallImage and
 * GetTerminalDescription all cast the box to B55_to_B56_MultiplierNode and branch on Mode.
 * Changing the mode therefore changes what is shown on the next call, without rebuilding the
 * editor.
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
    
    public class B55_to_B56_MultiplierNodeEditor : IFBDEditor {
        private EditorAccess m_EditorAccess;
        /// <summary>
        /// Each mode gets its own table, so lookups for the two modes never share one.
        /// </summary>
        private Hashtable m_terminal_strings_B55;
        private Hashtable m_terminal_strings_B56;
        private ResourceManager m_resources_B55;
        private ResourceManager m_resources_B56;
        private Image m_image_multiplier;
        private Image m_SMALL_image_multiplier;
        private Image m_image_linear_function;
        private Image m_SMALL_image_linear_function;

        public B55_to_B56_MultiplierNodeEditor(EditorAccess m_EditorAccess) {
            this.m_EditorAccess = m_EditorAccess;
            m_terminal_strings_B55 = new Hashtable();
            m_terminal_strings_B56 = new Hashtable();

            try {
                // The _B55 fields serve multiplier mode, and the _B56 fields serve linear_function
                // mode.
                m_resources_B55 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B51", Assembly.GetExecutingAssembly());
            }
            catch {
                m_resources_B55 = null;
            }

            try {
                m_resources_B56 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B52", Assembly.GetExecutingAssembly());
            }
            catch {
                m_resources_B56 = null;
            }
            
            try {
                m_image_multiplier = ResourceAccess.GetImageResource("B55_to_B56_MultiplierNodemultiplier.png");
            }
            catch {
                m_image_multiplier = null;
            }
            try {
                m_SMALL_image_multiplier = ResourceAccess.GetImageResource("SMALL_B55_to_B56_MultiplierNodemultiplier.gif");
            }
            catch {
                m_SMALL_image_multiplier = null;
            }
            try {
                m_image_linear_function = ResourceAccess.GetImageResource("B55_to_B56_MultiplierNodelinear_function.png");
            }
            catch {
                m_image_linear_function = null;
            }
            try {
                m_SMALL_image_linear_function = ResourceAccess.GetImageResource("SMALL_B55_to_B56_MultiplierNodelinear_function.gif");
            }
            catch {
                m_SMALL_image_linear_function = null;
            }
        }

        public void DrawBox(object bitmap, FunctionNode box) {
             Graphics g = Graphics.FromImage((Bitmap)bitmap);
            // The as operator yields null for any other node type. The Mode read then throws
            // inside the try, and nothing is drawn.
            B55_to_B56_MultiplierNode m = box as B55_to_B56_MultiplierNode;
            try {
                // These are two independent if checks, so a Mode matching neither leaves the
                // bitmap untouched.
                if (m.Mode == B55_to_B56_MultiplierNode.ModeType.multiplier) {
                    g.DrawImage(m_image_multiplier, new RectangleF(0.0f, 0.0f, (float)((Bitmap)bitmap).Width, (float)((Bitmap)bitmap).Height));
                }
                if (m.Mode == B55_to_B56_MultiplierNode.ModeType.linear_function) {
                    g.DrawImage(m_image_linear_function, new RectangleF(0.0f, 0.0f, (float)((Bitmap)bitmap).Width, (float)((Bitmap)bitmap).Height));
                }
            }
            catch {}
             g.Dispose();
        }

        /// <summary>
        /// Returns null for a mode matching neither branch, or when the chosen small image failed
        /// to load.
        /// </summary>
        public object GetSmallImage(FunctionNode box) {
            B55_to_B56_MultiplierNode m = box as B55_to_B56_MultiplierNode;
            if (m.Mode == B55_to_B56_MultiplierNode.ModeType.multiplier) {
                return  m_SMALL_image_multiplier;
            }
            if (m.Mode == B55_to_B56_MultiplierNode.ModeType.linear_function) {
                return  m_SMALL_image_linear_function;
            }
            return  null;
        }

        public object GetGroupImage(string name) {
            return m_EditorAccess.GetGroupImage(name);
        }

        public string GetTerminalDescription(RALROVO.EvaluationEngine.FBD.FunctionNode box, string terminal_name) 
        {
            try {
                B55_to_B56_MultiplierNode m = box as B55_to_B56_MultiplierNode;
                // For example, in multiplier mode the terminal name is looked up with the _B55
                // table and resources, and in linear_function mode with the _B56 pair.
                if (m.Mode == B55_to_B56_MultiplierNode.ModeType.multiplier) {
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B55, terminal_name, m_resources_B55);
                }
                if (m.Mode == B55_to_B56_MultiplierNode.ModeType.linear_function) {
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B56, terminal_name, m_resources_B56);
                }
            }
            catch {}
            // Reached for an unmatched mode or after any thrown exception.
            return "";
        }

        public IDisposable CustomDialog(RALROVO.EvaluationEngine.FBD.FunctionNode box, CustomEditorExtendedParams extended_params) {
            // This always returns null, so the box has no dialog object.
            return null;
        }
    }
}
