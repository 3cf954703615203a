/*
 * Gives the diagram editor the picture, small icon and terminal help for the T4
 * ThreePointControlWithFeedback block, reading the help text from the IntegratedHelp.T6 resource
 * set. Each resource is loaded once in the constructor under its own try, so a failure nulls only
 * its field. DrawBox stretches the picture over the box, and GetTerminalDescription turns any
 * error into an empty string. The block has no custom dialog.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms
{
    public class T4_ThreePointControlWithFeedbackNodeEditor : IFBDEditor
    {
        EditorAccess m_EditorAccess; 

        System.Collections.Hashtable m_terminal_strings;

        System.Drawing.Image m_image; 
        System.Drawing.Image m_SMALL_image; 

        System.Resources.ResourceManager m_resources;

        public T4_ThreePointControlWithFeedbackNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess = m_EditorAccess;

            

            m_terminal_strings = new System.Collections.Hashtable();

            // Each load has its own try, so a missing or unreadable picture does not stop the icon
            // and help resources from loading.
            try
            {
                m_image = ResourceAccess.GetImageResource("T4_ThreePointControlWithFeedbackNode.png");

            }
            catch
            {
                m_image = null;
            }


            try
            {
                m_SMALL_image = ResourceAccess.GetImageResource("SMALL_T4_ThreePointControlWithFeedbackNode.gif");

            }
            catch
            {
                m_SMALL_image = null;
            }


            
              

            try
            {
                m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp.T6", System.Reflection.Assembly.GetExecutingAssembly()); 

                
            }
            catch
            {
                m_resources = null; 
            }
        }

      

        public void DrawBox(object bitmap, FunctionNode box)
        {
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap as System.Drawing.Bitmap);

            try
            {
                 // The picture is stretched to the bitmap's full size. A null m_image makes
                 // DrawImage throw, and the box is then left as it was.
                 g.DrawImage(m_image, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));            


               
            }
            catch {}


            // Disposes the Graphics from FromImage so its GDI+ handle is not held after drawing.
            g.Dispose();
            return;
        }

        public object GetSmallImage(FunctionNode box)
        {
            return m_SMALL_image; 
        }
     

        public object GetGroupImage(string name)
        {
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
            // The caller receives null because this block has no custom dialog.
            return null; 
        }
    }
}
