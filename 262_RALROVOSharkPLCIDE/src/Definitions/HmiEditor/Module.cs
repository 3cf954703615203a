/*
 * Wires the HMI text editor into the IDE. It exports a light and a dark theme, and Initialize
 * registers views, an editor lookup and the text-specific template handlers. Two exported solution
 * validator tasks run legacy LCD menu import and the text HMI link update.
 */
using Document = RALROVO.ApplicationModel.Infrastructure.Document;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;




namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class Module : IModule
    {

        /// <summary>
        /// Exported themes load their XAML from paths relative to the application, keyed by the
        /// names "Light" and "Dark".
        /// </summary>
        [Export]
        Theme lightTheme = new Theme(new System.Uri("Resources/LocalTemplates/Themes/Light.xaml", System.UriKind.Relative), "Light");

        [Export]
        Theme darkTheme = new Theme(new System.Uri("Resources/LocalTemplates/Themes/Dark.xaml", System.UriKind.Relative), "Dark");

        /// <summary>
        /// Populates the serializer's abstract object table first, then registers views and the
        /// lookup, and finally hooks the text handlers into the shared HmiTemplateManager.
        /// </summary>
        public void Initialize()
        {          

            //Registration for serialization
            RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            // add view for standard default view hmi text template
            ViewsManager.RegisterView<Document.Item, HmiTemplateItemView>("default", "hmi_text_template");

            // add editor view for HMI Text Template editor
            ViewsManager.RegisterView<HmiTextTemplate, HmiTemplateEditorView>("editor", null, true);
            // Gadget definitions get a view under the "HMIGADGETEXPLORER" key rather than
            // "default" or "editor".
            ViewsManager.RegisterView<HmiTextGadgetBaseDefinition, HmiTextGadgetView>("HMIGADGETEXPLORER");


            // hmi_text_template editor needs a lookup even if she doesnt need factories
            GlobalContext.LookupManager.RegisterLookupGenerator<HmiTemplateEditorView, CompositeLookup>(
                editor => new CompositeLookup());

            // Each handler below is keyed by a runtime type, so the manager dispatches text
            // templates, menu entries and template gadgets to their text-specific processors.
            HmiTemplateManager.Current.AddTraverser(typeof(HmiTextTemplate), HmiTemplateProcessorsText.TextTemplateTraverser);
            HmiTemplateManager.Current.AddTraverser(typeof(HmiTextMenuEntry), HmiTemplateProcessorsText.TextMenuEntryTraverser);
            HmiTemplateManager.Current.AddSerializer(typeof(HmiTextTemplate), HmiTemplateProcessorsText.TextTemplateSerializer);
            HmiTemplateManager.Current.AddUpdater(typeof(HmiTemplateGadget), HmiTemplateProcessorsText.UpdateTemplateGadget);
            HmiTemplateManager.Current.AddExtractor(typeof(HmiTemplateGadget), HmiTemplateProcessorsText.TemplateGadgetToTemplate);
            // The deserializer processor is keyed on the root menu entry type, not the template
            // type used for serialization above.
            HmiTemplateManager.Current.AddDeserializerProcessor(typeof(HmiTextRootMenuEntry), HmiTemplateProcessorsText.RestoreTextTempalteFromSerializer);

            // The default view for display-type parameters (the new-template dialog asks for it).
            ViewsManager.RegisterView<HmiTextDisplayTypeParameters, HmiTextDisplayTypeParametersView>("default");
        }

        #region FIX OLD LEGACY LCD MENU IN SOLUTIONS WITH TEXT TEMPLATES
        /// <summary>
        /// Runs as a solution validator under the id "LegacyLcdMenuAutoImport".
        /// </summary>
        [SolutionValidatorExport(id: "LegacyLcdMenuAutoImport")]
        public static SolutionValidatorTask LegacyLcdMenuAutoImportTask = LegacyLcdMenuAutoImport.Create();

        /// <summary>
        /// Registered with the id "TextHmiLinkUpdateFix". Unlike the task above, this field is
        /// typed as TextHmiLinkUpdateFix rather than SolutionValidatorTask.
        /// </summary>
        [SolutionValidatorExport(id: "TextHmiLinkUpdateFix")]
        public static TextHmiLinkUpdateFix HmiLinkUpdateTask = TextHmiLinkUpdateFix.Create();
        #endregion
    }
}
