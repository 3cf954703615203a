/*
 * Hooks the HMI graphic editor into the application. Its two themes and five solution-validator
 * fixes are exposed as exports, and Initialize registers everything else. Initialize first fills
 * the XML serializer's abstract-object table. It then binds editor, page, solution-tree and
 * gadget-explorer views to their model types and keys. It gives each editor and page view type a
 * lookup generator. Last, it plugs graphic-template extract, traverse, serialize, update and
 * restore handlers into the shared template manager.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Reflection;
	using System.Runtime.CompilerServices;

	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.View;
	using RALROVO.Core.Persistence.Xml;
	using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Infrastructure.SolutionValidator;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.SolutionExplorer;
	using RALROVO.SharkPLC.IDE.Infrastructure;
	using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
	using RALROVO.SharkPLC.IDE.Views.SolutionTree;

	public class Module : IModule
	{
		#region Fields

		/// <summary>
		/// Each theme pairs a relative XAML resource URI with its display name. [Export] makes even
		/// these private instances available to composition.
		/// </summary>
		[Export]
		private Theme lightTheme = new Theme(new Uri("Resources/LocalTemplates/Themes/Light.xaml", UriKind.Relative), "Light");

		[Export]
		private Theme darkTheme = new Theme(new Uri("Resources/LocalTemplates/Themes/Dark.xaml", UriKind.Relative), "Dark");

		// ReSharper disable once InconsistentNaming
        [SolutionValidatorExport("SourceToRelativeSourceFix")]
        public static SourceToRelativeSourceFix SourceToRelativeSourceFix = SourceToRelativeSourceFix.Create();

        /// <summary>
        /// Each fix is built once by its static initializer through Create and exported under the
        /// string key given to SolutionValidatorExport. Every key here equals its field name.
        /// </summary>
        [SolutionValidatorExport("GraphicHmiLinkUpdateFix")]
        public static GraphicHmiLinkUpdateFix GraphicHmiLinkUpdateFix = GraphicHmiLinkUpdateFix.Create();

		[SolutionValidatorExport("GridSizeDefaultValueFix")]
		public static RALROVO.SharkPLC.IDE.HmiGraphicEditor.Infrastructure.SolutionValidator.GridSizeDefaultValueFix GridSizeDefaultValueFix = RALROVO.SharkPLC.IDE.HmiGraphicEditor.Infrastructure.SolutionValidator.GridSizeDefaultValueFix.Create();

		[SolutionValidatorExport("BoolStretchToGadgetStretchFix")]
		public static BoolStretchToGadgetStretchFix BoolStretchToGadgetStretchFix = BoolStretchToGadgetStretchFix.Create();

		[SolutionValidatorExport("HmiGraphicAlarmStateMappingsDefinitionFix")]
		public static HmiGraphicAlarmStateMappingsDefinitionFix HmiGraphicAlarmStateMappingsDefinitionFix = HmiGraphicAlarmStateMappingsDefinitionFix.Create();

		#endregion

		#region Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize()
		{
			// The table is filled twice: first by the overload with no argument, then with the HMI
			// data assembly passed in explicitly.
			RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

			var assembly = Assembly.Load("RALROVO.NetCore.SharkPLC.IDE.HmiData");

			if (assembly != null)
			{
				RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable(assembly);
			}

			// Template editor pages are registered on the next line under the editor's
			// DefaultViewKey, so the editor and its page factory must use that same key.
			ViewsManager.RegisterView<HmiGraphicTemplate, HmiGraphicTemplateEditorView>("editor");
			// The editor's page views, made with the gadget-view factory the default editor factory passes.
			new ViewFactoryKey<IGraphicEditorPageView, IGraphicEditorViewFactory<IGraphicEditorPageView, IGraphicGadgetView>>(HmiGraphicTemplateEditorView.DefaultViewKey)
				.RegisterView<GraphicEditorPage, GraphicEditorPageView>();
			// Every solution-tree item view registers Item under "default", and the second string
			// picks which view an item gets.
			ViewsManager.RegisterView<Item, HmiGraphicTemplateItemView>("default", "hmi_graphic_template");
			ViewsManager.RegisterView<Item, DefaultGadgetStylesItemView>("default", "hmi_default_graphic_gadget_styles");
			ViewsManager.RegisterView<Item, GadgetStylesItemView>("default", "hmi_graphic_gadget_styles");
			ViewsManager.RegisterView<GadgetStyles, GadgetStylesEditorView>("editor");

			// The root, default and plain resource directories all share one view, and the two
			// image kinds below likewise share one.
			ViewsManager.RegisterView<Item, HmiResourcesDirectoryItemView>("default", "hmi_resources_root_directory");
			ViewsManager.RegisterView<Item, HmiResourcesDirectoryItemView>("default", "hmi_resources_default_directory");
			ViewsManager.RegisterView<Item, HmiResourcesDirectoryItemView>("default", "hmi_resources_directory");

			ViewsManager.RegisterView<Item, HmiResourcesImageItemView>("default", "hmi_resources_image");
			ViewsManager.RegisterView<Item, HmiResourcesImageItemView>("default", "hmi_resources_default_image");

			// Gadget definitions are shown in the gadget explorer under the "HMIGADGETEXPLORER"
			// key.
			ViewsManager.RegisterView<HmiGraphicGadgetBaseDefinition, HmiGraphicGadgetView>("HMIGADGETEXPLORER");

			// Lookups
			GlobalContext.LookupManager.RegisterLookupGenerator<GadgetStylesEditorView, RALROVO.ApplicationModel.Lookup.CompositeLookup>(editor => new RALROVO.ApplicationModel.Lookup.CompositeLookup());
			// Each generator ignores its view argument and returns a new, empty CompositeLookup,
			// so no two views share a lookup object.
			GlobalContext.LookupManager.RegisterLookupGenerator<HmiGraphicTemplateEditorView, RALROVO.ApplicationModel.Lookup.CompositeLookup>(editor => new RALROVO.ApplicationModel.Lookup.CompositeLookup());
			GlobalContext.LookupManager.RegisterLookupGenerator<GraphicEditorPageView, RALROVO.ApplicationModel.Lookup.CompositeLookup>(page => new RALROVO.ApplicationModel.Lookup.CompositeLookup());
			GlobalContext.LookupManager.RegisterLookupGenerator<MirroredGraphicEditorPageView, RALROVO.ApplicationModel.Lookup.CompositeLookup>(page => new RALROVO.ApplicationModel.Lookup.CompositeLookup());

			// The cast selects the Func<object, IEnumerable<IHmiTemplate>> delegate type for the
			// method group. The updater below is registered under the same "gadgetTemplate" key.
			HmiTemplateManager.Current.AddExtractor("gadgetTemplate", (Func<object, IEnumerable<IHmiTemplate>>) HmiTemplateProcessors.TemplateGadgetToTemplateExtractor);
			HmiTemplateManager.Current.AddTraverser(typeof(HmiGraphicTemplate), HmiTemplateProcessors.GraphicTemplateTraverser);
			// Editor pages get their own traverser, separate from the one for the template that
			// holds them.
			HmiTemplateManager.Current.AddTraverser(typeof(GraphicEditorPage), HmiTemplateProcessors.GraphicEditorPageTraverser);
			HmiTemplateManager.Current.AddSerializer(typeof(HmiGraphicTemplate), HmiTemplateProcessors.GraphicTemplateSerializer);
            HmiTemplateManager.Current.AddUpdater("gadgetTemplate", HmiTemplateProcessors.UpdateTemplateGadget);
			// This restore handler is keyed by the serializer type, not by HmiGraphicTemplate as
			// the serializer above is.
			HmiTemplateManager.Current.AddDeserializerProcessor(typeof(HmiGraphicTemplateSerializer), HmiTemplateProcessors.RestoreGraphicalTemplateFromSerializer);
		}

		#endregion
	}
}
