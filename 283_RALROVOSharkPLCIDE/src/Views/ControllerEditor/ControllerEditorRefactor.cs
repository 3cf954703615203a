/*
 * Defines two refactor context-menu parts for the controller editor. One is a "Create New
 * Variable" entry bound to the create-global command, shown when a mapping value view is present.
 * The other ties the refactor folder's visibility to a mapping editor view being present.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
	static class ControllerEditorRefactor
	{
		#region Menu items

		[Menu(MenuType = MenuType.Context)]
		private static readonly MenuPartDefinition m_Context_Refactor_CreateGlobalVariable_MenuItem =
			MenuPart.Define(
				MenuPath.Create(RefactorMenuPaths.CM_Refactor, "2 Create New Variable"),
				RefactorCommands.CreateGlobal,
				GT._("Create New Variable"),
				(ControllerEditorMenuPredicates.MappingValueViewPresent));

		[Menu(MenuType = MenuType.Context)]
		private static readonly MenuPartDefinition m_Context_Refactor_ModifyShowMenuFolder =
			MenuPart.ModifyShow(RefactorMenuPaths.CM_Refactor, (ControllerEditorMenuPredicates.MappingEditorViewPresent));

		#endregion
	}
}
