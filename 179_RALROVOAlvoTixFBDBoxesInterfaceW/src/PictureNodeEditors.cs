/*
 * Supplies picture-based editors for function-block boxes. Each concrete class names only its box
 * type and help resource code. The shared base loads everything in its constructor and answers the
 * IFBDEditor queries from those cached fields. DrawBox stretches the box picture over the whole
 * bitmap it is given, and the small icon is returned as loaded. Group images are passed through to
 * EditorAccess, and terminal descriptions are looked up through EditorHelper with one string table
 * per editor. Every resource failure is swallowed into a null field, so a missing picture or help
 * set gives a blank box or an empty description instead of an exception.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Resources;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
    /// <summary>
    /// The editors EditorAccess creates whose files never came. Written like their siblings (BD19,
    /// B14, B57): the box picture "&lt;box type&gt;.png", its small icon "SMALL_&lt;box type&gt;.gif",
    /// terminal help from IntegratedHelp.&lt;box code&gt; (the code the box library lists it under),
    /// and no custom dialog.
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
            // File names come from the box type's simple name. For example,
            // B1_FixedAnalogueValueNode gives "B1_FixedAnalogueValueNode.png" and
            // "SMALL_B1_FixedAnalogueValueNode.gif". A failed lookup leaves the field null.
            try { m_image = ResourceAccess.GetImageResource(box_type.Name + ".png"); } catch { m_image = null; }
            try { m_SMALL_image = ResourceAccess.GetImageResource("SMALL_" + box_type.Name + ".gif"); } catch { m_SMALL_image = null; }
            // Constructing a ResourceManager does not load the resource set. A missing
            // IntegratedHelp set therefore only fails at lookup time, inside
            // GetTerminalDescription's catch.
            try { m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp." + help_name, Assembly.GetExecutingAssembly()); }
            catch { m_resources = null; }
        }

        public void DrawBox(object bitmap, FunctionNode box)
        {
            // bitmap must be a Bitmap. Otherwise the as-cast yields null and FromImage throws
            // here, outside the try.
            Graphics g = Graphics.FromImage(bitmap as Bitmap);
            // When m_image is null DrawImage throws, and the empty catch leaves the bitmap as it
            // was. Because everything is caught, g is always disposed on the next line.
            try { g.DrawImage(m_image, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height)); }
            catch { }
            g.Dispose();
        }

        /// <summary>
        /// Returns the cached icon, or null if the .gif was not found. The box argument plays no
        /// part.
        /// </summary>
        public object GetSmallImage(FunctionNode box) { return m_SMALL_image; }

        public object GetGroupImage(string name) { return m_EditorAccess.GetGroupImage(name); }

        public string GetTerminalDescription(FunctionNode box, string terminal_name)
        {
            // The same Hashtable is passed on every call, so anything EditorHelper stores in it
            // persists for this editor's lifetime. Any exception, including one caused by a null
            // m_resources, turns into "".
            try { return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources); }
            catch { }
            return "";
        }

        /// <summary>
        /// Not virtual here, so none of these box editors can offer a dialog.
        /// </summary>
        public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params) { return null; }
    }

    public class B1_FixedAnalogueValueNodeEditor : PictureNodeEditor { public B1_FixedAnalogueValueNodeEditor(EditorAccess a) : base(a, typeof(B1_FixedAnalogueValueNode), "B1") { } }
    /// <summary>
    /// The help code is used exactly as given. So B11 reads IntegratedHelp.B12, B60 reads B55, B71
    /// reads B81 and B83 reads B86.
    /// </summary>
    public class B11_IntegerDemultiplexerNodeEditor : PictureNodeEditor { public B11_IntegerDemultiplexerNodeEditor(EditorAccess a) : base(a, typeof(B11_IntegerDemultiplexerNode), "B12") { } }
    public class B15_DA_TransferNodeEditor : PictureNodeEditor { public B15_DA_TransferNodeEditor(EditorAccess a) : base(a, typeof(B15_DA_TransferNode), "B15") { } }
    public class B60_SgnNodeEditor : PictureNodeEditor { public B60_SgnNodeEditor(EditorAccess a) : base(a, typeof(B60_SgnNode), "B55") { } }
    public class B71_FourPointFunctionNodeEditor : PictureNodeEditor { public B71_FourPointFunctionNodeEditor(EditorAccess a) : base(a, typeof(B71_FourPointFunctionNode), "B81") { } }
    public class B77_IntegerDivNodeEditor : PictureNodeEditor { public B77_IntegerDivNodeEditor(EditorAccess a) : base(a, typeof(B77_IntegerDivNode), "B77") { } }
    public class B83_FilterNodeEditor : PictureNodeEditor { public B83_FilterNodeEditor(EditorAccess a) : base(a, typeof(B83_FilterNode), "B86") { } }
    public class B150_DebugNodeEditor : PictureNodeEditor { public B150_DebugNodeEditor(EditorAccess a) : base(a, typeof(B150_DebugNode), "B150") { } }
    public class BD16_BitCompositionNodeEditor : PictureNodeEditor { public BD16_BitCompositionNodeEditor(EditorAccess a) : base(a, typeof(BD16_BitCompositionNode), "BD16") { } }
    public class BD18_Bit_CompositionNodeEditor : PictureNodeEditor { public BD18_Bit_CompositionNodeEditor(EditorAccess a) : base(a, typeof(BD18_Bit_CompositionNode), "BD18") { } }
    public class BD50_AlarmMemoryNodeEditor : PictureNodeEditor { public BD50_AlarmMemoryNodeEditor(EditorAccess a) : base(a, typeof(BD50_AlarmMemoryNode), "BD50") { } }
}
