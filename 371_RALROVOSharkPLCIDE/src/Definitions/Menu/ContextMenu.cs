/*
 * Defines the debug-related context-menu entries as static MenuPartDefinition fields, each tagged
 * MenuAttribute(MenuType.Context) and built with MenuPart.Define. Three folders come from
 * DebugModeMenuPaths: Communication and Breakpoints are nested under BaseMenuPaths.CM_Specific,
 * and Debugging sits at its own top-level path. Each item takes a folder path plus a segment,
 * binds a command from DebugCommands or VariableCommands, and gets a localized label through GT._.
 * Visibility comes from predicates in DebugModeMenuPredicates and MenuPredicates joined with &.
 * Most debug entries therefore need the remote-debug editing mode together with a matching context
 * object such as a document, controller, variable or alarm point.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// The predicates used here are defined in DebugModeMenuPredicates. IsDebugMode holds when any
    /// context equals EditingModes.RemoteDebug, and IsDocument holds when a context implements
    /// ICodeUnitDocument. CanHaveManualMode holds for a VariableModel of function-block type, or
    /// for a Global or Program-local variable of elementary, array, enumerated, string, structure
    /// or subrange type. The three breakpoint items pass no predicate of their own, and their
    /// Breakpoints folder is gated by IsDocument alone, not IsDebugMode. Retrieve Variables,
    /// Retrieve Variables With Wizard and Upload Variables are also not gated by IsDebugMode, and
    /// Upload needs a saved variables collection in the context.
    /// </summary>
    internal static class ContextMenu
    {
        /// <summary>
        /// Site "CommunicateValues" menu path appears in document context menu and controller context menu.
        /// </summary>
        
        [MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_CommunicationMode_MenuFolder = MenuPart.Define(
            
            DebugModeMenuPaths.CM_Specific_CommunicationMode,
            GT._("Communication"),      
            GT._("Communication"), 
            null,
			true,
			false,
            DebugModeMenuPredicates.IsDebugMode & MenuPredicates.AnyController
			);

        /// <summary>
        /// Site "Breakpoints" menu path
        /// </summary>
        [MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_Breakpoints_MenuFolder = MenuPart.Define(

            DebugModeMenuPaths.CM_Specific_Breakpoints,
            GT._("Breakpoints"),
            GT._("Breakpoints"),
            null,
            true,
            false,
            DebugModeMenuPredicates.IsDocument
            );

        /// <summary>
        /// Site "Communicate Values" menu item.
        /// </summary>
        [MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_RunCommunicationMenuItem = MenuPart.Define(

            MenuPath.Create(DebugModeMenuPaths.CM_Specific_CommunicationMode, "CommunicateValues"),
            DebugCommands.RunCommunication,
            GT._("Run Communication"),
			DebugModeMenuPredicates.IsDebugMode & MenuPredicates.AnyController
			);

		/// <summary>
		/// Site "Pause Communication" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
		private static readonly MenuPartDefinition m_Context_PauseCommunicationMenuItem = MenuPart.Define(

			MenuPath.Create(DebugModeMenuPaths.CM_Specific_CommunicationMode, "Pause"),
			DebugCommands.PauseCommunication,
			GT._("Pause Communication"),
			DebugModeMenuPredicates.IsDebugMode & MenuPredicates.AnyController
			);


		/// <summary>
		/// Site "ManualModeSetMenuItem" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
		private static readonly MenuPartDefinition m_Context_ManualModeSetMenuItem = MenuPart.Define(

			MenuPath.Create(BaseMenuPaths.CM_Specific, "03 ManualMode"),
			null,
			VariableCommands.ManualModeSet,
			GT._("Manual Mode"),
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.CanHaveManualMode
        );

		/// <summary>
		/// Adds the selected variable to the saved variables collection. AnyVariable holds when
		/// some context is a VariableModel whose Variable is non-null and whose ParentElement is a
		/// Namespace or a Program. For example, a variable declared in a Program qualifies, while a
		/// VariableModel with a null Variable or with any other parent does not. Unlike Manual
		/// Mode, this item is not combined with IsDebugMode, so its gate does not require remote
		/// debugging.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
		private static readonly MenuPartDefinition m_Context_AddToSVCMenuItem = MenuPart.Define(

			MenuPath.Create(BaseMenuPaths.CM_Specific, "05 Add To Variables Collection"),
			null,
			VariableCommands.AddToSavedVariablesCollection,
			GT._("Add To Variables Collection"),
			DebugModeMenuPredicates.AnyVariable
			);

		/// <summary>
		/// Uses the same AnyVariable predicate as the add item. That predicate does not look at
		/// what the collection already holds, so both items are offered together for any qualifying
		/// variable.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
		private static readonly MenuPartDefinition m_Context_DelFromSVCMenuItem = MenuPart.Define(

			MenuPath.Create(BaseMenuPaths.CM_Specific, "06 Delete From Variables Collection"),
			null,
			VariableCommands.DelFromSavedVariablesCollection,
			GT._("Delete From Variables Collection"),
			DebugModeMenuPredicates.AnyVariable
			);

		/// <summary>
		/// Site "Insert breakpoint" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_InsertBreakpointMenuItem = MenuPart.Define(

            MenuPath.Create(DebugModeMenuPaths.CM_Specific_Breakpoints, "0 InsertBreakpoint"),
            null,
            DebugCommands.InsertBreakpoint,
            GT._("Insert Breakpoint"),
            GT._("Insert Breakpoint"),
            "addBreakpoint"
			);

		/// <summary>
		/// Site "Delete breakpoint" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
		private static readonly MenuPartDefinition m_Context_DeleteBreakpointMenuItem = MenuPart.Define(

			MenuPath.Create(DebugModeMenuPaths.CM_Specific_Breakpoints, "1 DeleteBreakpoint"),
			null,
			DebugCommands.DeleteBreakpoint,
			GT._("Delete Breakpoint"),
			GT._("Delete Breakpoint"),
			"deleteBreakpoint"
        );

		/// <summary>
		/// Site "Toggle breakpoint" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
		private static readonly MenuPartDefinition m_Context_ToggleBreakpointMenuItem = MenuPart.Define(

			MenuPath.Create(DebugModeMenuPaths.CM_Specific_Breakpoints, "1 ToggleBreakpoint"),
			null,
			DebugCommands.ToggleBreakpoint,
			GT._("Toggle Breakpoint"),
			GT._("Toggle Breakpoint"),
			null
		);

		/// <summary>
		/// Site "Retrieve Variables" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_RetrieveVariables = MenuPart.Define(

            MenuPath.Create(BaseMenuPaths.CM_Specific, "de01 Retrieve Variables"),
            VariableCommands.RetrieveVariables,
            GT._("Retrieve Variables"),
            MenuPredicates.AnyController
            );

        /// <summary>
        /// Site "Retrieve Variables With Wizard" menu item.
        /// </summary>
        [MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_RetrieveVariablesWithWizard = MenuPart.Define(

            MenuPath.Create(BaseMenuPaths.CM_Specific, "de05 Retrieve Variables"),
            VariableCommands.RetrieveVariablesWithWizard,
            GT._("Retrieve Variables With Wizard"),
            MenuPredicates.AnyController
            );

		/// <summary>
		/// Site "Upload Variables" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
		private static readonly MenuPartDefinition m_Context_UploadVariables = MenuPart.Define(

			MenuPath.Create(BaseMenuPaths.CM_Specific, "de10 Upload Variables"),
			VariableCommands.UploadVariableCollection,
			GT._("Upload Variables"),
			DebugModeMenuPredicates.IsVariableCollection
			);

		#region Debug commands

		/// <summary>
		/// Debug commands menu folder.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_Debugging_MenuFolder = MenuPart.Define(

            DebugModeMenuPaths.CM_Debugging,
            GT._("Debugging"), GT._("Debugging"),
            null,
            true,
            true,
            DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
			);

        /// <summary>
        /// "Continue" menu item.
        /// </summary>
        [MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_ContinueMenuItem = MenuPart.Define(

            MenuPath.Create(DebugModeMenuPaths.CM_Debugging, "0 Continue"),
            null,
            DebugCommands.Continue,
            GT._("Continue"), GT._("Continue"), "continue",
            DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
			);

		/// <summary>
        /// "Step over" menu item.
        /// </summary>
        [MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_StepOverMenuItem = MenuPart.Define(

            MenuPath.Create(DebugModeMenuPaths.CM_Debugging, "1 StepOver"),
            null,
            DebugCommands.StepOver,
            GT._("Step over"), GT._("Step over"), "stepOver",
            DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
			);

		/// <summary>
		/// "Step into" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_StepIntoMenuItem = MenuPart.Define(

			MenuPath.Create(DebugModeMenuPaths.CM_Debugging, "2 StepInto"),
			null,
			DebugCommands.StepInto,
			GT._("Step into"), GT._("Step into"), "stepInto",
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
			);

		/// <summary>
		/// "Step out" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_StepOutMenuItem = MenuPart.Define(

			MenuPath.Create(DebugModeMenuPaths.CM_Debugging, "3 StepOut"),
			null,
			DebugCommands.StepOut,
			GT._("Step out"), GT._("Step out"), "stepOut",
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
			);

		/// <summary>
		/// "Break" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_BreakMenuItem = MenuPart.Define(

			MenuPath.Create(DebugModeMenuPaths.CM_Debugging, "4 Break"),
			null,
			DebugCommands.Break,
			GT._("Break"), GT._("Break"), "breakpoints",
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
			);
		/// <summary>
		/// "ResumeNormalTasks" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
		private static readonly MenuPartDefinition m_ContextResumeNormalTasksMenuItem = MenuPart.Define(

			MenuPath.Create(DebugModeMenuPaths.CM_Debugging, "5 ResumeNormalTasks"),
			null,
			DebugCommands.ResumeNormalTasks,
			GT._("Resume Normal Tasks"), GT._("Resume Normal Tasks"), "continue",
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
            );

		/// <summary>
		/// Sits directly under BaseMenuPaths.CM_Specific rather than in the Debugging folder, even
		/// though it is declared inside the debug-commands region. It is gated on the remote-debug
		/// mode plus at least one AlarmPointModel among the contexts. It passes null where the
		/// debugging items pass an icon name, and it uses the same text for caption and tooltip.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
		private static readonly MenuPartDefinition m_ContextAcknowledgeAlarmMenuItem = MenuPart.Define(

			MenuPath.Create(BaseMenuPaths.CM_Specific, "0 AcknowledgeAlarm"),
			null,
			DebugCommands.AcknowledgeAlarm,
				GT._("Acknowledge alarm"), GT._("Acknowledge alarm"), null,
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsAlarm
			);

		/// <summary>
		/// Shares the acknowledge item's placement in CM_Specific, its IsDebugMode &amp; IsAlarm
		/// gate and its null icon. Its segment "1 ResetAlarm" keeps it distinct from "0
		/// AcknowledgeAlarm", so both alarm actions are offered for the same alarm point.
		/// </summary>
		[MenuAttribute(MenuType.Context)]
		private static readonly MenuPartDefinition m_ContextResetAlarmMenuItem = MenuPart.Define(

			MenuPath.Create(BaseMenuPaths.CM_Specific, "1 ResetAlarm"),
			null,
			DebugCommands.ResetAlarm,
				GT._("Reset alarm"), GT._("Reset alarm"), null,
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsAlarm
			);

		#endregion // Debug commands
	}
}
