using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Menu;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	/// <summary>
	/// Menu locations for the HMI editor, built on the shared base paths.
	/// </summary>
	public static class MenuPaths
	{
		/// <summary>
		/// Specific context menu for the HMI editor - insert commands
		/// </summary>
		public static readonly MenuPath CM_HmiEditor_AddEntryPath = MenuPath.Create(BaseMenuPaths.CM_Specific, "0Add");

		/// <summary>
		/// Main menu for the HMI editor
		/// </summary>
		public static readonly MenuPath RM_HmiEditor = BaseMenuPaths.RM_HmiEditor;
	}
}
