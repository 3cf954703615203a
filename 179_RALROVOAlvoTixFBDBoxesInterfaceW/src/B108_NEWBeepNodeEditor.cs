/*
 * Gives the FBD editor the picture, small icon and terminal help for the newer beep box through
 * IFBDEditor. All resources are loaded once in the constructor, and a failed load leaves a null
 * field instead of an exception. DrawBox paints the large image scaled onto the caller's bitmap.
 * GetSmallImage returns the stored icon. GetTerminalDescription passes the terminal name with the
 * shared table and resources to EditorHelper, and falls back to an empty string. Group images come
 * from EditorAccess.
 */
using System;
using System.Collections;
using System.Resources;
using System.Reflection;

using System.Drawing;

using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD.UI;

using RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
    public class B108_NEWBeepNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
    {
        /// <summary>
        /// Caller-supplied access object, used only for group images.
        /// </summary>
        private EditorAccess m_EditorAccess;

        /// <summary>
        /// Created empty and given to EditorHelper on every lookup; this class does not fill it.
        /// </summary>
        private System.Collections.Hashtable m_terminal_strings;

        private Image m_image;
        private Image m_SMALL_image;
        private System.Resources.ResourceManager m_resources;

        public B108_NEWBeepNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess=m_EditorAccess;
            m_terminal_strings = new System.Collections.Hashtable();
            try{m_image=ResourceAccess.GetImageResource("B108_NEWBeepNode.png");}catch(Exception e){m_image=null;}
            try{m_SMALL_image=ResourceAccess.GetImageResource("SMALL_B108_NEWBeepNode.gif");}catch(Exception e){m_SMALL_image=null;}
            // Builds the same base name as B108_BeepNodeEditor, this namespace plus
            // ".IntegratedHelp.B108", so both editors read their terminal text from one resource
            // set.
            try{m_resources=new System.Resources.ResourceManager(GetType().Namespace+".IntegratedHelp.B108",System.Reflection.Assembly.GetExecutingAssembly());}catch(Exception e){m_resources=null;}
        }

        public void DrawBox(System.Object bitmap, RALROVO.EvaluationEngine.FBD.FunctionNode box)
        {
            // Outside the try, so a bitmap that is not a Bitmap makes this throw to the caller.
            Graphics newgr = Graphics.FromImage(bitmap as Bitmap);
            try
            {
            // Scales the image to the full bitmap, e.g. 64x64 gives RectangleF(0,0,64,64). A null
            // m_image throws and is swallowed, leaving the bitmap untouched.
            newgr.DrawImage(m_image,new RectangleF(0,0,(bitmap as Bitmap).Width,(bitmap as Bitmap).Height));
            }
            catch(Exception e)
            {
            }
            finally
            {
            // The finally block releases the Graphics on every path that leaves the try.
            newgr.Dispose();
            }
        }

        public System.Object GetSmallImage(RALROVO.EvaluationEngine.FBD.FunctionNode box)
        {
            return m_SMALL_image;
        }

        public System.Object GetGroupImage(string name)
        {
            return m_EditorAccess.GetGroupImage(name);
        }

        public string GetTerminalDescription(RALROVO.EvaluationEngine.FBD.FunctionNode box, string terminal_name)
        {
            try
            {
                // Exceptions from the helper are swallowed, and the method then returns "".
                return RALROVO.EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings,terminal_name,m_resources);
            }
            catch(Exception e)
            {
            }

            return "";
        }

        public IDisposable CustomDialog(RALROVO.EvaluationEngine.FBD.FunctionNode box, RALROVO.EvaluationEngine.FBD.UI.CustomEditorExtendedParams extended_params)
        {
            return null;
        }
    }
}
