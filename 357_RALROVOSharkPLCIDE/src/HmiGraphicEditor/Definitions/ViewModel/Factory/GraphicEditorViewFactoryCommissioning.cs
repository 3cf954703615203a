/*
 * Builds the live, interactive views of HMI pages and gadgets used in commissioning. One
 * commissioning context is made from the deploy context when the factory is constructed. It is
 * shared by every page view and by each data-bound gadget view this instance creates. Template and
 * popup gadgets receive the factory itself, so the gadgets nested inside them are built the same
 * way.
 */
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Factory
{
    public sealed class GraphicEditorViewFactoryCommissioning : IGraphicEditorViewFactory<IHmiPageView, ILiveGadgetView>
    {
        /// <summary>
        /// Created once per factory, so all views from this instance share the same commissioning
        /// context object.
        /// </summary>
        private readonly HmiCommissioningContext m_HmiCommissioningContext;

        public GraphicEditorViewFactoryCommissioning(IEditorDeployContext deployContext)
        {
            m_HmiCommissioningContext = new HmiCommissioningContext(deployContext);
        }

        /// <summary>
        /// Maps the gadget definition's type id to a live view by exact, case-sensitive string
        /// match. Setters, indicators and the slider are given the commissioning context; static
        /// gadgets and link buttons are not.
        /// </summary>
        public ILiveGadgetView CreateGadgetView(GadgetBase gadget, IHmiPageView parent)
        {
            try
            {
                // An unknown type id such as "chart" falls to the default case. An exception
                // thrown while reading the definition or constructing a view is caught below. Both
                // yield a GadgetErrorView instead of failing the whole page.
                switch (gadget.GadgetDefinition.TypeId)
                {
                    // Setters
                    case "textSetter": return new LiveTextSetterGadgetView(gadget, parent, m_HmiCommissioningContext);
                    case "analogsetter": return new LiveAnalogSetterGadgetView(gadget, parent, m_HmiCommissioningContext);
                    case "digitalsetter": return new LiveDigitalSetterGadgetView(gadget, parent, m_HmiCommissioningContext);
                    case "digitalsetterbuttons": return new LiveDigitalSetterButtonsGadgetView(gadget, parent, m_HmiCommissioningContext);
                    case "digitalsettercombobox": return new LiveDigitalSetterComboGadgetView(gadget, parent, m_HmiCommissioningContext);

                    // Special Gadgets
                    case "gadgetTemplate": return new LiveTemplateGadgetView(gadget, parent, this);
                    // Popup views, like the template view above, take this factory so the gadgets
                    // they contain get the same commissioning context.
                    case "popup": return new LivePopupGadgetView(gadget, parent, this);
                    case "button": return new LiveLinkGadgetView(gadget, parent);

                    // Indicators
                    case "progressBar": return new LiveProgressBarGadgetView(gadget, parent, m_HmiCommissioningContext);
                    case "valueindicator": return new LiveValueIndicatorGadgetView(gadget, parent, m_HmiCommissioningContext);
                    case "digitalindicator": return new LiveDigitalIndicatorGadgetView(gadget, parent, m_HmiCommissioningContext);

                    // Static Gadgets
                    case "text": return new LiveTextGadgetView(gadget, parent);
                    case "image": return new LiveImageGadgetView(gadget, parent);
                    case "rectangle": return new LiveRectangleGadgetView(gadget, parent);

                    // Sliders
                    case "slider": return new LiveSliderGadgetView(gadget, parent, m_HmiCommissioningContext);
                    default: return new GadgetErrorView(gadget);
                }
            }
            catch (System.Exception)
            {
                // In case of issues we display an error "place-holder" gadget.
                return new GadgetErrorView(gadget);
            }
        }

        /// <summary>
        /// Only GraphicEditorPage instances can be shown live; any other GraphicEditorPageBase
        /// subtype raises ArgumentException naming its actual type.
        /// </summary>
        public IHmiPageView CreatePageView(GraphicEditorPageBase page)
        {
            var graphicWorkspace = page as GraphicEditorPage;

            if (graphicWorkspace != null)
            {
                return new HmiInteractivePageView(graphicWorkspace, m_HmiCommissioningContext, this);
            }

            throw new System.ArgumentException("Unsupported page type: " + page.GetType().FullName, nameof(page));
        }
    }
}
