using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	/// <summary>
	/// Shared menu paths. The leading numbers in each segment set the sort order among siblings, so
	/// renumbering moves entries in every menu that uses these paths.
	/// </summary>
	public static class DebugModeMenuPaths
	{
		/// <summary>
		/// Site "CommunicateValues" menu path appears in document context menu and controller context menu.
		/// </summary>
		public static readonly MenuPath CM_Specific_CommunicationMode = MenuPath.Create(BaseMenuPaths.CM_Specific, "014 CommunicationMode");

		/// <summary>
		/// Site "Breakpoint" menu path appears in document context menu.
		/// </summary>
		public static readonly MenuPath CM_Specific_Breakpoints = MenuPath.Create(BaseMenuPaths.CM_Specific, "04 Breakpoints");

		/// <summary>
		/// Debug commands menu folder.
		/// </summary>
		public static readonly MenuPath CM_Debugging = MenuPath.Create("04 Debugging");

		/// <summary>
		/// Ribbon path under the debug tab that hosts the debug scope view defined in RibbonMenu.
		/// </summary>
		public static readonly MenuPath RM_Watching_DebugScope = MenuPath.Create(BaseMenuPaths.RM_Debug, "01 DebugScope");
	}
}
