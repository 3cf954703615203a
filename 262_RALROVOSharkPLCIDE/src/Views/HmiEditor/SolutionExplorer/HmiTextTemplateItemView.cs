/*
 * Sets up the context menu for HMI text template items in the solution explorer. The existing
 * open-editor entry is changed so that it shows for these items. Three entries are added to the
 * specific section: re-importing HMI variables, re-assigning the HMI template and exporting a
 * template preview. Each entry uses the same predicate, a context object whose item type is
 * hmi_text_template, and each label passes through the gettext _ call.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using static RALROVO.Core.Gettext.GT;
using static RALROVO.SharkPLC.IDE.Definitions.Menu.BaseMenuPaths;
using static RALROVO.SharkPLC.IDE.Definitions.Menu.SolutionMenuPaths;

#pragma warning disable 1591

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor.SolutionExplorer
{
    public static class HmiTextTemplateItemView
    {
        /// <summary>
        /// ModifyShow changes the visibility of the existing CM_OpenEditor path instead of defining
        /// a new entry.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_OpenEditorMenuItem =
            MenuPart.ModifyShow(CM_OpenEditor,MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.OfType("hmi_text_template")));

        /// <summary>
        /// This entry takes its command from HmiEditorCommands, while the other added entries use
        /// SolutionItemCommandsHmiText.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ReImportHmiVariablesMenuItem =
            MenuPart.Define(MenuPath.Create(CM_Specific, "ReImportHmiVariables"), HmiEditorCommands.ReImportHmiVariables, _("Re-Import HMI variables"),
                            MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.OfType("hmi_text_template")));

        /// <summary>
        /// The path name ReAssignHmiTemplate_Text is the key this entry is registered under within
        /// CM_Specific.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ReAssignHmiTempalteMenuItem =
            MenuPart.Define(MenuPath.Create(CM_Specific, "ReAssignHmiTemplate_Text"), SolutionItemCommandsHmiText.ReAssignHmiTemplate, _("Re-Assign HMI template"),
                            MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.OfType("hmi_text_template")));        
        
        /// <summary>
        /// Exports a preview of the selected template through
        /// SolutionItemCommandsHmiText.ExportTemplatePreview.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ExportTemplatePreview =
            MenuPart.Define(MenuPath.Create(CM_Specific, "ExportTemplatePreview"), SolutionItemCommandsHmiText.ExportTemplatePreview, _("Export template preview"),
                            MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.OfType("hmi_text_template")));
    }
}
