/*
 * Gives the diagram editor the picture, small icon and terminal help for the T21
 * DynamicsIdentification block. The constructor loads each image resource and the
 * IntegratedHelp.T21 resource set once, each under its own try, so any one can be null without
 * affecting the others. DrawBox, GetSmallImage and GetTerminalDescription only read those fields.
 * Failures in drawing or help lookup are swallowed, and no custom dialog is offered.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms
{
    public class T21_DynamicsIdentificationNodeEditor : IFBDEditor
    {
        EditorAccess m_EditorAccess; 

        System.Collections.Hashtable m_terminal_strings;

        System.Drawing.Image m_image; 
        System.Drawing.Image m_SMALL_image; 

        System.Resources.ResourceManager m_resources;

        public T21_DynamicsIdentificationNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess = m_EditorAccess;

            

            // Starts empty and is only handed to EditorHelper along with m_resources; nothing in
            // this class adds entries.
            m_terminal_strings = new System.Collections.Hashtable();

            try
            {
                m_image = ResourceAccess.GetImageResource("T21_DynamicsIdentificationNode.png");

            }
            catch
            {
                m_image = null;
            }


            try
            {
                m_SMALL_image = ResourceAccess.GetImageResource("SMALL_T21_DynamicsIdentificationNode.gif");

            }
            catch
            {
                m_SMALL_image = null;
            }


            
              

            try
            {
                // If construction throws, m_resources stays null, and a failed lookup later ends
                // in the empty description returned by GetTerminalDescription.
                m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp.T21", System.Reflection.Assembly.GetExecutingAssembly()); 

                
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
                 // The picture fills the bitmap's full width and height whatever its own size. If
                 // m_image is null, the exception is swallowed.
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
                return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);

             
            }
            catch { }

            // Fallback when the helper throws; box is not consulted.
            return "";
        }

        public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
        {
            return null; 
        }
    }
}
