/*
 * Defines one context-menu entry that runs the legacy HMI template import command, placed under
 * the item-specific section of the context menu.
 */
using System.Linq;

using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Views.SolutionExplorer
{
    public static class HmiProjectViewContextMenu
    {
        /// <summary>
        /// The predicate makes this entry visible when any item in the current context is of type
        /// hmi_project.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_ContextImportLegacyHmiTemplate = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.CM_Specific, "ImportLegacyHmiTemplate"),
            null,
            SolutionItemCommandsHmiText.ImportLegacyHmiTemplate, GT._("Import Legacy HMI Template"),
            PredicateSources.Contexts.Any(IsItem.OfType("hmi_project"))
            );
    }
}
