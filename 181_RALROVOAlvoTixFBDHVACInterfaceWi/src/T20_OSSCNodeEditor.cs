/*
 * Gives the diagram editor the picture, small icon and terminal help for the T20 OSSC block,
 * reading the help text from the IntegratedHelp.T20 resource set. The constructor loads everything
 * once under separate try blocks, so a failed load leaves only that field null. Drawing stretches
 * the cached picture over the box. Help lookups go through EditorHelper, and any error there gives
 * an empty string. The block has no custom dialog.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms
{
    public class T20_OSSCNodeEditor : IFBDEditor
    {
        EditorAccess m_EditorAccess; 

        System.Collections.Hashtable m_terminal_strings;

        System.Drawing.Image m_image; 
        System.Drawing.Image m_SMALL_image; 

        System.Resources.ResourceManager m_resources;

        public T20_OSSCNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess = m_EditorAccess;

            

            m_terminal_strings = new System.Collections.Hashtable();

            try
            {
                m_image = ResourceAccess.GetImageResource("T20_OSSCNode.png");

            }
            catch
            {
                m_image = null;
            }


            try
            {
                m_SMALL_image = ResourceAccess.GetImageResource("SMALL_T20_OSSCNode.gif");

            }
            catch
            {
                m_SMALL_image = null;
            }


            
              

            try
            {
                m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp.T20", System.Reflection.Assembly.GetExecutingAssembly()); 

                
            }
            catch
            {
                m_resources = null; 
            }
        }

      

        public void DrawBox(object bitmap, FunctionNode box)
        {
            // The as-cast and FromImage are outside the try, so bitmap must really be a Bitmap.
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap as System.Drawing.Bitmap);

            try
            {
                 // Stretches m_image across the full bitmap. A null image makes DrawImage throw,
                 // and the catch leaves the box undrawn.
                 g.DrawImage(m_image, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));            


               
            }
            catch {}


            // Releases the GDI+ Graphics created by FromImage.
            g.Dispose();
            return;
        }

        public object GetSmallImage(FunctionNode box)
        {
            return m_SMALL_image; 
        }
     

        public object GetGroupImage(string name)
        {
            // Group images come from the shared EditorAccess, not from this class's own resources.
            return m_EditorAccess.GetGroupImage(name);

        }



        public string GetTerminalDescription(FunctionNode box, string terminal_name)
        {
            try
            {
                return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);

             
            }
            catch { }

            return "";
        }

        public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
        {
            return null; 
        }
    }
}
