/*
 * Declares the HMI editor's context-menu entries as static menu part definitions. Each one carries
 * the Menu attribute with MenuType.ContextMenu. Each binds a menu path, a command, a translated
 * label and a predicate that decides where the entry appears.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;



namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public static class ContextMenu
    {

        /// <summary>
        /// Appears in either a text-menu-entry view or a template-editor view, with no mode
        /// condition, unlike the template entry below.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_AddVariable =
        MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, @"0AddVariable"), HmiEditorCommands.AddVariableEntry, GT._("Add Variable"),
            HmiContextMenuPredicates.AnyHmiTextMenuEntryView | HmiContextMenuPredicates.AnyHmiTemplateEditorView);
        /// <summary>
        /// Because &amp; binds tighter than | in C#, this reads as (TextMenuEntry &amp; SimpleMode)
        /// | (TemplateEditor &amp; SimpleMode). The entry therefore needs simple mode in both kinds
        /// of view.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_AddHmiTemplate =
        MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, @"1AddTemplate"), HmiEditorCommands.AddHmiTemplateEntry, GT._("Add HMI Template"),
            HmiContextMenuPredicates.AnyHmiTextMenuEntryView & HmiContextMenuPredicates.AddTemplateSimpleModePredicate |
            HmiContextMenuPredicates.AnyHmiTemplateEditorView & HmiContextMenuPredicates.AddTemplateSimpleModePredicate);


        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_UnlockEntryForEditing =
        MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, @"3UnlockEntryForEditing"), HmiEditorCommands.UnlockEntryForEditing, GT._("Unlock"),
            HmiContextMenuPredicates.AnyHmiTextMenuEntryView);

        /// <summary>
        /// Uses the same predicate as plain Unlock, so both entries always appear together and
        /// differ only in the command they run.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_UnlockEntryRecursivelyForEditing =
        MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, @"4UnlockEntryRecursivelyForEditing"), HmiEditorCommands.UnlockEntryRecursivelyForEditing, GT._("Unlock Recursively"),
            HmiContextMenuPredicates.AnyHmiTextMenuEntryView);

        
        /// <summary>
        /// Sits under the terminal-operation path rather than the specific one. Its predicate
        /// applies Contexts.All over IsItem.Terminal instead of a view check.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_DeleteTextTemplate =
        MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific_TermnalOperation, @"10 DeleteTextTemplate"), SolutionItemCommandsHmiText.DeleteTextTemplate, GT._("Delete Text Template"),
            RALROVO.ApplicationModel.Infrastructure.PredicateSources.Contexts.All(RALROVO.ApplicationModel.Infrastructure.IsItem.Terminal));

    }

}
