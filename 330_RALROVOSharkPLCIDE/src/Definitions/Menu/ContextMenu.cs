/*
 * Declares the history-related right-click menu entries. Each attributed field ties a menu path
 * under the specific context section to a command, a translated label and a predicate over the
 * current selection contexts. The public predicate and path classes make those conditions and one
 * path available to other code.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    internal static class ContextMenu
    {
        /// <summary>
        /// The path segment stays an untranslated literal, while the visible label goes through _()
        /// for translation.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_AddHistoryMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Add history"), HistoryCommands.AddHistory, _("Add New History"), HistoryMenuPredicates.AnyHistory);

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_RemoveDuplicateMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Remove duplicates from other logs"), HistoryCommands.RemoveDuplicates, _("Remove duplicates from other logs"), HistoryMenuPredicates.AnyHistoryLog);

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_DownloadHistoryMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Download history"), HistoryCommands.DownloadHistory, _("Download history"), HistoryMenuPredicates.AnyHistoryLog);

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_ImportVariablesMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Import Variables"), HistoryCommands.ImportVariables, _("Import Variables"), HistoryMenuPredicates.AnyHistoryLog);

        /// <summary>
        /// This overload also takes two empty strings. Unlike the chart entry, the predicate joins
        /// the variable-model check with &amp;, so the item also needs some entry of AllContexts to
        /// equal GuiModes.NormalMode.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_AddToHistoryMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Add to History"), (object)null, HistoryCommands.AddToHistory, _("Add to History"), "", "", HistoryMenuPredicates.AnyVariableModel & MenuPredicateExtensions.Any(PredicateSources.AllContexts, x => x.Equals(GuiModes.NormalMode)));

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_AddToChartMenuItem2 = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "Add to Chart"), (object)null, ChartToolCommands.AddToChart, _("Add to Chart"), "", "", HistoryMenuPredicates.AnyVariableModel);

        /// <summary>
        /// Defines no new command; it reuses the existing open-editor path and passes AnyHistoryLog
        /// as its show condition.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_OpenEditorMenuItem = MenuPart.ModifyShow(SolutionMenuPaths.CM_OpenEditor, HistoryMenuPredicates.AnyHistoryLog);
    }

    public static class HistoryMenuPaths
    {
        /// <summary>
        /// Builds the same path as the "Add to History" context item, so other code can point at
        /// that entry without repeating the literal.
        /// </summary>
        public static readonly MenuPath AddToHistory = MenuPath.Create(BaseMenuPaths.CM_Specific, "Add to History");
    }

    public static class HistoryMenuPredicates
    {
        /// <summary>
        /// Matches on the item type string "history", which is distinct from the "historylog" check
        /// used by most entries above.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyHistory = MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.OfType("history"));
        public static readonly MenuEnumerablePredicate AnyHistoryLog = MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.OfType("historylog"));
        public static readonly MenuEnumerablePredicate AnyVariableModel = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<VariableModel>.All);
    }
}
