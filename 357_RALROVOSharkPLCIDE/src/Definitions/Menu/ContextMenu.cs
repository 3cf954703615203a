/*
 * Declares the context-menu entries for the HMI graphic editor and ties each one to a view type,
 * so an entry is offered only when that kind of view is in the menu's context.
 * ContextMenuPredicates builds one reusable predicate per view type from the current contexts.
 * ContextMenu pairs those predicates with HmiGraphicEditorCommands through Menu-attributed static
 * fields. The field values are the only state, and ContextMenu reads ContextMenuPredicates when it
 * initialises.
 */
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// Each predicate is built once at type initialisation from PredicateSources.Contexts and an
    /// Extends&lt;T&gt;.All test, and is shared by every menu part that names it.
    /// </summary>
    internal static class ContextMenuPredicates
    {
        public static readonly MenuEnumerablePredicate HmiGraphicTemplateEditorViewPredicate = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<HmiGraphicTemplateEditorView>.All);

        /// <summary>
        /// The generic predicate tests the page interface, while the two below test concrete page
        /// view classes, so a menu part can target either kind of page or both.
        /// </summary>
        public static readonly MenuEnumerablePredicate GenericGraphicGadgetPagePredicate = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<IGraphicEditorGraphicPageView>.All);
        public static readonly MenuEnumerablePredicate PhysicalGraphicGadgetPagePredicate = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<GraphicEditorPageView>.All);
        public static readonly MenuEnumerablePredicate MirroredGraphicGadgetPagePredicate = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<MirroredGraphicEditorPageView>.All);

        public static readonly MenuEnumerablePredicate GraphicGadgetPredicate = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<IGraphicGadgetView>.All);
        public static readonly MenuEnumerablePredicate GadgetTemplateViewPredicate = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<GadgetTemplateView>.All);
        public static readonly MenuEnumerablePredicate GadgetGroupingViewPredicate = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<GadgetGroupingView>.All);
    }

    internal static class ContextMenu
    {
        /// <summary>
        /// This overload takes path, command, label, an extra string and a single predicate, with
        /// null in the second and fifth slots. The last four fields use the shorter overload that
        /// takes a predicate array instead.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_SendToBack = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "1SendToBack"), null, HmiGraphicEditorCommands.SendToBack, "Send To Back".LC(), null, "ZOrderToBackground", ContextMenuPredicates.GraphicGadgetPredicate);

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_BringToFront = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "2BringToFront"), null, HmiGraphicEditorCommands.BringToFront, "Bring To Front".LC(), null, "ZOrderToForeground", ContextMenuPredicates.GraphicGadgetPredicate);


        /// <summary>
        /// Grouping is offered for any graphic gadget view, but ungrouping below needs a
        /// GadgetGroupingView, so the ungroup entry only appears on an existing group.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_ContextMenu_GroupGadgets = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "3GroupGadgets"), null, HmiGraphicEditorCommands.GroupGadgets, "Group Gadgets".LC(), null, "groupGadgets", ContextMenuPredicates.GraphicGadgetPredicate);

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_ContextMenu_UngroupGadgets = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "4UngroupGadgets"), null, HmiGraphicEditorCommands.UngroupGadgets, "Ungroup Gadgets".LC(), null, "ungroupGadgets", ContextMenuPredicates.GadgetGroupingViewPredicate);


        /// <summary>
        /// The two predicates are joined with the | operator into one array element, so Unlock is
        /// tied to both template gadget views and mirrored editor pages. Unlock Recursively below
        /// uses the same combination.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_ContextMenu_Unlock = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "5Unlock"), HmiGraphicEditorCommands.UnlockTemplate, "Unlock".LC(), new[] { ContextMenuPredicates.GadgetTemplateViewPredicate|ContextMenuPredicates.MirroredGraphicGadgetPagePredicate });

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_ContextMenu_UnlockRecursively = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "6UnlockRecursively"), HmiGraphicEditorCommands.UnlockTemplateRecursively, "Unlock Recursively".LC(), new[] { ContextMenuPredicates.GadgetTemplateViewPredicate | ContextMenuPredicates.MirroredGraphicGadgetPagePredicate });

        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_ContextMenu_AddGadgetToStyles = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "7AddGadgetToStyles"), HmiGraphicEditorCommands.AddGadgetToStyles, "Add Gadget to Styles".LC(), new[] { ContextMenuPredicates.GraphicGadgetPredicate });

        /// <summary>
        /// Unlike Unlock, Open Editor is bound only to the template view predicate and not to
        /// mirrored pages.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_ContextMenu_JumpToEditor = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "8JumpToEditor"), HmiGraphicEditorCommands.JumpToEditor, "Open Editor".LC(), new[] { ContextMenuPredicates.GadgetTemplateViewPredicate });

        /// <summary>
        /// This item sits under CM_CutCopy rather than CM_Specific, and its segment "1
        /// CopyWithPosition" contains a space, unlike the numbered segments above.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_ContextMenu_CopyAsIs = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_CutCopy, "1 CopyWithPosition"), HmiGraphicEditorCommands.CopyWithPosition, "Copy with position".LC(), new[] { ContextMenuPredicates.GraphicGadgetPredicate });
    }
}
