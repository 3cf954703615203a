/*
 * Creates a gadget view for a GadgetBase inside a parent page view; the out modifier lets a
 * factory of a derived view type serve as a factory of a base view type.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel
{
    public interface IHmiGadgetViewFactory<out TGadgetView> where TGadgetView : IHmiGadgetView
    {
        public TGadgetView CreateGadgetView(GadgetBase gadget, IHmiPageView parent);
    }
}
