/*
 * Gives the diagram editor the look and help text of the T18 DoubleTPG function block: a picture
 * stretched over the box, a small icon, terminal descriptions from the IntegratedHelp.T18 resource
 * set, and a DoubleTPG custom dialog. The constructor loads each resource once into a field, and a
 * failed load leaves only that field null. The drawing and lookup methods then swallow errors, so
 * a missing resource shows as an untouched box or an empty description.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms
{
    public class T18_DoubleTPGNodeEditor : IFBDEditor
    {
        EditorAccess m_EditorAccess; 

        System.Collections.Hashtable m_terminal_strings;

        System.Drawing.Image m_image; 
        System.Drawing.Image m_SMALL_image; 

        System.Resources.ResourceManager m_resources;

        public T18_DoubleTPGNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess = m_EditorAccess;

            

            m_terminal_strings = new System.Collections.Hashtable();

            try
            {
                m_image = ResourceAccess.GetImageResource("T18_DoubleTPGNode.png");

            }
            catch
            {
                m_image = null;
            }


            try
            {
                m_SMALL_image = ResourceAccess.GetImageResource("SMALL_T18_DoubleTPGNode.gif");

            }
            catch
            {
                m_SMALL_image = null;
            }


            
              

            try
            {
                m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp.T18", System.Reflection.Assembly.GetExecutingAssembly()); 

                
            }
            catch
            {
                m_resources = null; 
            }
        }

      

        public void DrawBox(object bitmap, FunctionNode box)
        {
            // bitmap must be a Bitmap: otherwise the as-cast gives null and FromImage throws, and
            // this happens outside the try.
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap as System.Drawing.Bitmap);

            try
            {
                 // Scales the picture to fill the whole bitmap, so a 64×40 bitmap gets the
                 // rectangle (0,0,64,40). If m_image is null, DrawImage throws and the catch
                 // leaves the bitmap as it was.
                 g.DrawImage(m_image, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));            


               
            }
            catch {}


            // The Graphics from FromImage holds GDI+ resources, so it is released once drawing is
            // done.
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
            // Each call creates a new dialog for box, and the caller owns the returned
            // IDisposable.
            return new CustomDialogs.DoubleTPG(box, extended_params); 
        }
    }
}
