/*
 * Registers an Upload Web context-menu item in the PLC operation group that runs the
 * WebEditorCommands.UploadWeb command.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	internal static class MainMenu
	{
		/// <summary>
		/// The path name "0110 UploadWeb" places the item under CM_Specific_PlcOperation, and the
		/// AllController predicate is passed to it.
		/// </summary>
		[Menu(MenuType = MenuType.Context)]
		private static readonly MenuPartDefinition m_Context_UploadWebMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific_PlcOperation, "0110 UploadWeb"), null, WebEditorCommands.@UploadWeb, GT._("Upload Web"), GT._("Upload Web files to PLC."), "uploadWeb", new MenuEnumerablePredicate[] {MenuPredicates.AllController});
	}
}
