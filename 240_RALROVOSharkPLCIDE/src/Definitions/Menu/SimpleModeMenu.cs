/*
 * Declares context-menu changes that hide entries while the GUI is in simple mode. Each field
 * pairs a set of menu paths with a predicate. Every field except the last combines
 * SimpleModePredicate with a check on the selected items, so full mode keeps these entries. The
 * fields are private and are not referenced anywhere in the class; the Menu attribute marks each
 * one as a context-menu part.
 */
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    
    /// <summary>
    /// Defines menu actions for menu predicates.
    /// </summary>
    internal static class SimpleModeMenu
    {
        /// <summary>
        /// For controllers, this hides cut/copy, rename and two PLC-operation entries, which are
        /// addressed by sub-paths such as "8 Deploy" / "DeployToPLCKeepValues".
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_SimpleModeController_HideMenuItem =
            MenuPart.ModifyHide(BaseMenuPaths.CM_CutCopy, BaseMenuPaths.CM_Specific_Rename, MenuPath.Create(BaseMenuPaths.CM_Specific_PlcOperation, new[] { "8 Deploy", "DeployToPLCKeepValues" }), MenuPath.Create(BaseMenuPaths.CM_Specific_PlcOperation, new[] { "3 HwTools", "06 SaveToFlash" }),
              SimpleModeMenuPredicates.SimpleModePredicate & PredicateSources.Contexts.Any(IsItem.Controller));

        /// <summary>
        /// For configurations, this hides cut/copy, rename, AddChildConfiguration and the whole
        /// selection group.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_SimpleModeConfiguration_HideMenuItem =
            MenuPart.ModifyHide(BaseMenuPaths.CM_CutCopy, BaseMenuPaths.CM_Specific_Rename, MenuPath.Create(BaseMenuPaths.CM_Specific, new[] { "AddChildConfiguration" }), BaseMenuPaths.CM_Selection,
                SimpleModeMenuPredicates.SimpleModePredicate & PredicateSources.Contexts.Any(IsItem.Configuration));

        /// <summary>
        /// SetActive is hidden only for the configuration that IsTopConfig matches, not for every
        /// configuration.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_SimpleModeConfigurationTop_HideMenuItem =
            MenuPart.ModifyHide(MenuPath.Create(BaseMenuPaths.CM_Specific, new[] { "SetActive" }),
                SimpleModeMenuPredicates.SimpleModePredicate & SimpleModeMenuPredicates.IsTopConfig);

        /// <summary>
        /// Projects lose only cut/copy and rename.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_SimpleModeProject_HideMenuItem =
            MenuPart.ModifyHide(BaseMenuPaths.CM_CutCopy, BaseMenuPaths.CM_Specific_Rename,
                SimpleModeMenuPredicates.SimpleModePredicate & PredicateSources.Contexts.Any(IsItem.Project));

        /// <summary>
        /// References list the individual paste, cut, replace and copy paths instead of the
        /// CM_CutCopy group. The hide applies to a references view or to any module reference.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_SimpleModeReferences_HideMenuItem =
            MenuPart.ModifyHide(BaseMenuPaths.CM_CutCopy_Paste, BaseMenuPaths.CM_CutCopy_Cut, BaseMenuPaths.CM_CutCopy_Replace, BaseMenuPaths.CM_CutCopy_Copy, BaseMenuPaths.CM_Specific_Rename,
                SimpleModeMenuPredicates.SimpleModePredicate & (MenuPredicates.AnyProjectReferencesView | MenuPredicates.AnyModuleReference));

        /// <summary>
        /// Deploy items also lose AddController.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_SimpleModeDeploy_HideMenuItem =
            MenuPart.ModifyHide(BaseMenuPaths.CM_CutCopy, BaseMenuPaths.CM_Specific_Rename, MenuPath.Create(BaseMenuPaths.CM_Specific, new[] { "AddController" }),
                SimpleModeMenuPredicates.SimpleModePredicate & PredicateSources.Contexts.Any(IsItem.Deploy));

        /// <summary>
        /// This field has no SimpleModePredicate, so the refactor menu is hidden in either mode for
        /// datapoints with variable generation enabled and for data point couples.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_SimpleModeGlobalVariables_HideMenuItem =
            MenuPart.ModifyHide(RefactorMenuPaths.CM_Refactor,
                SimpleModeMenuPredicates.PredicateDataPointWithAutogen | SimpleModeMenuPredicates.PredicateDataPointCouple);
    }
}
