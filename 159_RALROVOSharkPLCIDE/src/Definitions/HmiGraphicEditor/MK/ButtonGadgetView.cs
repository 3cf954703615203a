/*
 * Shows the ew_Button gadget: the one-argument constructor creates a GadgetBase with that type id,
 * and every drawing and update step comes from ButtonGadgetBaseView, since this class adds no
 * members.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.HmiData;

using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    /// <summary>
    /// Displays "ew_Button" gadget.
    /// </summary>
    public class ButtonGadgetView : ButtonGadgetBaseView
    {
        #region Constructor

        public ButtonGadgetView(object parent)
            : this(new GadgetBase("ew_Button"), parent)
        {
        }

        public ButtonGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {

        }

        #endregion
    }
}
