/*
 * Supplies the editing-time views for HMI pages and gadgets through one shared instance. Gadget
 * views come from the gadget view-model factory, and page views come from the view manager.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Factory
{
    public sealed class GraphicEditorViewFactoryDefault : IGraphicEditorViewFactory<IGraphicEditorPageView, IGraphicGadgetView>
    {
        public static readonly GraphicEditorViewFactoryDefault Instance = new GraphicEditorViewFactoryDefault();

        private GraphicEditorViewFactoryDefault()
        { }

        #region IHmiGadgetViewFactory Member

        /// <summary>
        /// Any exception while creating the gadget view is swallowed and null is returned, so
        /// callers must handle null for a gadget that cannot be shown.
        /// </summary>
        public IGraphicGadgetView CreateGadgetView(GadgetBase gadget, IHmiPageView parent)
        {
            try
            {
                return GadgetViewModelFactory.Instance.CreateGadgetView(gadget, parent);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        #endregion

        #region IHmiPageViewFactory<IGraphicEditorPageView> Member

        public IGraphicEditorPageView CreatePageView(GraphicEditorPageBase page)
        {
            // Resolves the page view registered under the template editor's default key, passing
            // this factory so the page can create its gadget views through it.
            return RALROVO.ApplicationModel.View.ViewsManager.GetView<IGraphicEditorPageView, IGraphicEditorViewFactory<IGraphicEditorPageView, IGraphicGadgetView>>(HmiGraphicTemplateEditorView.DefaultViewKey, page, this);
        }

        #endregion
    }
}
