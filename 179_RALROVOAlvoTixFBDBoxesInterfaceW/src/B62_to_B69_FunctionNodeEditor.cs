/*
 * Serves one editor for eight single-operation function boxes and chooses pictures and help by the
 * box's Operation value. The constructor builds eight empty terminal-string tables and eight help
 * ResourceManagers. It also loads a full and a small image for each of the eight operations,
 * leaving null any field whose load throws. DrawBox, GetSmallImage and GetTerminalDescription cast
 * the incoming box to B62_to_B69_FunctionNode and compare its Operation against pow, sqrt, log,
 * exp10, ln, exp, sin and cos in that order, then use the fields of the matching operation. Help
 * fields are numbered B62 to B69 in that same order, while image fields are named by operation.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Collections;
using System.Drawing;

using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
    public class B62_to_B69_FunctionNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
    {
        /// <summary>
        /// Host access object, used only to forward GetGroupImage.
        /// </summary>
        private EditorAccess m_EditorAccess = null;

        /// <summary>
        /// One table per operation, numbered in the order pow, sqrt, log, exp10, ln, exp, sin, cos.
        /// Each starts empty, is never filled here, and is only passed to
        /// EditorHelper.GetTerminalDescription alongside the ResourceManager of the same number.
        /// </summary>
        private Hashtable m_terminal_strings_B62;
        private Hashtable m_terminal_strings_B63;
        private Hashtable m_terminal_strings_B64;
        private Hashtable m_terminal_strings_B65;
        private Hashtable m_terminal_strings_B66;
        private Hashtable m_terminal_strings_B67;
        private Hashtable m_terminal_strings_B68;
        private Hashtable m_terminal_strings_B69;

        /// <summary>
        /// Help sources paired by number with the tables above; B65 serves exp10 and B68 serves
        /// sin.
        /// </summary>
        private System.Resources.ResourceManager m_resources_B62;
        private System.Resources.ResourceManager m_resources_B63;
        private System.Resources.ResourceManager m_resources_B64;
        private System.Resources.ResourceManager m_resources_B65;
        private System.Resources.ResourceManager m_resources_B66;
        private System.Resources.ResourceManager m_resources_B67;
        private System.Resources.ResourceManager m_resources_B68;
        private System.Resources.ResourceManager m_resources_B69;

        /// <summary>
        /// A full and a small picture per operation. DrawBox stretches the full one over the box
        /// bitmap, and GetSmallImage returns the small one as it is.
        /// </summary>
        private Image m_image_pow;
        private Image m_SMALL_image_pow;
        private Image m_image_sqrt;
        private Image m_SMALL_image_sqrt;
        private Image m_image_log;
        private Image m_SMALL_image_log;
        private Image m_image_exp10;
        private Image m_SMALL_image_exp10;
        private Image m_image_ln;
        private Image m_SMALL_image_ln;
        private Image m_image_exp;
        private Image m_SMALL_image_exp;
        private Image m_image_sin;
        private Image m_SMALL_image_sin;
        private Image m_image_cos;
        private Image m_SMALL_image_cos;

        /// <summary>
        /// Each of the eight help loads and sixteen image loads has its own try, so one missing
        /// resource nulls only its own field while the rest still load.
        /// </summary>
        public B62_to_B69_FunctionNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess = m_EditorAccess;

            m_terminal_strings_B62 = new Hashtable();
            m_terminal_strings_B63 = new Hashtable();
            m_terminal_strings_B64 = new Hashtable();
            m_terminal_strings_B65 = new Hashtable();
            m_terminal_strings_B66 = new Hashtable();
            m_terminal_strings_B67 = new Hashtable();
            m_terminal_strings_B68 = new Hashtable();
            m_terminal_strings_B69 = new Hashtable();
            
            
            // load the help
            try { m_resources_B62 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B62", Assembly.GetExecutingAssembly()); }
            catch { m_resources_B62 = null; }     
            // Only the trailing number of the base name changes between these loads; all of them
            // look up resources in this executing assembly.
            try { m_resources_B63 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B63", Assembly.GetExecutingAssembly()); }
            catch { m_resources_B63 = null; }     
            try { m_resources_B64 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B64", Assembly.GetExecutingAssembly()); }
            catch { m_resources_B64 = null; }     
            try { m_resources_B65 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B65", Assembly.GetExecutingAssembly()); }
            catch { m_resources_B65 = null; }     
            try { m_resources_B66 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B66", Assembly.GetExecutingAssembly()); }
            catch { m_resources_B66 = null; }     
            try { m_resources_B67 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B67", Assembly.GetExecutingAssembly()); }
            catch { m_resources_B67 = null; }     
            try { m_resources_B68 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B68", Assembly.GetExecutingAssembly()); }
            catch { m_resources_B68 = null; }     
            try { m_resources_B69 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B69", Assembly.GetExecutingAssembly()); }
            catch { m_resources_B69 = null; }
            
            // load the image for the box
            try { m_image_pow = ResourceAccess.GetImageResource("B62_to_B69_FunctionNodepow.png"); }
            catch { m_image_pow = null; }

            // load a small version of the image for the box
            try { m_SMALL_image_pow = ResourceAccess.GetImageResource("SMALL_B62_to_B69_FunctionNodepow.gif"); }
            catch { m_SMALL_image_pow = null; }
            
            // load the image for the box
            try { m_image_sqrt = ResourceAccess.GetImageResource("B62_to_B69_FunctionNodesqrt.png"); }
            catch { m_image_sqrt = null; }

            // load a small version of the image for the box
            try { m_SMALL_image_sqrt = ResourceAccess.GetImageResource("SMALL_B62_to_B69_FunctionNodesqrt.gif"); }
            catch { m_SMALL_image_sqrt = null; }            

            // load the image for the box
            try { m_image_log = ResourceAccess.GetImageResource("B62_to_B69_FunctionNodelog.png"); }
            catch { m_image_log = null; }

            // load a small version of the image for the box
            try { m_SMALL_image_log = ResourceAccess.GetImageResource("SMALL_B62_to_B69_FunctionNodelog.gif"); }
            catch { m_SMALL_image_log = null; }            

            // load the image for the box
            try { m_image_exp10 = ResourceAccess.GetImageResource("B62_to_B69_FunctionNodeexp10.png"); }
            catch { m_image_exp10 = null; }

            // load a small version of the image for the box
            try { m_SMALL_image_exp10 = ResourceAccess.GetImageResource("SMALL_B62_to_B69_FunctionNodeexp10.gif"); }
            catch { m_SMALL_image_exp10 = null; }            
            
            // load the image for the box
            try { m_image_ln = ResourceAccess.GetImageResource("B62_to_B69_FunctionNodeln.png"); }
            catch { m_image_ln = null; }

            // load a small version of the image for the box
            try { m_SMALL_image_ln = ResourceAccess.GetImageResource("SMALL_B62_to_B69_FunctionNodeln.gif"); }
            catch { m_SMALL_image_ln = null; }            

            // load the image for the box
            try { m_image_exp = ResourceAccess.GetImageResource("B62_to_B69_FunctionNodeexp.png"); }
            catch { m_image_exp = null; }

            // load a small version of the image for the box
            try { m_SMALL_image_exp = ResourceAccess.GetImageResource("SMALL_B62_to_B69_FunctionNodeexp.gif"); }
            catch { m_SMALL_image_exp = null; }            
            
            // load the image for the box
            try { m_image_sin = ResourceAccess.GetImageResource("B62_to_B69_FunctionNodesin.png"); }
            catch { m_image_sin = null; }

            // load a small version of the image for the box
            try { m_SMALL_image_sin = ResourceAccess.GetImageResource("SMALL_B62_to_B69_FunctionNodesin.gif"); }
            catch { m_SMALL_image_sin = null; }            

            // load the image for the box
            try { m_image_cos = ResourceAccess.GetImageResource("B62_to_B69_FunctionNodecos.png"); }
            catch { m_image_cos = null; }

            // load a small version of the image for the box
            try { m_SMALL_image_cos = ResourceAccess.GetImageResource("SMALL_B62_to_B69_FunctionNodecos.gif"); }
            catch { m_SMALL_image_cos = null; }            
        }

        #region Drawing related members

        /// <summary>
        /// Draws the full image for the box's operation scaled to fill the bitmap; for an ln box on
        /// a 100x60 bitmap, m_image_ln is stretched to the rectangle (0,0,100,60).
        /// </summary>
        public void DrawBox(/*Bitmap*/ object bitmap, FunctionNode box)
        {
            Graphics g = Graphics.FromImage(bitmap as Bitmap);
            // The as cast gives null for a box of any other type; the Operation read that follows
            // sits inside the try, so such a box draws nothing instead of throwing.
            B62_to_B69_FunctionNode func_node = box as B62_to_B69_FunctionNode;
            try 
            {
                // These are independent ifs rather than else-if, so every comparison runs, but
                // Operation holds one value and so at most one image is drawn. A value outside
                // these eight leaves the bitmap unchanged. So does a null image for the matching
                // operation, because its ArgumentNullException falls into the catch.
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.pow)
                    g.DrawImage(m_image_pow, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height)); 
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.sqrt)
                    g.DrawImage(m_image_sqrt, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height)); 
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.log)
                    g.DrawImage(m_image_log, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height)); 
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.exp10)
                    g.DrawImage(m_image_exp10, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height)); 
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.ln)
                    g.DrawImage(m_image_ln, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height)); 
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.exp)
                    g.DrawImage(m_image_exp, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height)); 
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.sin)
                    g.DrawImage(m_image_sin, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height)); 
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.cos)
                    g.DrawImage(m_image_cos, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height)); 
            }
            catch { }
            // Runs on every path past the catch, so the Graphics created above is released even
            // when drawing failed.
            g.Dispose();
        }

        /* you shouldn't: call DrawBox from GetSmallImage */
        public object GetSmallImage(FunctionNode box)
        { 
            // box is expected to be a B62_to_B69_FunctionNode, because the comparisons below read
            // Operation straight from the cast result.
            B62_to_B69_FunctionNode func_node = box as B62_to_B69_FunctionNode;
            // The first match returns at once; for example, a cos box fails seven tests before it
            // receives m_SMALL_image_cos.
            if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.pow)
                return m_SMALL_image_pow;
            if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.sqrt)
                return m_SMALL_image_sqrt;
            if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.log)
                return m_SMALL_image_log;
            if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.exp10)
                return m_SMALL_image_exp10;
            if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.ln)
                return m_SMALL_image_ln;
            if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.exp)
                return m_SMALL_image_exp;
            if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.sin)
                return m_SMALL_image_sin;
            if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.cos)
                return m_SMALL_image_cos;
            // Reached only for an Operation outside the eight listed. The caller then gets null,
            // the same value it gets when the matching small image failed to load.
            return null;
        }
        /// <summary>
        /// Group icons are not kept per operation; the name is forwarded to the host unchanged.
        /// </summary>
        public object GetGroupImage(string name)                       { return m_EditorAccess.GetGroupImage(name); }

        #endregion

        #region Context Help related members

        /// <summary>
        /// Chooses the help pair that matches the box's operation and lets EditorHelper look up
        /// terminal_name in it. For example, a sin box reads from m_terminal_strings_B68 and
        /// m_resources_B68.
        /// </summary>
        public string GetTerminalDescription(FunctionNode box,
                                             string terminal_name)
        {
            try 
            {
                // The cast and every Operation read are inside the try, so a box of another type
                // ends in the catch and receives an empty string.
                B62_to_B69_FunctionNode func_node = box as B62_to_B69_FunctionNode;
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.pow)
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B62, terminal_name, m_resources_B62);
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.sqrt)
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B63, terminal_name, m_resources_B63);
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.log)
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B64, terminal_name, m_resources_B64);
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.exp10)
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B65, terminal_name, m_resources_B65);
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.ln)
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B66, terminal_name, m_resources_B66);
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.exp)
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B67, terminal_name, m_resources_B67);
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.sin)
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B68, terminal_name, m_resources_B68);
                if (func_node.Operation == B62_to_B69_FunctionNode.OperationType.cos)
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B69, terminal_name, m_resources_B69);
            }
            catch { }
            // Returned when no operation matched, or when the cast or the helper threw.
            return "";
        }

        #endregion

        #region Custom Editor dialog related members

        /// <summary>
        /// None of the eight operations has a custom dialog; null is returned for every box.
        /// </summary>
        public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params) { return null; }

        #endregion
    }

}
