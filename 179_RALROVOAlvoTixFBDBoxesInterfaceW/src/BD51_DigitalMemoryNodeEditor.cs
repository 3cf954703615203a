/*
 * Provides editor visuals and terminal help for one function block, loading every resource once in
 * the constructor. It loads a full-size PNG for drawing, a small GIF icon and the
 * IntegratedHelp.BD51 help resource set. DrawBox scales the PNG across the whole target bitmap,
 * GetSmallImage returns the GIF, and GetTerminalDescription passes this editor's terminal table
 * and help resources to EditorHelper. Group images are resolved through the shared EditorAccess.
 * No member depends on the node passed in; every node of this block gets the same images and help.
 */
using System;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
    public class BD51_DigitalMemoryNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
    {
        /// <summary>
        /// Shared editor services, consulted only for group images.
        /// </summary>
        EditorAccess m_EditorAccess;
        /// <summary>
        /// Created empty and passed to EditorHelper on every terminal lookup.
        /// </summary>
        private System.Collections.Hashtable m_terminal_strings;


        private System.Drawing.Image m_image;
        private System.Drawing.Image m_SMALL_image;

        private System.Resources.ResourceManager m_resources;

        

        public BD51_DigitalMemoryNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess = m_EditorAccess;

            m_terminal_strings = new System.Collections.Hashtable();


     


             // Image loads are wrapped individually, so a missing PNG or GIF leaves that field
             // null and construction continues.
             try
             {
                
                  m_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("BD51_DigitalMemoryNode.png");
             }
             catch
             {
                 m_image = null;
             }

             try
             {
                 m_SMALL_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_BD51_DigitalMemoryNode.gif");
             }
             catch
             {
                 m_SMALL_image = null;
             }
    
            

            // Resource manager creation is guarded too; on failure m_resources stays null and is
            // still passed to the helper.
            try
            {
                this.m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD51", System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch
            {
                this.m_resources = null;
            }

        }

        public void DrawBox(object bitmap, EvaluationEngine.FBD.FunctionNode box)
        {
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap as System.Drawing.Bitmap);
             try
             {
                // The image is stretched to the bitmap size, so a 120x80 bitmap shows it at
                // 120x80. A null image throws, the catch absorbs it, and the bitmap stays as it
                // was.
                g.DrawImage(this.m_image, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));
             }

             catch
             {
             }
            // Reached whether or not drawing failed, since the catch above swallows every
            // exception.
            g.Dispose();
        }

        public object GetSmallImage(EvaluationEngine.FBD.FunctionNode box)
        {
            return (object) this.m_SMALL_image;
        }

        public object GetGroupImage(string name)
        {
            return m_EditorAccess.GetGroupImage(name);
        }

        public string GetTerminalDescription(EvaluationEngine.FBD.FunctionNode box, string terminal_name)
        {
            try
            {
                // The node argument is ignored, so every node of this block gets the same terminal
                // text.
                return EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, this.m_resources);
            }
            catch { }

            // Returned only when the helper throws.
            return "";
        }

        public IDisposable CustomDialog(EvaluationEngine.FBD.FunctionNode box, EvaluationEngine.FBD.UI.CustomEditorExtendedParams extended_params)
        {
            // No dialog is created for this block.
            return null;
        }
    }
}
