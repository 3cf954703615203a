/*
 * Shared menu paths for placing solution-related commands. Two view paths sit under the View
 * components menu, and the rest sit under the item-specific context menu. The program, function
 * block, function, directory and existing-item paths nest one level deeper under CM_Add, so those
 * entries form an Add group of their own.
 */
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	public static class SolutionMenuPaths
	{
		public static readonly MenuPath ActivateSolutionView = MenuPath.Create(BaseMenuPaths.View_Components, "OpenSolutionView");
		public static readonly MenuPath ActivatePropertyView = MenuPath.Create(BaseMenuPaths.View_Components, "PropertyView");
		/// <summary>
		/// Must stay above the five paths built from it. Static fields initialize in declaration
		/// order, so moving it below them would pass null to MenuPath.Create.
		/// </summary>
		public static readonly MenuPath CM_Add = MenuPath.Create(BaseMenuPaths.CM_Specific, "Add");
		public static readonly MenuPath CM_AddProgram = MenuPath.Create(CM_Add, "AddProgram");
		public static readonly MenuPath CM_AddFunctionBlock = MenuPath.Create(CM_Add, "AddFunctionBlock");
		public static readonly MenuPath CM_AddFunction = MenuPath.Create(CM_Add, "AddFunction");
		public static readonly MenuPath CM_AddDirectory = MenuPath.Create(CM_Add, "AddDirectory");
		public static readonly MenuPath CM_AddExisting = MenuPath.Create(CM_Add, "AddExisting");
		/// <summary>
		/// CM_AddLibDev and AddLibDevPopUp are sibling paths directly under CM_Specific, even
		/// though only the first carries the CM_ prefix.
		/// </summary>
		public static readonly MenuPath CM_AddLibDev = MenuPath.Create(BaseMenuPaths.CM_Specific, "AddLibDev");
		public static readonly MenuPath AddLibDevPopUp = MenuPath.Create(BaseMenuPaths.CM_Specific, "AddLibDevPopUp");
		public static readonly MenuPath CM_BuildDeploy = MenuPath.Create(BaseMenuPaths.CM_Specific, "Build");
		public static readonly MenuPath CM_AddProject = MenuPath.Create(BaseMenuPaths.CM_Specific, "AddProject");
		public static readonly MenuPath CM_AddNewProject = MenuPath.Create(BaseMenuPaths.CM_Specific, "AddNewProject");
		public static readonly MenuPath CM_SaveSolution = MenuPath.Create(BaseMenuPaths.CM_Specific, "SaveSolution");
		/// <summary>
		/// Only this segment and the next carry numeric prefixes, "00" and "01"; the other segment
		/// names are plain words.
		/// </summary>
		public static readonly MenuPath CM_AddDataPoint = MenuPath.Create(BaseMenuPaths.CM_Specific, "00 AddDataPoint(IO)");
		public static readonly MenuPath CM_AddGroup = MenuPath.Create(BaseMenuPaths.CM_Specific, "01 AddGroup");
		public static readonly MenuPath CM_MakeCustom = MenuPath.Create(BaseMenuPaths.CM_Specific, "MakeCustom");
		public static readonly MenuPath CM_UpdateFromLibrary = MenuPath.Create(BaseMenuPaths.CM_Specific, "UpdateFromLibrary");
		public static readonly MenuPath CM_MakeLibrary = MenuPath.Create(BaseMenuPaths.CM_Specific, "MakeLibrary");
		public static readonly MenuPath CM_AddDevice = MenuPath.Create(BaseMenuPaths.CM_Specific, "AddDevice");
		public static readonly MenuPath CM_OpenEditor = MenuPath.Create(BaseMenuPaths.CM_Specific, "OpenEditor");
		/// <summary>
		/// The segment name contains a space, unlike the other path segments.
		/// </summary>
		public static readonly MenuPath CM_ExportItem = MenuPath.Create(BaseMenuPaths.CM_Specific, "Export Item");
	}
}
