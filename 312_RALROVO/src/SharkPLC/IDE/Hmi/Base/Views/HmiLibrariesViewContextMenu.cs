/*
 * Declares one context-menu entry under the specific section that runs the add-new-HMI-library
 * command.
 */
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	public class HmiLibrariesViewContextMenu
	{
		#region Context menu of hmi libraries

		#region Menu item 'New HMI-Library Project'

		/// <summary>
		/// The Library project kind is passed with the command, the label is translated through
		/// GT._, and the entry appears only when AnyHmiLibrariesView holds.
		/// </summary>
		[Menu(MenuType = MenuType.ContextMenu)]
		static readonly MenuPartDefinition m_ContextMenu_AddNewHmiLibraryMenuItem = MenuPart.Define(
			MenuPath.Create(BaseMenuPaths.CM_Specific, "AddNewHmiLibrary"),
			HmiProjectKind.Library,
			SolutionCommandsHmi.AddNewHmiLibrary,
			GT._("Add New HMI Library Project"),
			HmiBaseMenuPredicates.AnyHmiLibrariesView);

		#endregion

		#endregion
	}
}
