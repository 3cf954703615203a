/*
 * Adds an Add to Watch entry to the context menu under the specific-items path. The entry is bound
 * to WatchCommands.AddToWatch, has a translated label and is filtered by the AnyVariableModel
 * predicate.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Menu;

namespace RALROVO.SharkPLC.IDE.Views
{
    public static class WatchContextMenu
    {
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_AddToWatch = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.CM_Specific, "AddToWatch"),
            WatchCommands.AddToWatch,
            GT._("Add to Watch"), MenuPredicates.AnyVariableModel);
    }
}
