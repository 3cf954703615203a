/*
 * Supplies the editor-side drawing and help text for the on/off control sequence box, choosing
 * between two sets of assets by the box's Acting mode. The constructor loads a full image, a small
 * image and a help resource set for each mode. DrawBox, GetSmallImage and GetTerminalDescription
 * read Acting on every call to pick the DIRECT set (B30 help) or the REVERSE set (B31 help). Group
 * icons come from the shared EditorAccess passed in at construction.
 */
#region

using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

#endregion

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
    public class B30_to_B31_NEWOnOffControlSequenceNodeEditor : IFBDEditor
    {
        private EditorAccess m_EditorAccess;
        private Image m_SMALL_image_direct;
        private Image m_SMALL_image_reverse;
        /// <summary>
        /// These tables start empty and are handed to EditorHelper together with the matching
        /// resource set; B30 is used for DIRECT boxes and B31 for REVERSE boxes.
        /// </summary>
        private Hashtable m_terminal_strings_B30,
                          m_terminal_strings_B31;
        private Image m_image_direct,
                      m_image_reverse;
        private ResourceManager m_resources_B30,
                                m_resources_B31;

        public B30_to_B31_NEWOnOffControlSequenceNodeEditor(EditorAccess m_EditorAccess)
        {
            this.m_EditorAccess = m_EditorAccess;
            m_terminal_strings_B30 = new Hashtable();
            m_terminal_strings_B31 = new Hashtable();
            // Each asset loads in its own try block, so one failed load leaves only that field
            // null and the others still load.
            try
            {
                m_resources_B30 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B30",
                                                      System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch
            {
                m_resources_B30 = null;
            }
            try
            {
                m_resources_B31 = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B31",
                                                      System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch
            {
                m_resources_B31 = null;
            }
            try
            {
                m_image_direct = ResourceAccess.GetImageResource("B30_to_B31_NEWOnOffControlSequenceNodedirect.png");
            }
            catch
            {
                m_image_direct = null;
            }
            try
            {
                m_SMALL_image_direct = ResourceAccess.GetImageResource("SMALL_B30_to_B31_NEWOnOffControlSequenceNodedirect.gif");
            }
            catch
            {
                m_SMALL_image_direct = null;
            }
            try
            {
                m_image_reverse = ResourceAccess.GetImageResource("B30_to_B31_NEWOnOffControlSequenceNodereverse.png");
            }
            catch
            {
                m_image_reverse = null;
            }
            try
            {
                m_SMALL_image_reverse = ResourceAccess.GetImageResource("SMALL_B30_to_B31_NEWOnOffControlSequenceNodereverse.gif");
            }
            catch
            {
                m_SMALL_image_reverse = null;
            }
        }

        public void DrawBox(Object bitmap, FunctionNode box)
        {
            // The bitmap argument must be a Bitmap; otherwise the cast yields null and
            // Graphics.FromImage throws here, outside the try.
            Graphics gr = Graphics.FromImage(bitmap as Bitmap);
            var on_off_control_sequence =
                (box) as B30_to_B31_NEWOnOffControlSequenceNode;
            // A box of another type (null cast), an image that failed to load, or any drawing
            // error is swallowed and leaves the bitmap unchanged; gr is still disposed afterwards.
            try
            {
                if (on_off_control_sequence.Acting ==
                    B30_to_B31_NEWOnOffControlSequenceNode.ActingType.DIRECT)
                {
                    // The image is stretched to cover the whole bitmap, so a 120x80 bitmap gets
                    // the image scaled to 120x80 from its top-left corner.
                    gr.DrawImage(m_image_direct,
                                 new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
                }
                if (on_off_control_sequence.Acting ==
                    B30_to_B31_NEWOnOffControlSequenceNode.ActingType.REVERSE)
                {
                    gr.DrawImage(m_image_reverse,
                                 new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));
                }
            }
            catch
            {}
            gr.Dispose();
        }

        public Object GetSmallImage(FunctionNode box)
        {
            // Unlike the other lookups there is no try here, so a box of another type makes the
            // Acting read throw.
            var on_off_control_sequence =
                (box) as B30_to_B31_NEWOnOffControlSequenceNode;
            if (on_off_control_sequence.Acting ==
                B30_to_B31_NEWOnOffControlSequenceNode.ActingType.DIRECT)
            {
                return m_SMALL_image_direct;
            }
            if (on_off_control_sequence.Acting ==
                B30_to_B31_NEWOnOffControlSequenceNode.ActingType.REVERSE)
            {
                return m_SMALL_image_reverse;
            }
            // Reached when Acting is neither DIRECT nor REVERSE.
            return null;
        }

        public Object GetGroupImage(string name)
        {
            // Group icons are shared across editors, so the lookup is delegated to the
            // EditorAccess given to the constructor.
            return m_EditorAccess.GetGroupImage(name);
        }

        public string GetTerminalDescription(FunctionNode box, string terminal_name)
        {
            // Any exception, including one from a box of another type, ends in the empty string
            // below, as does an Acting value other than DIRECT or REVERSE.
            try
            {
                var on_off_control_sequence =
                    (box) as B30_to_B31_NEWOnOffControlSequenceNode;
                if (on_off_control_sequence.Acting ==
                    B30_to_B31_NEWOnOffControlSequenceNode.ActingType.DIRECT)
                {
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B30, terminal_name,
                                                               m_resources_B30);
                }
                if (on_off_control_sequence.Acting ==
                    B30_to_B31_NEWOnOffControlSequenceNode.ActingType.REVERSE)
                {
                    return EditorHelper.GetTerminalDescription(m_terminal_strings_B31, terminal_name,
                                                               m_resources_B31);
                }
            }
            catch
            {}
            return "";
        }

        public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
        {
            // No custom dialog is created for this box.
            return null;
        }
    }
}
