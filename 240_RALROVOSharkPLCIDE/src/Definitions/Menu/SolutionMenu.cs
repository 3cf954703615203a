/*
 * Adjusts the solution context menu and main menu for simple mode. The standard add-program,
 * add-function-block and add-existing entries are hidden, and simple-mode replacements are defined
 * under the Add path. The file also defines Set Autogen, Add Couple and Switch to Full Mode
 * entries bound to SolutionItemCommandsSimpleMode commands. While simple mode is active, it hides
 * the File > Add entries for a controller and for existing projects.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    using System;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

    /// <summary>
    /// Defines menu actions for menu predicates.
    /// </summary>
    internal static class SolutionMenu
    {

        /// <summary>
        /// Hides the standard Add entries so that the simple-mode variants defined below are the
        /// ones that remain.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_SimpleMode_HideMenuItem =
            MenuPart.ModifyHide(SolutionMenuPaths.CM_AddFunction, SolutionMenuPaths.CM_AddFunctionBlock, SolutionMenuPaths.CM_AddProgram, SolutionMenuPaths.CM_AddExisting,
                SimpleModeMenuPredicates.SimpleModePredicate);

        /// <summary>
        /// Passes a (label, CodeUnitKind) tuple as the parameter to the shared AddCodeUnit command.
        /// The function-block entry below differs only in this tuple, its path and its caption.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddProgramMenuItem =
            MenuPart.Define(MenuPath.Create(SolutionMenuPaths.CM_Add, new[] { "AddProgramSimpleMode" }), Tuple.Create(GT._("Add Program"), CodeUnitKind.Program),
                SolutionItemCommandsSimpleMode.AddCodeUnit, GT._("Add Program"), SimpleModeMenuPredicates.SimpleModePredicate & MenuPredicates.AnyProjectOrDirectory);

        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddFunctionBlockMenuItem =
            MenuPart.Define(MenuPath.Create(SolutionMenuPaths.CM_Add, new[] { "AddFunctionBlockSimpleMode" }), Tuple.Create(GT._("Add Function Block"), CodeUnitKind.FunctionBlock),
                SolutionItemCommandsSimpleMode.AddCodeUnit, GT._("Add Function Block"), SimpleModeMenuPredicates.SimpleModePredicate & MenuPredicates.AnyProjectOrDirectory);

        /// <summary>
        /// This entry is shown only outside simple mode, and only when a device, channel or
        /// datapoint is among the contexts.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_SetAutogenMenuItem =
            MenuPart.Define(SolutionMenuPathsSimpleMode.CM_SetAutogen, SolutionItemCommandsSimpleMode.SetAutogen, GT._("Set Autogen"),
                SimpleModeMenuPredicates.NotSimpleModePredicate & PredicateSources.Contexts.Any(IsItem.Device | IsItem.Channel | IsItem.DataPoint));

        /// <summary>
        /// The predicate is MenuPredicateExtensions.False, so the entry is defined but its
        /// condition never holds.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddDataPointCoupleMenuItem =
            MenuPart.Define(SolutionMenuPathsSimpleMode.CM_AddDataPointCouple, SolutionItemCommandsSimpleMode.AddDataPointCouple, GT._("Add Couple"),
                MenuPredicateExtensions.False);

        /// <summary>
        /// NotEmpty is required because All over an empty context set is true, which would show the
        /// entry with nothing selected. Together the two checks demand at least one context, with
        /// each context extending SolutionDocument.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_SwitchToFullModeMenuItem =
            MenuPart.Define(SolutionMenuPathsSimpleMode.CM_SwitchToFullMode, SolutionItemCommandsSimpleMode.SwitchToFullMode, GT._("Switch to Full Mode"),
                SimpleModeMenuPredicates.SimpleModePredicate & PredicateSources.Contexts.NotEmpty()
                    & PredicateSources.Contexts.All(Extends<SolutionDocument>.All));

        /// <summary>
        /// In simple mode, this hides the add-existing-library entry under CM_Specific; the next
        /// field does the same for existing projects.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddExistingLibraryProject =
            MenuPart.ModifyHide(MenuPath.Create(BaseMenuPaths.CM_Specific, new[] { "01 AddExistingLibraryProject" }), SimpleModeMenuPredicates.SimpleModePredicate);

        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddProject =
            MenuPart.ModifyHide(MenuPath.Create(BaseMenuPaths.CM_Specific, new[] { "01 AddExistingProject" }), SimpleModeMenuPredicates.SimpleModePredicate);
            
        /// <summary>
        /// These are the main-menu counterparts: File &gt; Add controller, existing project and
        /// existing library project are hidden in simple mode.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_SimpleMode_HideMenuItem =
            MenuPart.ModifyHide(BaseMenuPaths.File_Add_Controller, SimpleModeMenuPredicates.SimpleModePredicate);

        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_AddExistingProject_HideMenuItem =
            MenuPart.ModifyHide(MenuPath.Create(BaseMenuPaths.File_Add, new[] { "2 Existing Project" }), SimpleModeMenuPredicates.SimpleModePredicate);

        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_AddExistingLibraryProject_HideMenuItem =
            MenuPart.ModifyHide(MenuPath.Create(BaseMenuPaths.File_Add, new[] { "4 Existing Library Project" }), SimpleModeMenuPredicates.SimpleModePredicate);
    }
}
