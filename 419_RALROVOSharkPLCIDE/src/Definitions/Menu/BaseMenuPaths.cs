/*
 * Defines the IDE's menu tree as shared MenuPath values. Each root is made by MenuPath.Create with
 * one label, and each child is made by passing an already created parent plus its own label. The
 * fields fall into three groups by name: CM_ paths, unprefixed paths under File, Edit, Build,
 * Debug, Window, Tools, View and Help, and RM_ paths. Other code can refer to a field instead of
 * retyping its label strings, so changing a label here changes it for every user of that field.
 */
using RALROVO.ApplicationModel.Infrastructure;

// ReSharper disable InconsistentNaming
// ReSharper disable MemberCanBePrivate.Global

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	/// <summary>
	/// Static readonly fields are initialized in textual order, so each parent must be declared
	/// above every child that passes it to MenuPath.Create. If a parent were moved below its child,
	/// Create would receive a null parent during type initialization.
	/// </summary>
	public static class BaseMenuPaths
	{
		/// <summary>
		/// Most labels begin with a number such as "0", "013" or "9_1", followed by text. The whole
		/// string, number included, is what is passed to Create.
		/// </summary>
		public static readonly MenuPath CM_Specific = MenuPath.Create("0 Specific");
		public static readonly MenuPath CM_Specific_Clear = MenuPath.Create(CM_Specific, "Clear");
		public static readonly MenuPath CM_Specific_Rename = MenuPath.Create(CM_Specific, "Rename");
		/// <summary>
		/// Children of CM_Specific mix label forms: "Clear" and "Rename" carry no number, while
		/// these two use three-digit prefixes "013" and "014".
		/// </summary>
		public static readonly MenuPath CM_Specific_PlcOperation = MenuPath.Create(CM_Specific, "013 PlcOperation");
		public static readonly MenuPath CM_Specific_TermnalOperation = MenuPath.Create(CM_Specific, "014 TerminalOperation");

		public static readonly MenuPath CM_Specific_Variables = MenuPath.Create(CM_Specific, "1 Variables");
		public static readonly MenuPath CM_Specific_GlobalVariables = MenuPath.Create(CM_Specific, "2 Global Variables");

		public static readonly MenuPath CM_Properties = MenuPath.Create("9 Properties");
		public static readonly MenuPath CM_Properties_Properties = MenuPath.Create(CM_Properties, "Properties");

		public static readonly MenuPath CM_CutCopy = MenuPath.Create("5 CutCopy");
		public static readonly MenuPath CM_CutCopy_Cut = MenuPath.Create(CM_CutCopy, "0 Cut");
		public static readonly MenuPath CM_CutCopy_Copy = MenuPath.Create(CM_CutCopy, "1 Copy");
		public static readonly MenuPath CM_CutCopy_Paste = MenuPath.Create(CM_CutCopy, "2 Paste");
		public static readonly MenuPath CM_CutCopy_Replace = MenuPath.Create(CM_CutCopy, "3 Replace");
		public static readonly MenuPath CM_CutCopy_Delete = MenuPath.Create(CM_CutCopy, "4 Delete");

		/// <summary>
		/// Although its name lacks the CM_Specific_ part, this path is created under CM_Specific
		/// rather than as a root, so it shares a parent with CM_Specific_Variables and
		/// CM_Specific_GlobalVariables.
		/// </summary>
		public static readonly MenuPath CM_ExportImport = MenuPath.Create(CM_Specific, "3 ExportImport");

		public static readonly MenuPath CM_Selection = MenuPath.Create("6 Selection");
		public static readonly MenuPath CM_Selection_SelectAll = MenuPath.Create(CM_Selection, "SelectAll");

		/// <summary>
		/// "6_1" shares its leading 6 with CM_Selection's "6 Selection" and Tools' "6 Tools". Other
		/// roots also share a leading number, such as "0 Specific" and "0 File", but in each such
		/// pair the full strings differ.
		/// </summary>
		public static readonly MenuPath CM_TreeManipulation = MenuPath.Create("6_1 TreeManipulation");
		public static readonly MenuPath CM_TreeManipulation_CollapseAll = MenuPath.Create(CM_TreeManipulation, "CollapseAll");
		public static readonly MenuPath CM_TreeManipulation_ExpandAll = MenuPath.Create(CM_TreeManipulation, "ExpandAll");

		public static readonly MenuPath CM_Search = MenuPath.Create("7 Search");
		public static readonly MenuPath CM_Search_Search = MenuPath.Create(CM_Search, "Search");
		public static readonly MenuPath CM_Search_Find = MenuPath.Create(CM_Search, "Find");

		public static readonly MenuPath CM_Help = MenuPath.Create("9_1 Help");
		public static readonly MenuPath CM_Help_Help = MenuPath.Create(CM_Help, "Help");


		/// <summary>
		/// Each child in the unprefixed group is created from one of these roots or from another
		/// unprefixed child, never from a CM_ or RM_ path.
		/// </summary>
		public static readonly MenuPath File = MenuPath.Create("0 File");
		public static readonly MenuPath File_Add = MenuPath.Create(File, "10 Add");
		public static readonly MenuPath File_Save = MenuPath.Create(File, "5 Save");
		public static readonly MenuPath File_ExportImport = MenuPath.Create(File, "6 Export Import");
		public static readonly MenuPath File_Printing = MenuPath.Create(File, "7 Printing");
		public static readonly MenuPath File_Recent = MenuPath.Create(File, "8 Recent");
		/// <summary>
		/// Its parent File_Recent is itself a child of File, so this path nests three labels deep.
		/// </summary>
		public static readonly MenuPath File_Recent_RecentFiles = MenuPath.Create(File_Recent, "Recent Files");
		public static readonly MenuPath File_Exit = MenuPath.Create(File, "9 Exit");

		/// <summary>
		/// It is declared after File_Exit, which initialization allows because its parent File_Add
		/// ("10 Add") is declared earlier.
		/// </summary>
		public static readonly MenuPath File_Add_Controller = MenuPath.Create(File_Add, "5 Controller");

		public static readonly MenuPath Edit = MenuPath.Create("1 Edit");
		public static readonly MenuPath Edit_UndoRedo = MenuPath.Create(Edit, "1 UndoRedo");
		public static readonly MenuPath Edit_CutCopy = MenuPath.Create(Edit, "2 CutCopy");
		/// <summary>
		/// These Cut, Copy, Paste and Delete paths are separate from the CM_CutCopy ones because
		/// their parents differ. The CM_ set adds "3 Replace", so Delete is "4 Delete" there and "3
		/// Delete" here.
		/// </summary>
		public static readonly MenuPath Edit_CutCopy_Cut = MenuPath.Create(Edit_CutCopy, "0 Cut");
		public static readonly MenuPath Edit_CutCopy_Copy = MenuPath.Create(Edit_CutCopy, "1 Copy");
		public static readonly MenuPath Edit_CutCopy_Paste = MenuPath.Create(Edit_CutCopy, "2 Paste");
		public static readonly MenuPath Edit_CutCopy_Delete = MenuPath.Create(Edit_CutCopy, "3 Delete");
		public static readonly MenuPath Edit_Selection = MenuPath.Create(Edit, "3 Selection");
		public static readonly MenuPath Edit_Search = MenuPath.Create(Edit, "4 Search");
		public static readonly MenuPath Edit_SearchAll = MenuPath.Create(Edit, "5 SearchAll");
		public static readonly MenuPath Edit_Specific = MenuPath.Create(Edit, "8 Specific");
		public static readonly MenuPath Edit_Properties = MenuPath.Create(Edit, "9 Properties");

		public static readonly MenuPath Build = MenuPath.Create("3 Build");

		public static readonly MenuPath Debug = MenuPath.Create("4 Debug");
		public static readonly MenuPath Debug_Mode = MenuPath.Create(Debug, "0 Mode");
		/// <summary>
		/// Debug_Last ("9 Last") is declared before Debug_Editors ("1 Editors"), so declaration
		/// order here does not follow the label numbers.
		/// </summary>
		public static readonly MenuPath Debug_Last = MenuPath.Create(Debug, "9 Last");
		public static readonly MenuPath Debug_Editors = MenuPath.Create(Debug, "1 Editors");

		public static readonly MenuPath Window = MenuPath.Create("5 Window");
		public static readonly MenuPath Window_Layout = MenuPath.Create(Window, "Layout");
		public static readonly MenuPath Window_ActiveDocument = MenuPath.Create(Window, "Active Document");
		public static readonly MenuPath Window_OpenedDocuments = MenuPath.Create(Window, "Opened Documents");

		public static readonly MenuPath Tools = MenuPath.Create("6 Tools");
		public static readonly MenuPath Tools_Settings = MenuPath.Create(Tools, "0 Settings");
		public static readonly MenuPath Tools_Scanner = MenuPath.Create(Tools, "1 Modbus Scanner");
		public static readonly MenuPath Tools_Layout = MenuPath.Create(Tools, "2 Layout");
		/// <summary>
		/// Tools_Layout, labelled "2 Layout", is a different path from Window_Layout, whose label
		/// is "Layout" with no number. Load, Save and Reset therefore hang under the Tools branch
		/// only, with labels "07" to "09".
		/// </summary>
		public static readonly MenuPath Tools_Layout_LoadLayout = MenuPath.Create(Tools_Layout, "07 Load Layout");
		public static readonly MenuPath Tools_Layout_SaveLayout = MenuPath.Create(Tools_Layout, "08 Save Layout");
		public static readonly MenuPath Tools_Layout_ResetLayout = MenuPath.Create(Tools_Layout, "09 Reset Layout");

		public static readonly MenuPath View = MenuPath.Create("8 View");
		public static readonly MenuPath View_Components = MenuPath.Create(View, "Components");
		public static readonly MenuPath View_Navigation = MenuPath.Create(View, "Navigation");
		public static readonly MenuPath View_Uicustomize = MenuPath.Create(View, "UI Customize");

		public static readonly MenuPath Help = MenuPath.Create("9 Help");
		public static readonly MenuPath Help_Documentation = MenuPath.Create(Help, "0 Documentation");
		public static readonly MenuPath Help_Support = MenuPath.Create(Help, "5 Support");
		public static readonly MenuPath Help_About = MenuPath.Create(Help, "9 About");


		/// <summary>
		/// The RM_ roots use two-digit labels from "10" to "90", and none of them is given children
		/// in this class.
		/// </summary>
		public static readonly MenuPath RM_File = MenuPath.Create("10 File");
		public static readonly MenuPath RM_Edit = MenuPath.Create("20 Edit");
		public static readonly MenuPath RM_Build = MenuPath.Create("40 Build");
		public static readonly MenuPath RM_Debug = MenuPath.Create("50 Debug");
		public static readonly MenuPath RM_HwTools = MenuPath.Create("60 HwTools");
		public static readonly MenuPath RM_FbdEditor = MenuPath.Create("80 Fbd Editor");
		public static readonly MenuPath RM_HmiEditor = MenuPath.Create("85 HMI Editor");
		public static readonly MenuPath RM_AlarmLog = MenuPath.Create("86 AlarmLog");
		/// <summary>
		/// "90 Help" is a third help root alongside "9 Help" and CM_Help's "9_1 Help". Each is
		/// created by its own Create call with its own label.
		/// </summary>
		public static readonly MenuPath RM_Help = MenuPath.Create("90 Help");

	}
}
