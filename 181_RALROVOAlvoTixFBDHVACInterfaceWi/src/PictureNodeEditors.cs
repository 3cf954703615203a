/*
 * Supplies picture-based editors for the HVAC function-block boxes, built the same way as the
 * general box editors. Each subclass passes its box type and help code, and the base caches the
 * picture, small icon and help ResourceManager in its constructor. The IFBDEditor members then
 * answer from those fields. CustomDialog is virtual and returns null by default, so only a
 * subclass that overrides it offers a dialog. T17 overrides it and returns a BoolTPG dialog over
 * the box and its extended parameters. Load errors are swallowed into null fields, so missing
 * resources give a blank picture or an empty terminal description rather than an exception.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Resources;
using RALROVO.AlvoTix.FBDHVAC;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms
{
    /// <summary>
    /// The editors EditorAccess creates whose files never came. Written like their siblings (T19,
    /// T24): the box picture "&lt;box type&gt;.png", its small icon "SMALL_&lt;box type&gt;.gif",
    /// terminal help from IntegratedHelp.&lt;box code&gt; (the code the box library lists it under);
    /// only the Bool scheduler (T17) has a dialog, the BoolTPG dialog beside T19's IntegerTPG.
    /// </summary>
    public abstract class PictureNodeEditor : IFBDEditor
    {
        private EditorAccess m_EditorAccess;
        private Hashtable m_terminal_strings = new Hashtable();
        private Image m_image;
        private Image m_SMALL_image;
        private ResourceManager m_resources;

        protected PictureNodeEditor(EditorAccess m_EditorAccess, Type box_type, string help_name)
        {
            this.m_EditorAccess = m_EditorAccess;
            // For example, T29_EnthalpyNode looks for "T29_EnthalpyNode.png" and
            // "SMALL_T29_EnthalpyNode.gif". A name that is not found leaves the field null.
            try { m_image = ResourceAccess.GetImageResource(box_type.Name + ".png"); } catch { m_image = null; }
            try { m_SMALL_image = ResourceAccess.GetImageResource("SMALL_" + box_type.Name + ".gif"); } catch { m_SMALL_image = null; }
            // The base name joins the HVAC namespace's IntegratedHelp prefix with the help code.
            // Nothing is read until a description is requested, so a wrong code surfaces only as
            // empty descriptions.
            try { m_resources = new ResourceManager("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.IntegratedHelp." + help_name, Assembly.GetExecutingAssembly()); }
            catch { m_resources = null; }
        }

        public void DrawBox(object bitmap, FunctionNode box)
        {
            // bitmap must be a Bitmap, because a null from the as-cast makes FromImage throw
            // before the try.
            Graphics g = Graphics.FromImage(bitmap as Bitmap);
            // A null picture makes DrawImage throw and the catch leaves the bitmap untouched. The
            // picture is scaled to the bitmap's full width and height, whatever its own aspect
            // ratio.
            try { g.DrawImage(m_image, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height)); }
            catch { }
            g.Dispose();
        }

        public object GetSmallImage(FunctionNode box) { return m_SMALL_image; }

        public object GetGroupImage(string name) { return m_EditorAccess.GetGroupImage(name); }

        public string GetTerminalDescription(FunctionNode box, string terminal_name)
        {
            // One string table per editor is handed to EditorHelper on every call. Failures,
            // including a null resource manager, are returned as an empty string.
            try { return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources); }
            catch { }
            return "";
        }

        /// <summary>
        /// Virtual so a subclass can return a dialog. Null here tells the caller the box has no
        /// custom dialog.
        /// </summary>
        public virtual IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params) { return null; }
    }

    public class T17_BoolTPGNodeEditor : PictureNodeEditor
    {
        /// <summary>
        /// The help code T17 matches the type's prefix here.
        /// </summary>
        public T17_BoolTPGNodeEditor(EditorAccess a) : base(a, typeof(T17_BoolTPGNode), "T17") { }

        public override IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
        {
            // A new BoolTPG is built on every call over the given box and parameters. The editor
            // keeps no reference to it.
            return new CustomDialogs.BoolTPG(box, extended_params);
        }
    }

    public class T1_EquithermalCurveNodeEditor : PictureNodeEditor { public T1_EquithermalCurveNodeEditor(EditorAccess a) : base(a, typeof(T1_EquithermalCurveNode), "T1") { } }
    /// <summary>
    /// The help code is used verbatim, so the T6_to_T7 editor reads T6's help. Likewise T8_to_T9
    /// reads T8's, T18 reads T32 and T23 reads T33.
    /// </summary>
    public class T6_to_T7_PulseThreePointControlNodeEditor : PictureNodeEditor { public T6_to_T7_PulseThreePointControlNodeEditor(EditorAccess a) : base(a, typeof(T6_to_T7_PulseThreePointControlNode), "T6") { } }
    public class T8_to_T9_ThreePointControllerNodeEditor : PictureNodeEditor { public T8_to_T9_ThreePointControllerNodeEditor(EditorAccess a) : base(a, typeof(T8_to_T9_ThreePointControllerNode), "T8") { } }
    public class T14_to_T15_BitRotationNodeEditor : PictureNodeEditor { public T14_to_T15_BitRotationNodeEditor(EditorAccess a) : base(a, typeof(T14_to_T15_BitRotationNode), "T14") { } }
    public class T18_NEWOperatingHoursNodeEditor : PictureNodeEditor { public T18_NEWOperatingHoursNodeEditor(EditorAccess a) : base(a, typeof(T18_NEWOperatingHoursNode), "T32") { } }
    public class T23_MinMaxControllerNodeEditor : PictureNodeEditor { public T23_MinMaxControllerNodeEditor(EditorAccess a) : base(a, typeof(T23_MinMaxControllerNode), "T33") { } }
    public class T29_EnthalpyNodeEditor : PictureNodeEditor { public T29_EnthalpyNodeEditor(EditorAccess a) : base(a, typeof(T29_EnthalpyNode), "T29") { } }
    public class T35_PumpSwitchNodeEditor : PictureNodeEditor { public T35_PumpSwitchNodeEditor(EditorAccess a) : base(a, typeof(T35_PumpSwitchNode), "T35") { } }
    public class T36_PowerMeterNodeEditor : PictureNodeEditor { public T36_PowerMeterNodeEditor(EditorAccess a) : base(a, typeof(T36_PowerMeterNode), "T36") { } }
    public class T39_RecuperationNodeEditor : PictureNodeEditor { public T39_RecuperationNodeEditor(EditorAccess a) : base(a, typeof(T39_RecuperationNode), "T39") { } }
}
