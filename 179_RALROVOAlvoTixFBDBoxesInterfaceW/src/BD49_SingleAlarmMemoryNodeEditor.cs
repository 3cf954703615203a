/*
 * Provides the editor visuals and help text for one function-block box type. The constructor loads
 * a full-size image, a small image and a help resource manager, and sets each to null if loading
 * throws. DrawBox stretches the full image over a caller-supplied bitmap, and GetSmallImage
 * returns the cached small image. Group images come from the editor access object. Terminal
 * descriptions are looked up through EditorHelper, falling back to an empty string.
 */
using System;
using System.Collections;
using System.Drawing;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine;
using System.Resources;
using System.Reflection; 

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
    public class  BD49_SingleAlarmMemoryNodeEditor : IFBDEditor  
    {
        EditorAccess  m_EditorAccess = null;     // editor's GUI calling interface 
       private Hashtable m_terminal_strings;     // terminal descriptions hash table

        
        private Image m_image;
        private Image m_SMALL_image;

        private ResourceManager m_resources = null;

        public BD49_SingleAlarmMemoryNodeEditor( EditorAccess m_EditorAccess  )  
        { 
            this.m_EditorAccess = m_EditorAccess;
            // The table starts empty and nothing in this class fills it; it is passed to
            // EditorHelper on every description lookup.
            m_terminal_strings = new Hashtable( );

            try
            {
                this.m_image = ResourceAccess.GetImageResource ("BD49_SingleAlarmMemoryNode.png");
            }
            catch
            {
                m_image = null;
            }

            try
            {
                this.m_SMALL_image = ResourceAccess.GetImageResource ("SMALL_BD49_SingleAlarmMemoryNode.gif");
            }
            catch
            {
                m_SMALL_image = null;
            }

            try
            {
                // The help lookups depend on this resource manager; if creating it fails, they get
                // null.
                m_resources = new ResourceManager ("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD49", Assembly.GetExecutingAssembly());
            }
            catch
            {
                m_resources = null;
            }        
        }

        #region IFBDEditor Members
        
        public void DrawBox(object bitmap, FunctionNode box)
        {
            // graphis is used to draw the image of the box 
            Graphics g = Graphics.FromImage(bitmap as Bitmap);
            // A null m_image makes DrawImage throw; the empty catch then leaves the bitmap as it
            // was.
            try
            {
                // the image of the box is drawn here
                g.DrawImage (m_image, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height ));
            }
            catch
            {
            }
            // Because the catch swallows drawing errors, this line always runs and releases the
            // Graphics.
            g.Dispose();
        }


        public Object GetSmallImage(FunctionNode box)
        {
            return m_SMALL_image;
        }


        public Object GetGroupImage(String name)
        {
            // function category image
            return m_EditorAccess.GetGroupImage(name);
        }


        public String GetTerminalDescription(FunctionNode box, String terminal_name)
        {
            try
            {
                return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
            }
            catch
            {
            }
            // Reached only when the lookup throws.
            return "";
        }


        public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
        {
            return null;
        }


        #endregion
       
    }
}
