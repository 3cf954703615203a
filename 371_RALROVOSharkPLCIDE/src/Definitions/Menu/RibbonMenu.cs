/*
 * Defines the debug ribbon entries as static MenuPartDefinition fields tagged
 * MenuAttribute(MenuType.Ribbon). One part places a RibbonMenuView at
 * DebugModeMenuPaths.RM_Watching_DebugScope, which is BaseMenuPaths.RM_Debug plus "01 DebugScope",
 * and it is gated by IsDebugMode alone. The other five put Continue, Step over, Step into, Step
 * out and Break under RM_Debug with segments "10" to "14". They bind the same DebugCommands as the
 * context menu's Debugging folder and are gated by IsDebugMode & IsDocument. Unlike the context
 * versions, these calls pass two extra bools, false and true, before the predicate.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.Watching;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	/// <summary>
	/// The RibbonMenuView is created in a static field initializer, so a single instance is built
	/// when this class is initialized, and the Debug scope definition keeps referencing that same
	/// object.
	/// </summary>
	internal static class RibbonMenu
	{
		/// <summary>
		/// This menu item just display menu that control the scope during debug. If this not visible, the document should not compiled.
		/// </summary>
		[MenuAttribute(MenuType.Ribbon)]
		private static readonly MenuPartDefinition m_Ribbon_Watching_DebugScope_MenuItem = MenuPart.Define(

			DebugModeMenuPaths.RM_Watching_DebugScope,
			GT._("Debug scope"), GT._("Debug scope determines the particular controller and the particular instance of given code to be used as a scope for the current document during debug"),
			new RibbonMenuView(),
			true,
			DebugModeMenuPredicates.IsDebugMode
			);

		/// <summary>
		/// "Continue" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Ribbon)]
		private static readonly MenuPartDefinition m_Ribbon_Debug_ContinueMenuItem = MenuPart.Define(

			MenuPath.Create(BaseMenuPaths.RM_Debug, "10 Continue"),
			null,
			DebugCommands.Continue,
			GT._("Continue"), GT._("Continue"), "continue",
			false,
			true,
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
			);

		/// <summary>
		/// "Step over" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Ribbon)]
		private static readonly MenuPartDefinition m_Ribbon_Debug_StepOverMenuItem = MenuPart.Define(

			MenuPath.Create(BaseMenuPaths.RM_Debug, "11 StepOver"),
			null,
			DebugCommands.StepOver,
			GT._("Step over"), GT._("Step over"), "stepOver",
			false,
			true,
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
			);

		/// <summary>
		/// "Step into" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Ribbon)]
		private static readonly MenuPartDefinition m_Ribbon_Debug_StepIntoMenuItem = MenuPart.Define(

			MenuPath.Create(BaseMenuPaths.RM_Debug, "12 StepInto"),
			null,
			DebugCommands.StepInto,
			GT._("Step into"), GT._("Step into"), "stepInto",
			false,
			true,
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
			);

		/// <summary>
		/// "Step out" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Ribbon)]
		private static readonly MenuPartDefinition m_Ribbon_Debug_StepOutMenuItem = MenuPart.Define(

			MenuPath.Create(BaseMenuPaths.RM_Debug, "13 StepOut"),
			null,
			DebugCommands.StepOut,
			GT._("Step out"), GT._("Step out"), "stepOut",
			false,
			true,
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
			);

		/// <summary>
		/// "Break" menu item.
		/// </summary>
		[MenuAttribute(MenuType.Ribbon)]
		private static readonly MenuPartDefinition m_Ribbon_Debug_BreakMenuItem = MenuPart.Define(

			MenuPath.Create(BaseMenuPaths.RM_Debug, "14 Break"),
			null,
			DebugCommands.Break,
			GT._("Break"), GT._("Break"), "breakpoints",
			false,
			true,
			DebugModeMenuPredicates.IsDebugMode & DebugModeMenuPredicates.IsDocument
			);
	}
}
