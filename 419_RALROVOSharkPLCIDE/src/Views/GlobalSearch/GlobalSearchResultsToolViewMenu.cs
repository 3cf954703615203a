/*
 * Adjusts the IDE menus while the search results tool view is the context. It hides the edit,
 * properties, help, search, rename and selection entries and adds a go-to item to the context
 * menu.
 */
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Menu;

namespace RALROVO.SharkPLC.IDE.Views.GlobalSearch;


static class GlobalSearchResultsToolViewMenu
{
    /// <summary>
    /// True only when there is at least one context and all contexts match
    /// GlobalSearchResultsToolView.
    /// </summary>
    private static MenuEnumerablePredicate globalSearchPred =
            PredicateSources.Contexts.NotEmpty() & PredicateSources.Contexts.All(Extends<GlobalSearchResultsToolView>.All);

    [MenuAttribute(MenuType = MenuType.Context)]
    private static readonly MenuPartDefinition m_Context_CutCopy_Properties_Help_GlobalSearch_Selection_HideMenuItem =
            MenuPart.ModifyHide(
            BaseMenuPaths.CM_CutCopy_Delete,
            BaseMenuPaths.CM_CutCopy_Paste,
            BaseMenuPaths.CM_CutCopy_Cut,
            BaseMenuPaths.CM_CutCopy_Replace,
            BaseMenuPaths.CM_Properties,
            BaseMenuPaths.CM_Properties_Properties,
            BaseMenuPaths.CM_Help,
            BaseMenuPaths.CM_Help_Help,
            BaseMenuPaths.CM_Search,
            BaseMenuPaths.CM_Search_Find,
            BaseMenuPaths.CM_Search_Search,
            BaseMenuPaths.CM_Specific_Rename,
            BaseMenuPaths.CM_Selection,
            BaseMenuPaths.CM_Selection_SelectAll,
            globalSearchPred);

    /// <summary>
    /// Main-menu counterpart that hides the Edit cut/copy and properties groups.
    /// </summary>
    [MenuAttribute(MenuType = MenuType.Main)]
    private static readonly MenuPartDefinition m_Main_CutCopy_Properties_HideMenuItem =
            MenuPart.ModifyHide(
            BaseMenuPaths.Edit_CutCopy,
            BaseMenuPaths.Edit_Properties,
            globalSearchPred);

    /// <summary>
    /// Bound to the exported command, so the item is enabled only when the tool view's command
    /// allows it, that is, with exactly one result selected.
    /// </summary>
    [MenuAttribute(MenuType = MenuType.Context)]
    private static readonly MenuPartDefinition m_Context_GoToMenuItem =
            MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "GlobalSearchResultsView_GoTo"),
            null, GlobalSearchResultsToolViewCommands.ShowGlobalSearchResultsToolView, GT._("Go to .."), GT._("Go to .."), "", globalSearchPred);
}
