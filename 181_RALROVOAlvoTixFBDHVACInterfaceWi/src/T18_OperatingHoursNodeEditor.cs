/*
 * Gives the diagram editor the picture, small icon and terminal help for the T18 OperatingHours
 * block, reading the help text from the IntegratedHelp.T32 resource set. The constructor loads
 * each resource once under its own try, so a failed load nulls only its own field. The other
 * methods use those cached fields. Errors while drawing or fetching help are swallowed, and the
 * block has no custom dialog.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms
{
    public class T18_OperatingHoursNodeEditor : IFBDEditor
    {
        EditorAccess m_EditorAccess; 

        System.Collections.Hashtable m_terminal_strings;

        System.Drawing.Image m_image; 
        System.Drawing.Image m_SMALL_image; 

        System.Resources.ResourceManager m_resources;

        public T18_OperatingHoursNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess = m_EditorAccess;

            

            // Starts empty and is not filled in this class; it is passed with m_resources to
            // EditorHelper on every terminal lookup.
            m_terminal_strings = new System.Collections.Hashtable();

            try
            {
                m_image = ResourceAccess.GetImageResource("T18_OperatingHoursNode.png");

            }
            catch
            {
                m_image = null;
            }


            try
            {
                m_SMALL_image = ResourceAccess.GetImageResource("SMALL_T18_OperatingHoursNode.gif");

            }
            catch
            {
                m_SMALL_image = null;
            }


            
              

            try
            {
                m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp.T32", System.Reflection.Assembly.GetExecutingAssembly()); 

                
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
                 g.DrawImage(m_image, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));            


               
            }
            catch {}


            g.Dispose();
            return;
        }

        public object GetSmallImage(FunctionNode box)
        {
            // Returns the same cached icon for every box, or null if its load failed.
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
                // box is ignored here, and any exception from the helper gives the empty string
                // below.
                return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);

             
            }
            catch { }

            return "";
        }

        public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
        {
            // No custom dialog is created for this block, so the caller receives null.
            return null; 
        }
    }
}
