/*
 * Drives the editor view of a box with two modes, plus_only and all. Each mode has its own large
 * image, small image, terminal table and help ResourceManager, all prepared once in the
 * constructor. Any failed load leaves that field null. DrawBox, GetSmallImage and
 * GetTerminalDescription cast the box on each call, read Mode, and use that mode's set. The B74
 * set serves plus_only and the B75 set serves all. GetGroupImage forwards to EditorAccess, and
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
    public class B74_to_B75_IntegerSummationSubtractionNodeEditor: RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
    {
        /// <summary>
        /// Caller-supplied access object, used only for group images.
        /// </summary>
        private EditorAccess m_EditorAccess;

        /// <summary>
        /// Per-mode tables, created empty and given to EditorHelper alongside the matching resource
        /// manager: B74 for plus_only, B75 for all.
        /// </summary>
        private System.Collections.Hashtable m_terminal_strings_B74;
        private System.Collections.Hashtable m_terminal_strings_B75;
        private System.Resources.ResourceManager m_resources_B74;
        private System.Resources.ResourceManager m_resources_B75;

        /// <summary>
        /// plus_only and all pairs. The large images are drawn by DrawBox and the SMALL_ ones are
        /// returned by GetSmallImage.
        /// </summary>
        private Image m_image_plus_only;
        private Image m_SMALL_image_plus_only;
        private Image m_image_all;
        private Image m_SMALL_image_all;
        public B74_to_B75_IntegerSummationSubtractionNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess=m_EditorAccess;
            m_terminal_strings_B74 = new System.Collections.Hashtable();
            m_terminal_strings_B75 = new System.Collections.Hashtable();
            // The base names are this namespace plus ".IntegratedHelp.B74" and
            // ".IntegratedHelp.B75", read from the executing assembly.
            try{m_resources_B74=new System.Resources.ResourceManager(GetType().Namespace+".IntegratedHelp.B74",System.Reflection.Assembly.GetExecutingAssembly());}catch(Exception e){m_resources_B74=null;}
            try{m_resources_B75=new System.Resources.ResourceManager(GetType().Namespace+".IntegratedHelp.B75",System.Reflection.Assembly.GetExecutingAssembly());}catch(Exception e){m_resources_B75=null;}
            try{m_image_plus_only=ResourceAccess.GetImageResource("B74_to_B75_IntegerSummationSubtractionNodeplus_only.png");}catch(Exception e){m_image_plus_only=null;}
            try{m_SMALL_image_plus_only=ResourceAccess.GetImageResource("SMALL_B74_to_B75_IntegerSummationSubtractionNodeplus_only.gif");}catch(Exception e){m_SMALL_image_plus_only=null;}
            try{m_image_all=ResourceAccess.GetImageResource("B74_to_B75_IntegerSummationSubtractionNodeall.png");}catch(Exception e){m_image_all=null;}
            try{m_SMALL_image_all=ResourceAccess.GetImageResource("SMALL_B74_to_B75_IntegerSummationSubtractionNodeall.gif");}catch(Exception e){m_SMALL_image_all=null;}
        }

        public void DrawBox(System.Object bitmap, RALROVO.EvaluationEngine.FBD.FunctionNode box)
        {
            // Outside the try, so a bitmap that is not a Bitmap throws to the caller.
            Graphics newgr = Graphics.FromImage(bitmap as Bitmap);

            // The as cast yields null for another node type, and the Mode access inside the try
            // then throws and is swallowed.
            B74_to_B75_IntegerSummationSubtractionNode flashybox=box as B74_to_B75_IntegerSummationSubtractionNode;

            try
            {
                // Only one branch can match a given Mode, and any other value draws nothing.
                // Example: Mode all on a 120x80 bitmap draws m_image_all into
                // RectangleF(0,0,120,80). A null image throws and is swallowed.
                if((flashybox as B74_to_B75_IntegerSummationSubtractionNode).Mode==B74_to_B75_IntegerSummationSubtractionNode.ModeType.plus_only) newgr.DrawImage(m_image_plus_only,new RectangleF(0,0,(bitmap as Bitmap).Width,(bitmap as Bitmap).Height));
                if((flashybox as B74_to_B75_IntegerSummationSubtractionNode).Mode==B74_to_B75_IntegerSummationSubtractionNode.ModeType.all) newgr.DrawImage(m_image_all,new RectangleF(0,0,(bitmap as Bitmap).Width,(bitmap as Bitmap).Height));
            }
            catch
            {
            }
            // Runs after every outcome of the try, since the bare catch absorbs all exceptions.
            newgr.Dispose();
        }

        public System.Object GetSmallImage(RALROVO.EvaluationEngine.FBD.FunctionNode box)
        {
            // There is no try here, so the box must be a
            // B74_to_B75_IntegerSummationSubtractionNode. Anything else makes the Mode read throw
            // to the caller.
            B74_to_B75_IntegerSummationSubtractionNode flashybox=box as B74_to_B75_IntegerSummationSubtractionNode;

            if((flashybox as B74_to_B75_IntegerSummationSubtractionNode).Mode==B74_to_B75_IntegerSummationSubtractionNode.ModeType.plus_only) return m_SMALL_image_plus_only;
            if((flashybox as B74_to_B75_IntegerSummationSubtractionNode).Mode==B74_to_B75_IntegerSummationSubtractionNode.ModeType.all) return m_SMALL_image_all;

            // Returned when Mode is neither plus_only nor all.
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
                // A wrong type or null box throws on the Mode read and ends at the "" below.
                B74_to_B75_IntegerSummationSubtractionNode flashybox=box as B74_to_B75_IntegerSummationSubtractionNode;

                // plus_only pairs the B74 table with m_resources_B74, and all pairs B75 with
                // m_resources_B75. A match returns at once.
                if((flashybox as B74_to_B75_IntegerSummationSubtractionNode).Mode==B74_to_B75_IntegerSummationSubtractionNode.ModeType.plus_only) return RALROVO.EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings_B74,terminal_name,m_resources_B74);
                if((flashybox as B74_to_B75_IntegerSummationSubtractionNode).Mode==B74_to_B75_IntegerSummationSubtractionNode.ModeType.all) return RALROVO.EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings_B75,terminal_name,m_resources_B75);
            }
            catch
            {
            }

            // Covers both a swallowed exception and an unmatched Mode.
            return "";
        }

        public IDisposable CustomDialog(RALROVO.EvaluationEngine.FBD.FunctionNode box, RALROVO.EvaluationEngine.FBD.UI.CustomEditorExtendedParams extended_params)
        {
            return null;
        }
    }
}
