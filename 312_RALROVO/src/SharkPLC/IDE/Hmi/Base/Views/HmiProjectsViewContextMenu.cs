/*
 * Adds Add New HMI Project and Add Existing HMI Project to the specific section of the context
 * menu shown for an HMI projects view. Both items pass HmiProjectKind.Project as their command
 * parameter, the same kind HmiProjectsView lists.
 */
#region Usings

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;

#endregion


namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	public class HmiProjectsViewContextMenu
	{
		/// <summary>
		/// Uses menu id AddNewHmiProject under CM_Specific. The label is translated through GT._,
		/// and the item shows only where AnyHmiProjectsView holds.
		/// </summary>
		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_ContextMenu_AddNewHmiProjectMenuItem =
			MenuPart.Define(
				MenuPath.Create(BaseMenuPaths.CM_Specific, "AddNewHmiProject"),
				HmiProjectKind.Project,
				SolutionCommandsHmi.AddNewHmiProject,
				GT._("Add New HMI Project"),
				HmiBaseMenuPredicates.AnyHmiProjectsView
			);

		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_ContextMenu_AddExistingHmiProjectMenuItem =
			MenuPart.Define(
				MenuPath.Create(BaseMenuPaths.CM_Specific, "AddExistingHmiProject"),
				HmiProjectKind.Project,
				SolutionCommandsHmi.AddExistingHmiProject,
				GT._("Add Existing HMI Project"),
				HmiBaseMenuPredicates.AnyHmiProjectsView
			);
	}
}
