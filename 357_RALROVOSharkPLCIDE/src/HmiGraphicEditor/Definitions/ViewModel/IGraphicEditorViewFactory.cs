namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel
{
    // The factory pair its implementers (GraphicEditorViewFactoryDefault, ...Commissioning) declare
    // under their region names: the page views and the gadget views of one editor.
    /// <summary>Creates an editor's page views and the gadget views on them.</summary>
    public interface IGraphicEditorViewFactory<out TPageView, out TGadgetView> : IHmiPageViewFactory<TPageView>, IHmiGadgetViewFactory<TGadgetView>
        where TPageView : IHmiPageView
        where TGadgetView : IHmiGadgetView
    {
    }
}
