/*
 * Serves one editor for a box with three modes: minimum, maximum and average. Each mode has its
 * own large image, small image, terminal table and help ResourceManager, all loaded once in the
 * constructor, with a failed load left as null. DrawBox, GetSmallImage and GetTerminalDescription
 * each cast the box and read its Mode on every call. They then pick that mode's resources, so
 * changing a node's Mode changes its picture and help the next time it is drawn. GetGroupImage
 * forwards to EditorAccess, and CustomDialog returns null.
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
    public class B50_to_B52_MinMaxAverageValueNodeEditor: RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
    {
        /// <summary>
        /// Caller-supplied access object, used only by GetGroupImage.
        /// </summary>
        private EditorAccess m_EditorAccess;

        /// <summary>
        /// One table per mode (B50 minimum, B51 maximum, B52 average). Each starts empty and is
        /// passed to EditorHelper with the matching resource manager.
        /// </summary>
        private System.Collections.Hashtable m_terminal_strings_B50;
        private System.Collections.Hashtable m_terminal_strings_B51;
        private System.Collections.Hashtable m_terminal_strings_B52;
        /// <summary>
        /// The three managers follow the same mode order as the tables above. Their base names end
        /// in .IntegratedHelp.B45, B46 and B47 respectively.
        /// </summary>
        private System.Resources.ResourceManager m_resources_B50;
        private System.Resources.ResourceManager m_resources_B51;
        private System.Resources.ResourceManager m_resources_B52;

        /// <summary>
        /// Images in min/max/average pairs, where the large one is drawn in DrawBox and the SMALL_
        /// one is returned by GetSmallImage.
        /// </summary>
        private Image m_image_min;
        private Image m_SMALL_image_min;
        private Image m_image_max;
        private Image m_SMALL_image_max;
        private Image m_image_average;
        private Image m_SMALL_image_average;
        public B50_to_B52_MinMaxAverageValueNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess=m_EditorAccess;
            m_terminal_strings_B50 = new System.Collections.Hashtable();
            m_terminal_strings_B51 = new System.Collections.Hashtable();
            m_terminal_strings_B52 = new System.Collections.Hashtable();
            // The ResourceManager constructor only records the base name and assembly. A resource
            // that is absent shows up during lookup, where GetTerminalDescription's catch turns it
            // into "".
            try{m_resources_B50=new System.Resources.ResourceManager(GetType().Namespace+".IntegratedHelp.B45",System.Reflection.Assembly.GetExecutingAssembly());}catch(Exception e){m_resources_B50=null;}
            try{m_resources_B51=new System.Resources.ResourceManager(GetType().Namespace+".IntegratedHelp.B46",System.Reflection.Assembly.GetExecutingAssembly());}catch(Exception e){m_resources_B51=null;}
            try{m_resources_B52=new System.Resources.ResourceManager(GetType().Namespace+".IntegratedHelp.B47",System.Reflection.Assembly.GetExecutingAssembly());}catch(Exception e){m_resources_B52=null;}
            try{m_image_min=ResourceAccess.GetImageResource("B50_to_B52_MinMaxAverageValueNodemin.png");}catch(Exception e){m_image_min=null;}
            try{m_SMALL_image_min=ResourceAccess.GetImageResource("SMALL_B50_to_B52_MinMaxAverageValueNodemin.gif");}catch(Exception e){m_SMALL_image_min=null;}
            try{m_image_max=ResourceAccess.GetImageResource("B50_to_B52_MinMaxAverageValueNodemax.png");}catch(Exception e){m_image_max=null;}
            try{m_SMALL_image_max=ResourceAccess.GetImageResource("SMALL_B50_to_B52_MinMaxAverageValueNodemax.gif");}catch(Exception e){m_SMALL_image_max=null;}
            try{m_image_average=ResourceAccess.GetImageResource("B50_to_B52_MinMaxAverageValueNodeaverage.png");}catch(Exception e){m_image_average=null;}
            try{m_SMALL_image_average=ResourceAccess.GetImageResource("SMALL_B50_to_B52_MinMaxAverageValueNodeaverage.gif");}catch(Exception e){m_SMALL_image_average=null;}
        }

        public void DrawBox(System.Object bitmap, RALROVO.EvaluationEngine.FBD.FunctionNode box)
        {
            // Created before the try, so a non-Bitmap argument throws to the caller instead of
            // being swallowed.
            Graphics newgr = Graphics.FromImage(bitmap as Bitmap);

            // The as cast gives null for any other node type, and the Mode read inside the try
            // then throws and is caught.
            B50_to_B52_MinMaxAverageValueNode flashybox=box as B50_to_B52_MinMaxAverageValueNode;

            try
            {
                // The three tests are independent ifs, but Mode holds one value, so at most one
                // image is drawn. A Mode outside these three draws nothing. Example: Mode maximum
                // on a 90x50 bitmap draws m_image_max into RectangleF(0,0,90,50).
                if((flashybox as B50_to_B52_MinMaxAverageValueNode).Mode==B50_to_B52_MinMaxAverageValueNode.ModeType.minimum) newgr.DrawImage(m_image_min,new RectangleF(0,0,(bitmap as Bitmap).Width,(bitmap as Bitmap).Height));
                if((flashybox as B50_to_B52_MinMaxAverageValueNode).Mode==B50_to_B52_MinMaxAverageValueNode.ModeType.maximum) newgr.DrawImage(m_image_max,new RectangleF(0,0,(bitmap as Bitmap).Width,(bitmap as Bitmap).Height));
                if((flashybox as B50_to_B52_MinMaxAverageValueNode).Mode==B50_to_B52_MinMaxAverageValueNode.ModeType.average) newgr.DrawImage(m_image_average,new RectangleF(0,0,(bitmap as Bitmap).Width,(bitmap as Bitmap).Height));
            }
            catch
            {
            }
            // Reached after the try whether or not drawing failed, because the bare catch swallows
            // every exception.
            newgr.Dispose();
        }

        public System.Object GetSmallImage(RALROVO.EvaluationEngine.FBD.FunctionNode box)
        {
            // There is no try here, so the box must be a B50_to_B52_MinMaxAverageValueNode. Any
            // other node yields null and the Mode read throws to the caller.
            B50_to_B52_MinMaxAverageValueNode flashybox=box as B50_to_B52_MinMaxAverageValueNode;

            if((flashybox as B50_to_B52_MinMaxAverageValueNode).Mode==B50_to_B52_MinMaxAverageValueNode.ModeType.minimum) return m_SMALL_image_min;
            if((flashybox as B50_to_B52_MinMaxAverageValueNode).Mode==B50_to_B52_MinMaxAverageValueNode.ModeType.maximum) return m_SMALL_image_max;
            if((flashybox as B50_to_B52_MinMaxAverageValueNode).Mode==B50_to_B52_MinMaxAverageValueNode.ModeType.average) return m_SMALL_image_average;

            // Reached only when Mode is none of the three listed values.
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
                // A wrong node type or a null box throws on the first Mode read and ends at the ""
                // return.
                B50_to_B52_MinMaxAverageValueNode flashybox=box as B50_to_B52_MinMaxAverageValueNode;

                // Minimum maps to the B50 table and resources, maximum to B51, and average to B52.
                // Each lookup returns directly, so the later tests are skipped.
                if((flashybox as B50_to_B52_MinMaxAverageValueNode).Mode==B50_to_B52_MinMaxAverageValueNode.ModeType.minimum) return RALROVO.EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings_B50,terminal_name,m_resources_B50);
                if((flashybox as B50_to_B52_MinMaxAverageValueNode).Mode==B50_to_B52_MinMaxAverageValueNode.ModeType.maximum) return RALROVO.EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings_B51,terminal_name,m_resources_B51);
                if((flashybox as B50_to_B52_MinMaxAverageValueNode).Mode==B50_to_B52_MinMaxAverageValueNode.ModeType.average) return RALROVO.EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings_B52,terminal_name,m_resources_B52);
            }
            catch
            {
            }

            // Covers both a swallowed exception and a Mode matching no branch.
            return "";
        }

        public IDisposable CustomDialog(RALROVO.EvaluationEngine.FBD.FunctionNode box, RALROVO.EvaluationEngine.FBD.UI.CustomEditorExtendedParams extended_params)
        {
            return null;
        }
    }
}
