/*
 * Gives the diagram editor the picture, small icon and terminal help for the T23
 * NEWMinMaxController block, reading the help text from the IntegratedHelp.T33 resource set. The
 * constructor loads each resource once, and a failed load leaves only that field null. The other
 * methods serve these cached fields. Drawing and help errors are swallowed, and the block returns
 * no custom dialog.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms
{
    public class T23_NEWMinMaxControllerNodeEditor : IFBDEditor
    {
        EditorAccess m_EditorAccess; 

        System.Collections.Hashtable m_terminal_strings;

        System.Drawing.Image m_image; 
        System.Drawing.Image m_SMALL_image; 

        System.Resources.ResourceManager m_resources;

        public T23_NEWMinMaxControllerNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess = m_EditorAccess;

            

            m_terminal_strings = new System.Collections.Hashtable();

            try
            {
                m_image = ResourceAccess.GetImageResource("T23_NEWMinMaxControllerNode.png");

            }
            catch
            {
                m_image = null;
            }


            try
            {
                // Loaded separately from the large picture, so a missing GIF still leaves m_image
                // usable.
                m_SMALL_image = ResourceAccess.GetImageResource("SMALL_T23_NEWMinMaxControllerNode.gif");

            }
            catch
            {
                m_SMALL_image = null;
            }


            
              

            try
            {
                m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp.T33", System.Reflection.Assembly.GetExecutingAssembly()); 

                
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
                 // Scales the picture to the bitmap's bounds, so a 48×48 bitmap gets (0,0,48,48).
                 // A null m_image throws, and the catch skips drawing.
                 g.DrawImage(m_image, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));            


               
            }
            catch {}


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
                // Terminal help comes from EditorHelper using the empty m_terminal_strings and the
                // T33 resources; any exception becomes an empty string.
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
