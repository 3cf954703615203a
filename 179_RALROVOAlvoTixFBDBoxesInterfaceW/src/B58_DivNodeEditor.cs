/*
 * Provides the drawing, palette icon and help text for the division box, using one fixed image
 * pair whatever the box's state. The constructor loads the assets once, and the later calls only
 * hand them out or delegate to EditorHelper and the shared EditorAccess.
 */
#region

using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

#endregion

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
    public class B58_DivNodeEditor : IFBDEditor
    {
        private readonly Hashtable m_terminal_strings;
        private Image m_SMALL_image;
        private readonly EditorAccess m_EditorAccess;
        private Image m_image;
        private ResourceManager m_resources;

        public B58_DivNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess = m_EditorAccess;
            m_terminal_strings = new Hashtable();
            try
            {
                // The prefix is the first three characters of the class name, so for
                // B58_DivNodeEditor the files are B58_DivNode.png and SMALL_B58_DivNode.gif;
                // renaming the class changes which files load.
                m_image = ResourceAccess.GetImageResource(GetType().Name.Substring(0, 3) + "_DivNode.png");
            }
            catch
            {
                m_image = null;
            }
            try
            {
                m_SMALL_image = ResourceAccess.GetImageResource("SMALL_" + GetType().Name.Substring(0, 3) +
                                                                "_DivNode.gif");
            }
            catch
            {
                m_SMALL_image = null;
            }
            try
            {
                m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B54",
                                                  System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch
            {
                m_resources = null;
            }
        }

        public void DrawBox(Object bitmap, FunctionNode box)
        {
            var gr = Graphics.FromImage(bitmap as Bitmap);
            // The box is not consulted; a null image or a drawing error is swallowed and leaves
            // the bitmap unchanged.
            try
            {
                gr.DrawImage(m_image,
                             new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
            }
            catch
            {}
            gr.Dispose();
        }

        public Object GetSmallImage(FunctionNode box)
        {
            // Every box gets the same small image, which is null if its load failed.
            return m_SMALL_image;
        }

        public Object GetGroupImage(string name)
        {
            return m_EditorAccess.GetGroupImage(name);
        }

        public string GetTerminalDescription(FunctionNode box, string terminal_name)
        {
            try
            {
                // Any exception from the lookup yields the empty string below.
                return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
            }
            catch
            {}
            return "";
        }

        public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
        {
            return null;
        }
    }
}
