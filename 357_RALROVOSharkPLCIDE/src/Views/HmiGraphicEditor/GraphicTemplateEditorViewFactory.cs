/*
 * Builds editor views for graphic template pages and their gadgets by calling two delegates given
 * at construction. DefaultFactory looks up the page view by view name in the views manager and
 * gets gadget views from the gadget view model factory. The explicit interface member sends
 * callers of the generic form through the same gadget delegate.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
	public class GraphicTemplateEditorViewFactory : IGraphicEditorViewFactory<IGraphicEditorPageView, IGraphicGadgetView>
	{

		/// <summary>
		/// A gadget that is not a GadgetBase reaches the gadget view model factory as null because
		/// of the as cast.
		/// </summary>
		public static readonly GraphicTemplateEditorViewFactory DefaultFactory = new GraphicTemplateEditorViewFactory((GraphicEditorPageBase page) => RALROVO.ApplicationModel.View.ViewsManager.GetView<IGraphicEditorPageView>("HmiGraphicTemplateEditorView_Default", page), (gadget, page) => GadgetViewModelFactory.GetView(gadget as GadgetBase, page));

		private Func<GraphicEditorPageBase, IGraphicEditorPageView> m_CreatePageView;
		private Func<object, IGraphicEditorPageView, IGraphicGadgetView> m_CreateGadgetView;

		public GraphicTemplateEditorViewFactory(Func<GraphicEditorPageBase, IGraphicEditorPageView> pageViewFactory, Func<object, IGraphicEditorPageView, IGraphicGadgetView> gadgetViewFactory)
		{
			this.m_CreatePageView = pageViewFactory;
			this.m_CreateGadgetView = gadgetViewFactory;
		}

		public IGraphicEditorPageView CreatePageView(GraphicEditorPageBase page)
		{
			return this.m_CreatePageView(page);
		}
		public IGraphicGadgetView CreateGadgetView(object gadget, IGraphicEditorPageView page)
		{
			return this.m_CreateGadgetView(gadget, page);
		}

		// The editor view takes its factories in the interface's form (the export's editor, 156's SCADA export)
		IGraphicGadgetView IHmiGadgetViewFactory<IGraphicGadgetView>.CreateGadgetView(GadgetBase gadget, IHmiPageView parent)
		{
			// A parent that is not an IGraphicEditorPageView is passed on as null.
			return CreateGadgetView(gadget, parent as IGraphicEditorPageView);
		}

	}
}
