/*
 * Extends the solution tree's context menu for HMI projects and for directories inside them. Two
 * existing entries, the Add submenu and Add Directory, get extra show conditions through
 * MenuPart.ModifyShow. A new Add New HMI Template item is placed inside that Add submenu.
 */
#region Usings

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.Core.Gettext;
using static RALROVO.SharkPLC.IDE.Definitions.Menu.BaseMenuPaths;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

#endregion


namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	public static class HmiProjectViewContextMenu
	{
		/// <summary>
		/// Reuses the existing CM_Add path rather than defining a new submenu, so the new template
		/// item below has a visible parent.
		/// </summary>
		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_Context_AddShowContextMenuFolderItem =
			MenuPart.ModifyShow(
				SolutionMenuPaths.CM_Add,
				SolutionMenuPredicatesHmi.AnyHmiProject | SolutionMenuPredicatesHmi.AnyHmiDirectory
			);

		/// <summary>
		/// Null is passed as the command parameter, and the label goes through GT._ for
		/// translation. The item shows under the same predicate combination as the Add submenu that
		/// holds it.
		/// </summary>
		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_Context_AddNewHmiTemplateMenuItem =
			MenuPart.Define(
				MenuPath.Create(SolutionMenuPaths.CM_Add, "AddNewHmiTemplate"),
				null,
				SolutionItemCommandsHmi.AddNewHmiTemplate,
				GT._("Add New HMI Template"),
				SolutionMenuPredicatesHmi.AnyHmiProject | SolutionMenuPredicatesHmi.AnyHmiDirectory
			);

		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_Context_AddDirectoryMenuItem =
			MenuPart.ModifyShow(
				SolutionMenuPaths.CM_AddDirectory,
				SolutionMenuPredicatesHmi.AnyHmiProject | SolutionMenuPredicatesHmi.AnyHmiDirectory
			);
	}
}
