using System;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Written from its callers: makes the editor view of a gadget, of the view type its gadget
    /// definition names (<see cref="HmiGraphicGadgetBaseDefinition.Type"/>), through that type's
    /// (gadget, parent) constructor. A gadget whose type no definition knows gets no view (null).
    /// </summary>
    public sealed class GadgetViewModelFactory : IHmiGadgetViewFactory<IGraphicGadgetView>
    {
        public static readonly GadgetViewModelFactory Instance = new GadgetViewModelFactory();

        private GadgetViewModelFactory()
        {
        }

        public IGraphicGadgetView CreateGadgetView(GadgetBase gadget, IHmiPageView parent) => GetView(gadget, parent);

        public static IGraphicGadgetView GetView(GadgetBase gadget, object parent)
        {
            var viewType = gadget?.GadgetDefinition?.Type;
            return viewType == null ? null : (IGraphicGadgetView)Activator.CreateInstance(viewType, gadget, parent);
        }
    }
}
