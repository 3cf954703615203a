/*
 * Declares menu changes that apply only when the global search results view is the context. The
 * context menu and the main menu hide their editing, property, help, search, rename and selection
 * entries, and the context menu gains a Go to entry bound to the ShowGlobalSearchResult routed
 * command. Every definition shares one predicate. It joins, with &, a check that the context list
 * is not empty with an All check over the contexts built from Extends<GlobalSearchResultsView>.
 * The view adds itself to ContextsList in its constructor, which is how it shows up in that list.
 */
namespace RALROVO.SharkPLC.IDE.Views.GlobalSearch
{
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

    using RALROVO.Core.Gettext;

    using RALROVO.SharkPLC.IDE;
    using RALROVO.SharkPLC.IDE.Definitions.Menu;

    /// <summary>
    /// Holds menu parts only as static fields tagged with the Menu attribute, and has no methods.
    /// The MenuType on each attribute decides whether a part targets the context menu or the main
    /// menu.
    /// </summary>
    internal static class GlobalSearchResultsMenu
    {
        // Enumerables predicate.
        private static MenuEnumerablePredicate globalSearchPred = PredicateSources.Contexts.NotEmpty() & PredicateSources.Contexts.All(Extends<GlobalSearchResultsView>.All);

        // Context menu of GlobalSearchResultsView exported here ...
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_CutCopy_Properties_Help_GlobalSearch_Selection_HideMenuItem = MenuPart.ModifyHide(BaseMenuPaths.CM_CutCopy_Delete
                                                                                                                                , BaseMenuPaths.CM_CutCopy_Paste
                                                                                                                                , BaseMenuPaths.CM_CutCopy_Cut
                                                                                                                                , BaseMenuPaths.CM_CutCopy_Replace
                                                                                                                                , BaseMenuPaths.CM_Properties
                                                                                                                                , BaseMenuPaths.CM_Properties_Properties
                                                                                                                                , BaseMenuPaths.CM_Help
                                                                                                                                , BaseMenuPaths.CM_Help_Help
                                                                                                                                , BaseMenuPaths.CM_Search
                                                                                                                                , BaseMenuPaths.CM_Search_Find
                                                                                                                                , BaseMenuPaths.CM_Search_Search
                                                                                                                                , BaseMenuPaths.CM_Specific_Rename
                                                                                                                                , BaseMenuPaths.CM_Selection
                                                                                                                                , BaseMenuPaths.CM_Selection_SelectAll
                                                                                                                                , globalSearchPred);

        /// <summary>
        /// In the main menu, only the Edit cut/copy and Edit properties groups are hidden, under
        /// the same predicate. The rest of the Edit menu stays available while the results view is
        /// the context.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        static readonly MenuPartDefinition m_Main_CutCopy_Properties_HideMenuItem = MenuPart.ModifyHide(BaseMenuPaths.Edit_CutCopy, BaseMenuPaths.Edit_Properties, globalSearchPred);

        /// <summary>
        /// Adds a Go to item to the context menu's specific group under the key
        /// GlobalSearchResultsView_GoTo. The view registers a can-execute check for this routed
        /// command that requires exactly one selected result. The same translated text fills both
        /// text arguments, while null and an empty string fill the remaining slots as passed.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_GoToMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "GlobalSearchResultsView_GoTo"), null, GlobalSearchResultsViewCommands.ShowGlobalSearchResult, GT._("Go to .."), GT._("Go to .."), "", globalSearchPred);
    }
}
