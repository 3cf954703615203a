/*
 * Connects the graphic HMI editor to the application when the module is initialized. It fills the
 * XML serializer's type identification table, including types from a separately loaded HMI data
 * assembly, and maps documents and solution-tree item kinds to their views. It also registers
 * lookup generators for the editor views and adds graphic templates and pages to the template
 * manager's extract, traverse, serialize, update and restore steps. Separately, fields export two
 * themes and four solution validator tasks for composition to collect.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.SolutionExplorer;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class Module : IModule
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            // This call fills the table from its default sources, and the overload below adds the
            // HMI data assembly's types to the same table.
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
            // The assembly is loaded by name. Assembly.Load reports a missing assembly by
            // throwing, so a failure here stops Initialize before any view or processor is
            // registered.
            var hmiDataAssembly = Assembly.Load("RALROVO.NetCore.SharkPLC.IDE.HmiData");
            if (hmiDataAssembly != null)
            {
                RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable(new Assembly[] { hmiDataAssembly });
            }

            // Editor views are keyed by document type with no item kind. Solution-tree views are
            // keyed by Item plus a kind string, so each new tree item kind needs its own "default"
            // registration.
            ViewsManager.RegisterView<HmiGraphicTemplate, HmiGraphicTemplateEditorView>("editor", null, false);
            ViewsManager.RegisterView<Item, HmiGraphicTemplateItemView>("default", "hmi_graphic_template", false);
            ViewsManager.RegisterView<Item, DefaultGadgetStylesItemView>("default", "hmi_default_graphic_gadget_styles", false);
            ViewsManager.RegisterView<Item, GadgetStylesItemView>("default", "hmi_graphic_gadget_styles", false);
            ViewsManager.RegisterView<GadgetStyles, GadgetStylesEditorView>("editor", null, false);

            // The three directory kinds share one view and the two image kinds share another, so
            // root, default and ordinary folders display the same way.
            ViewsManager.RegisterView<Item, HmiResourcesDirectoryItemView>("default", "hmi_resources_root_directory", false);
            ViewsManager.RegisterView<Item, HmiResourcesDirectoryItemView>("default", "hmi_resources_default_directory", false);
            ViewsManager.RegisterView<Item, HmiResourcesDirectoryItemView>("default", "hmi_resources_directory", false);
            ViewsManager.RegisterView<Item, HmiResourcesImageItemView>("default", "hmi_resources_image", false);
            ViewsManager.RegisterView<Item, HmiResourcesImageItemView>("default", "hmi_resources_default_image", false);

            // Gadget definitions are registered under the HMIGADGETEXPLORER key instead of
            // "default" or "editor".
            ViewsManager.RegisterView<HmiGraphicGadgetDefinition, HmiGraphicGadgetView>("HMIGADGETEXPLORER", null, false);

            // Each of the four generators ignores its view argument and returns a new
            // CompositeLookup with nothing added to it.
            GlobalContext.LookupManager.RegisterLookupGenerator((GadgetStylesEditorView editor) =>
            {
                var lookup = new CompositeLookup();
                return lookup;
            });

            GlobalContext.LookupManager.RegisterLookupGenerator((HmiGraphicTemplateEditorView editor) =>
            {
                var lookup = new CompositeLookup();
                return lookup;
            });

            GlobalContext.LookupManager.RegisterLookupGenerator((GraphicEditorPageView page) =>
            {
                var lookup = new CompositeLookup();
                return lookup;
            });

            GlobalContext.LookupManager.RegisterLookupGenerator((MirroredGraphicEditorPageView page) =>
            {
                var lookup = new CompositeLookup();
                return lookup;
            });

            // Template gadgets are handled under the "gadgetTemplate" key for both extraction and
            // updating. Traversers and serializers are keyed by type: HmiGraphicTemplate gets
            // both, while GraphicEditorPage gets only a traverser.
            HmiTemplateManager.Current.AddExtractor("gadgetTemplate",
                HmiTemplateProcessors.TemplateGadgetToTemplateExtractor);

            HmiTemplateManager.Current.AddTraverser(typeof(HmiGraphicTemplate), HmiTemplateProcessors.GraphicTemplateTraverser);

            HmiTemplateManager.Current.AddTraverser(typeof(GraphicEditorPage), HmiTemplateProcessors.GraphicEditorPageTraverser);

            HmiTemplateManager.Current.AddSerializer(typeof(HmiGraphicTemplate), HmiTemplateProcessors.GraphicTemplateSerializer);

            HmiTemplateManager.Current.AddUpdater("gadgetTemplate", HmiTemplateProcessors.UpdateTemplateGadget);

            // This processor is keyed by the serializer type, so restoring applies to data
            // deserialized as HmiGraphicTemplateSerializer.
            HmiTemplateManager.Current.AddDeserializerProcessor(typeof(HmiGraphicTemplateSerializer), HmiTemplateProcessors.RestoreGraphicalTemplateFromSerializer);
        }

        /// <summary>
        /// Both themes are exported with the contract type Theme, so composition picks up each one.
        /// Their URIs are relative resource paths, and name is the label that identifies each
        /// theme.
        /// </summary>
        [Export]
        private Theme lightTheme = new Theme(
            new System.Uri(@"Resources/LocalTemplates/Themes/Light.xaml", System.UriKind.Relative),
            name: "Light");

        [Export]
        private Theme darkTheme = new Theme(
            new System.Uri(@"Resources/LocalTemplates/Themes/Dark.xaml", System.UriKind.Relative),
            name: "Dark");

        /// <summary>
        /// Each validator is created once when the type initializes and is exported under its
        /// string key. The fourth field is typed as the SolutionValidatorTask base, while the other
        /// three use their concrete types.
        /// </summary>
        [SolutionValidatorExport("SourceToRelativeSourceFix")]
        public static SourceToRelativeSourceFix SourceToRelativeSourceValidator = SourceToRelativeSourceFix.Create();

        [SolutionValidatorExport("GraphicHmiLinkUpdateFix")]
        public static GraphicHmiLinkUpdateFix HmiLinkUpdateTask = GraphicHmiLinkUpdateFix.Create();

        [SolutionValidatorExport("BoolStretchToGadgetStretchFix")]
        public static BoolStretchToGadgetStretchFix BoolStretchFixTask = BoolStretchToGadgetStretchFix.Create();

        [SolutionValidatorExport("HmiGraphicAlarmStateMappingsDefinitionFix")]
        public static SolutionValidatorTask hmiGraphicAlarmStateMappingsDefinitionFix =
            HmiGraphicAlarmStateMappingsDefinitionFix.Create();
    }
}
