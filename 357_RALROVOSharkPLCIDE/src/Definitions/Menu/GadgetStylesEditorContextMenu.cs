/*
 * Adds the "Add Gadget Style" context-menu entry for the gadget styles editor and its preview
 * view. It also changes the solution's existing Open Editor entry for the preview view. The menu
 * path lives in a public class so other code can refer to it, and both menu parts are read through
 * their Menu attributes.
 */
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure; 
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    #region Menu paths

    public static class GadgetStylesEditorMenuPaths
    {
        /// <summary>
        /// The path is created from a single segment with no base path, unlike the context-menu
        /// items elsewhere that sit under BaseMenuPaths.
        /// </summary>
        public static readonly MenuPath RM_AddHmiGraphicGadgetStyle = MenuPath.Create("10 AddHmiGraphicGadgetStyle");
    }

    #endregion

    internal static class GadgetStylesEditorContextMenu
    {
        /// <summary>
        /// The two Any predicates are joined with |, tying this item to both the editor view and
        /// the preview view.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_AddHmiGraphicGadgetStyleMenuItem = MenuPart.Define(GadgetStylesEditorMenuPaths.RM_AddHmiGraphicGadgetStyle, GadgetStylesEditorCommands.AddHmiGraphicGadgetStyle,
        "Add Gadget Style".LC(),
        MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<GadgetStylesEditorView>.All) |
        MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<GadgetStylePreviewView>.All));

        /// <summary>
        /// ModifyHide works on SolutionMenuPaths.CM_OpenEditor, an entry defined elsewhere, and
        /// does not add a new item.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        private static readonly MenuPartDefinition m_Context_OpenEditorMenuItem = MenuPart.ModifyHide(SolutionMenuPaths.CM_OpenEditor,
        MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<GadgetStylePreviewView>.All));
    }
}
