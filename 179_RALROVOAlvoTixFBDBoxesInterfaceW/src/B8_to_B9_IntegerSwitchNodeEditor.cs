/*
 * Handles the editor view of an integer switch box that has two Sign variants, basic and plus.
 * Each variant has its own large image, small image, terminal table and help ResourceManager,
 * loaded once in the constructor with failures left null. DrawBox, GetSmallImage and
 * GetTerminalDescription cast the box each call and read Sign to choose the variant's resources.
 * The B8 set serves basic and the B9 set serves plus. GetGroupImage forwards to EditorAccess, and
 * CustomDialog returns null.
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
    public class B8_to_B9_IntegerSwitchNodeEditor: RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
    {
        /// <summary>
        /// Caller-supplied access object, used only for group images.
        /// </summary>
        private EditorAccess m_EditorAccess;

        /// <summary>
        /// Per-variant tables, created empty and passed to EditorHelper: B8 with basic, B9 with
        /// plus.
        /// </summary>
        private System.Collections.Hashtable m_terminal_strings_B8;
        private System.Collections.Hashtable m_terminal_strings_B9;
        /// <summary>
        /// Paired with the tables above. m_resources_B8 has base name ending .IntegratedHelp.B7 and
        /// m_resources_B9 has one ending .IntegratedHelp.B8.
        /// </summary>
        private System.Resources.ResourceManager m_resources_B8;
        private System.Resources.ResourceManager m_resources_B9;

        /// <summary>
        /// basic and plus pairs, where DrawBox uses the large images and GetSmallImage returns the
        /// SMALL_ ones.
        /// </summary>
        private Image m_image_basic;
        private Image m_SMALL_image_basic;
        private Image m_image_plus;
        private Image m_SMALL_image_plus;
        public B8_to_B9_IntegerSwitchNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess=m_EditorAccess;
            m_terminal_strings_B8 = new System.Collections.Hashtable();
            m_terminal_strings_B9 = new System.Collections.Hashtable();
            try{m_resources_B8=new System.Resources.ResourceManager(GetType().Namespace+".IntegratedHelp.B7",System.Reflection.Assembly.GetExecutingAssembly());}catch(Exception e){m_resources_B8=null;}
            try{m_resources_B9=new System.Resources.ResourceManager(GetType().Namespace+".IntegratedHelp.B8",System.Reflection.Assembly.GetExecutingAssembly());}catch(Exception e){m_resources_B9=null;}
            try{m_image_basic=ResourceAccess.GetImageResource("B8_to_B9_IntegerSwitchNodebasic.png");}catch(Exception e){m_image_basic=null;}
            try{m_SMALL_image_basic=ResourceAccess.GetImageResource("SMALL_B8_to_B9_IntegerSwitchNodebasic.gif");}catch(Exception e){m_SMALL_image_basic=null;}
            try{m_image_plus=ResourceAccess.GetImageResource("B8_to_B9_IntegerSwitchNodeplus.png");}catch(Exception e){m_image_plus=null;}
            try{m_SMALL_image_plus=ResourceAccess.GetImageResource("SMALL_B8_to_B9_IntegerSwitchNodeplus.gif");}catch(Exception e){m_SMALL_image_plus=null;}
        }

        public void DrawBox(System.Object bitmap, RALROVO.EvaluationEngine.FBD.FunctionNode box)
        {
            // Outside the try, so a non-Bitmap argument throws to the caller.
            Graphics newgr = Graphics.FromImage(bitmap as Bitmap);

            // The as cast gives null for another node type, and the Sign read inside the try then
            // throws and is caught.
            B8_to_B9_IntegerSwitchNode flashybox=box as B8_to_B9_IntegerSwitchNode;

            try
            {
                // At most one branch matches a given Sign, and any other value draws nothing.
                // Example: Sign plus on a 60x60 bitmap draws m_image_plus into
                // RectangleF(0,0,60,60).
                if((flashybox as B8_to_B9_IntegerSwitchNode).Sign==B8_to_B9_IntegerSwitchNode.SignType.basic) newgr.DrawImage(m_image_basic,new RectangleF(0,0,(bitmap as Bitmap).Width,(bitmap as Bitmap).Height));
                if((flashybox as B8_to_B9_IntegerSwitchNode).Sign==B8_to_B9_IntegerSwitchNode.SignType.plus) newgr.DrawImage(m_image_plus,new RectangleF(0,0,(bitmap as Bitmap).Width,(bitmap as Bitmap).Height));
            }
            catch
            {
            }
            // Reached on every path through the try, since the bare catch swallows all exceptions.
            newgr.Dispose();
        }

        public System.Object GetSmallImage(RALROVO.EvaluationEngine.FBD.FunctionNode box)
        {
            // There is no try here, so the box must be a B8_to_B9_IntegerSwitchNode. Any other
            // type makes the Sign read throw to the caller.
            B8_to_B9_IntegerSwitchNode flashybox=box as B8_to_B9_IntegerSwitchNode;

            if((flashybox as B8_to_B9_IntegerSwitchNode).Sign==B8_to_B9_IntegerSwitchNode.SignType.basic) return m_SMALL_image_basic;
            if((flashybox as B8_to_B9_IntegerSwitchNode).Sign==B8_to_B9_IntegerSwitchNode.SignType.plus) return m_SMALL_image_plus;

            // Returned when Sign is neither basic nor plus.
            return null;
        }

        public System.Object GetGroupImage(string name)
        {
            return m_EditorAccess.GetGroupImage(name);
        }

        public string GetTerminalDescription(RALROVO.EvaluationEngine.FBD.FunctionNode box, string terminal_name)
        {
            try
            {
                // A wrong type or null box throws on the Sign read and ends at the "" return.
                B8_to_B9_IntegerSwitchNode flashybox=box as B8_to_B9_IntegerSwitchNode;

                // basic uses the B8 table and resources, and plus uses B9. A match returns
                // directly.
                if((flashybox as B8_to_B9_IntegerSwitchNode).Sign==B8_to_B9_IntegerSwitchNode.SignType.basic) return RALROVO.EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings_B8,terminal_name,m_resources_B8);
                if((flashybox as B8_to_B9_IntegerSwitchNode).Sign==B8_to_B9_IntegerSwitchNode.SignType.plus) return RALROVO.EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings_B9,terminal_name,m_resources_B9);
            }
            catch
            {
            }

            // Reached after a swallowed exception or when Sign matches no branch.
            return "";
        }

        public IDisposable CustomDialog(RALROVO.EvaluationEngine.FBD.FunctionNode box, RALROVO.EvaluationEngine.FBD.UI.CustomEditorExtendedParams extended_params)
        {
            return null;
        }
    }
}
