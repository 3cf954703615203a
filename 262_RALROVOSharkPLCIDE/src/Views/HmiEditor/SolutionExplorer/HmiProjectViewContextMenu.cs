/*
 * Registers one context menu entry in the specific section. It runs the ImportLegacyHmiTemplate
 * command and shows only when a context object is an item of type hmi_project. Its label goes
 * through the gettext _ call so it can be translated.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using static RALROVO.Core.Gettext.GT;
using static RALROVO.SharkPLC.IDE.Definitions.Menu.BaseMenuPaths;
#pragma warning disable 1591

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor.SolutionExplorer
{
    public static class HmiProjectViewContextMenu
    {
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_ContextImportLegacyHmiTemplate =
            MenuPart.Define(MenuPath.Create(CM_Specific, "ImportLegacyHmiTemplate"),
                           null,
                           SolutionItemCommandsHmiText.ImportLegacyHmiTemplate,
                           _("Import Legacy HMI Template"),
                           MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.OfType("hmi_project")));
    }
}
