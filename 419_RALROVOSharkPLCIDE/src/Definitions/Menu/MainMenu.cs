/*
 * Declares the IDE's main menu, context menu and ribbon as menu part definitions held in static
 * readonly fields. Each field carries a Menu attribute naming which of the three surfaces it
 * belongs to. Folders are defined by a path and a label. Leaf items bind a path to a command,
 * usually with a label, a tooltip and an icon name. ModifyHide entries hide paths defined
 * elsewhere whenever their predicate holds. Two shared predicates at the top describe console and
 * variable-browser contexts, and other entries use inline predicates over the editing mode.
 */
using System;
using System.Linq;

using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.Console;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// The class has no methods, so every entry is a private static field, and adding a menu entry
    /// means adding another field with a Menu attribute naming its surface.
    /// </summary>
    internal static class MainMenu
    {
        /// <summary>
        /// True only when there is at least one context and every context extends
        /// TextConsoleViewBase2; the two tests are joined with &amp;, so both must hold. Static
        /// initializers run in textual order, so this field and browser must stay above the fields
        /// that read them, or those fields would capture null.
        /// </summary>
        private static MenuEnumerablePredicate consolePred = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.All(Extends<TextConsoleViewBase2>.All);
        /// <summary>
        /// Unlike consolePred, this needs only one context to extend VariableBrowser, so a
        /// selection that mixes a browser with other views still matches.
        /// </summary>
        private static MenuEnumerablePredicate browser = PredicateSources.Contexts.Any(Extends<VariableBrowser>.All);

        /// <summary>
        /// Adds Clear to the context menu's specific group, bound to BaseCommands.Clear, and offers
        /// it only while consolePred holds.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_Context_ClearMenuItem = MenuPart.Define(BaseMenuPaths.CM_Specific_Clear, BaseCommands.Clear, GT._("Clear"),
            consolePred
        );

        /// <summary>
        /// While consolePred holds, this hides ten context-menu paths: CM_CutCopy_Delete, Paste,
        /// Cut and Replace, plus CM_Properties, CM_Help, CM_Search, CM_Specific_Rename,
        /// CM_Specific_PlcOperation and CM_Selection. Console views are left with a short context
        /// menu in which Clear remains.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_Context_CutCopy_Properties_Help_Search_Specific_Selection_HideMenuItem = MenuPart.ModifyHide(
            BaseMenuPaths.CM_CutCopy_Delete, BaseMenuPaths.CM_CutCopy_Paste, BaseMenuPaths.CM_CutCopy_Cut, BaseMenuPaths.CM_CutCopy_Replace, BaseMenuPaths.CM_Properties, BaseMenuPaths.CM_Help, BaseMenuPaths.CM_Search, BaseMenuPaths.CM_Specific_Rename, BaseMenuPaths.CM_Specific_PlcOperation, BaseMenuPaths.CM_Selection,
            consolePred
        );

        /// <summary>
        /// Applies the same idea to the main menu: the Edit_CutCopy and Edit_Properties folders are
        /// hidden while consolePred holds. The matching entry for the variable browser sits at the
        /// end of the class.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_CutCopy_Properties_HideMenuItem = MenuPart.ModifyHide(
            BaseMenuPaths.Edit_CutCopy, BaseMenuPaths.Edit_Properties,
            consolePred
        );

        /// <summary>
        /// Top-level main-menu folders pass only a path and a label, followed by an empty string,
        /// null and false, false. The nested folders further down pass true as the first of those
        /// two flags.
        /// </summary>
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_File_MenuFolder = MenuPart.Define(BaseMenuPaths.File, GT._("_File"), string.Empty, null, false, false);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Edit_MenuFolder = MenuPart.Define(BaseMenuPaths.Edit, GT._("_Edit"), string.Empty, null, false, false);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_View_MenuFolder = MenuPart.Define(BaseMenuPaths.View, GT._("_View"), string.Empty, null, false, false);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Debug_MenuFolder = MenuPart.Define(BaseMenuPaths.Debug, GT._("_Debug"), string.Empty, null, false, false);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_ToolsFolder = MenuPart.Define(BaseMenuPaths.Tools, GT._("_Tools"), string.Empty, null, false, false);

        /// <summary>
        /// File_Add, like File_Recent_RecentFiles below, passes true, false, whereas the other File
        /// subfolders pass true, true.
        /// </summary>
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_File_Add_MenuFolder = MenuPart.Define(BaseMenuPaths.File_Add, GT._("_Add"), string.Empty, null, true, false);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_File_Save_MenuFolder = MenuPart.Define(BaseMenuPaths.File_Save, GT._("Save"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_File_ExportImport_MenuFolder = MenuPart.Define(BaseMenuPaths.File_ExportImport, GT._("Export Import"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_File_Printing_MenuFolder = MenuPart.Define(BaseMenuPaths.File_Printing, GT._("Printing"), string.Empty, null, true, true);
        /// <summary>
        /// The predicate's lambda ignores the context it is given and reads only
        /// SolutionMenu.RecentSolutions.Count. With zero recent solutions the test is false; with
        /// one or more it is true, whatever the context value.
        /// </summary>
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_File_Recent_MenuFolder = MenuPart.Define(BaseMenuPaths.File_Recent, GT._("Recent"), string.Empty, null, true, true,
            PredicateSources.AllContexts.Any(_ => SolutionMenu.RecentSolutions.Count > 0)
        );
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_File_Recent_RecentFiles_MenuFolder = MenuPart.Define(BaseMenuPaths.File_Recent_RecentFiles, GT._("_Recent Files"), string.Empty, null, true, false);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_File_Exit_MenuFolder = MenuPart.Define(BaseMenuPaths.File_Exit, GT._("Exit"), string.Empty, null, true, true);

        /// <summary>
        /// Leaf items use the longer overload: path, a null second argument, command, label,
        /// tooltip and icon name. The second slot is the one the dynamic View items below fill with
        /// a tool view, so here no object is attached to the item.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_ApplicationExitMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.File_Exit, "Exit"), null, BaseCommands.ApplicationExit, GT._("E_xit"), GT._("Exit"), "exit"
        );
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_PrintMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.File_Printing, "Print"), null, BaseCommands.Print, GT._("_Print"), GT._("Select and Print project items."), "print"
        );
        /// <summary>
        /// Save and Save As share the File_Save folder and the "save" icon name. The ribbon defines
        /// its own Save entry bound to the same BaseCommands.Save.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_SaveMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.File_Save, "Save"), null, BaseCommands.Save, GT._("_Save"), GT._("Save the whole solution."), "save"
        );
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_SaveAsMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.File_Save, "SaveAs"), null, BaseCommands.SaveAs, GT._("Sa_ve As"), GT._("Save whole solution under a different path"), "save"
        );
        /// <summary>
        /// Export and Import use the short overload of path, command and label, so they carry no
        /// tooltip and no icon name.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_ExportMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.File_ExportImport, "Export"), BaseCommands.Export, GT._("_Export")
        );
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_ImportMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.File_ExportImport, "Import"), BaseCommands.Import, GT._("_Import")
        );

        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Edit_Selection_MenuFolder = MenuPart.Define(BaseMenuPaths.Edit_Selection, GT._("Edit Selection"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Edit_CutCopy_MenuFolder = MenuPart.Define(BaseMenuPaths.Edit_CutCopy, GT._("Edit Cut Copy"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Edit_UndoRedo_MenuFolder = MenuPart.Define(BaseMenuPaths.Edit_UndoRedo, GT._("Edit Undo Redo"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Edit_Search_MenuFolder = MenuPart.Define(BaseMenuPaths.Edit_Search, GT._("Edit Search"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Edit_SearchAll_MenuFolder = MenuPart.Define(BaseMenuPaths.Edit_SearchAll, GT._("Edit SearchAll"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Edit_Specific_MenuFolder = MenuPart.Define(BaseMenuPaths.Edit_Specific, GT._("Edit Specific"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Edit_Properties_MenuFolder = MenuPart.Define(BaseMenuPaths.Edit_Properties, GT._("Properties"), string.Empty, null, true, true);

        /// <summary>
        /// Leading numbers such as "0 Undo" and "1 Redo" are part of the path segment text, so
        /// renumbering an entry changes its path.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_UndoMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.Edit_UndoRedo, "0 Undo"), null, BaseCommands.Undo, GT._("_Undo"), GT._("Undo"), "undo"
        );
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_RedoMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.Edit_UndoRedo, "1 Redo"), null, BaseCommands.Redo, GT._("_Redo"), GT._("Redo"), "redo"
        );
        /// <summary>
        /// Cut, Copy, Paste and Delete take ready-made BaseMenuPaths constants instead of building
        /// a path with MenuPath.Create. Their parent folder, Edit_CutCopy, is what the console and
        /// browser ModifyHide entries hide in the main menu.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_CutMenuItem = MenuPart.Define(
            BaseMenuPaths.Edit_CutCopy_Cut, null, BaseCommands.Cut, GT._("Cu_t"), GT._("Cut"), "cut"
        );
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_CopyMenuItem = MenuPart.Define(
            BaseMenuPaths.Edit_CutCopy_Copy, null, BaseCommands.Copy, GT._("_Copy"), GT._("Copy"), "copy"
        );
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_PasteMenuItem = MenuPart.Define(
            BaseMenuPaths.Edit_CutCopy_Paste, null, BaseCommands.Paste, GT._("_Paste"), GT._("Paste"), "paste"
        );
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_DeleteMenuItem = MenuPart.Define(
            BaseMenuPaths.Edit_CutCopy_Delete, null, BaseCommands.Delete, GT._("_Delete"), GT._("Delete"), "delete"
        );
        /// <summary>
        /// Select All uses the short overload, so it has no tooltip and no icon name.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_SelectAllMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.Edit_Selection, "0 SelectAll"), BaseCommands.SelectAll, GT._("Select _All")
        );

        /// <summary>
        /// Quick Find and Global Search share the "search" icon name but bind different commands.
        /// Global Search lives in the separate Edit_SearchAll folder, apart from Find and Replace
        /// in Edit_Search.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_FindMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.Edit_Search, "0 QuickFind"), null, BaseCommands.Find, GT._("_Quick Find"), GT._("Quick Find"), "search"
        );
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_ReplaceMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.Edit_Search, "1 Replace"), BaseCommands.Replace, GT._("R_eplace")
        );
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_GlobalSearchMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.Edit_SearchAll, "2 GlobalSearch"), null, BaseCommands.GlobalSearch, GT._("_Find"), GT._("Find in all solution files"), "search"
        );

        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_View_Components_MenuFolder = MenuPart.Define(BaseMenuPaths.View_Components, GT._("Components"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_View_Navigation_MenuFolder = MenuPart.Define(BaseMenuPaths.View_Navigation, GT._("Navigation"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_View_Uicustomize_MenuFolder = MenuPart.Define(BaseMenuPaths.View_Uicustomize, GT._("UI Customization"), string.Empty, null, true, true);

        /// <summary>
        /// Settings is placed directly at the Tools_Settings path rather than under a folder built
        /// with MenuPath.Create.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_Tools_CultureSettings = MenuPart.Define(
            BaseMenuPaths.Tools_Settings, null, BaseCommands.Settings, GT._("_Settings"), GT._("Settings"), "settings"
        );

        /// <summary>
        /// The three layout items pass null for the icon name, then the same true, false flag pair
        /// used by File_Add.
        /// </summary>
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Tools_Layout_MenuFolder = MenuPart.Define(BaseMenuPaths.Tools_Layout, GT._("Tools Layout"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Tools_Layout_LoadLayout = MenuPart.Define(BaseMenuPaths.Tools_Layout_LoadLayout, null, BaseCommands.LoadLayout, GT._("_Load Layout"), GT._("Load Layout"), null, true, false);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Tools_Layout_SaveLayout = MenuPart.Define(BaseMenuPaths.Tools_Layout_SaveLayout, null, BaseCommands.SaveLayout, GT._("S_ave Layout"), GT._("Save Layout"), null, true, false);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Tools_Layout_ResetLayout = MenuPart.Define(BaseMenuPaths.Tools_Layout_ResetLayout, null, BaseCommands.ResetLayout, GT._("_Reset Layout"), GT._("Reset Layout"), null, true, false);

        /// <summary>
        /// Instead of a fixed item, this passes a lambda that builds items. Its body runs each time
        /// it is invoked, not at class load, so it reads the container's IToolView exports and the
        /// current editing mode at that moment. It keeps each tool whose Modes contains the mode
        /// from GetEditingMode, then makes one ActivateView item per tool under View_Components.
        /// Each item uses the tool's Name as both path segment and label and attaches the tool
        /// itself. For example, if the mode is RemoteDebug, a tool with Modes {Default,
        /// RemoteDebug} is listed, but one with only {Default} is not.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_View_Components_DynamicMenuItem = MenuPart.Define(
            () => GlobalContext.Container.GetExportedValues<IToolView>()
                .Where(tool => tool.Modes.Contains(GlobalContext.ModeManager.GetEditingMode()))
                .Select(x => MenuPart.Define(MenuPath.Create(BaseMenuPaths.View_Components, x.Name), x, BaseCommands.ActivateView, x.Name))
                .ToArray(),
            MenuPredicateExtensions.True
        );

        /// <summary>
        /// These three folders are subfolders of Debug; Debug_Mode holds the Start and Stop
        /// Debugging items that follow.
        /// </summary>
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Debug_Editors_MenuFolder = MenuPart.Define(BaseMenuPaths.Debug_Editors, GT._("Debug Editors"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Debug_Last_MenuFolder = MenuPart.Define(BaseMenuPaths.Debug_Last, GT._("Other"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Debug_Mode_MenuFolder = MenuPart.Define(BaseMenuPaths.Debug_Mode, GT._("Mode"), string.Empty, null, true, true);
        /// <summary>
        /// Start is offered only when some context equals EditingModes.Default, and Stop only when
        /// one equals RemoteDebug. With a single Default context only Start qualifies, and with a
        /// single RemoteDebug context only Stop does. The ribbon's Start also accepts BuildDeploy.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_SwitchEditingContextStartDebugMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.Debug_Mode, "StartDebuggingValuesOnly)"), null, BaseCommands.StartDebugging, GT._("_Start Debugging"), GT._("Start Debugging"), "startDebugging",
            PredicateSources.AllContexts.Any(x => x.Equals(EditingModes.Default))
        );
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_SwitchEditingContextStopDebugMenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.Debug_Mode, "StopDebugging"), null, BaseCommands.StopDebugging, GT._("S_top Debugging"), GT._("Stop Debugging"), "stopDebugging",
            PredicateSources.AllContexts.Any(x => x.Equals(EditingModes.RemoteDebug))
        );

        /// <summary>
        /// Help and its Documentation, Support and About subfolders are declared here, but this
        /// class adds no items to them.
        /// </summary>
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Help_MenuFolder = MenuPart.Define(BaseMenuPaths.Help, GT._("_Help"), string.Empty, null, false, false);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Help_Documentation_MenuFolder = MenuPart.Define(BaseMenuPaths.Help_Documentation, GT._("Documentation"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Help_Support_MenuFolder = MenuPart.Define(BaseMenuPaths.Help_Support, GT._("Support"), string.Empty, null, true, true);
        [Menu(MenuType = MenuType.Main)] private static readonly MenuPartDefinition m_Main_Help_About_MenuFolder = MenuPart.Define(BaseMenuPaths.Help_About, GT._("About"), string.Empty, null, true, true);

        /// <summary>
        /// Ribbon groups use the same form as the top-level main folders: label, empty string,
        /// null, false, false.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)] private static readonly MenuPartDefinition m_Ribbon_File_MenuGroup = MenuPart.Define(BaseMenuPaths.RM_File, GT._("File"), string.Empty, null, false, false);
        /// <summary>
        /// New Solution and Open Solution append false, true after the icon name, a flag pair the
        /// other ribbon items leave out. New Solution binds SolutionCommands.NewSolution rather
        /// than a BaseCommands entry.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_NewSolution_MenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.RM_File, "1 New solution"), null, SolutionCommands.NewSolution, GT._("New Solution"), GT._("New Solution."), "newSolution", false, true
        );
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_Open_MenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.RM_File, "2 Open solution"), null, BaseCommands.Open, GT._("Open solution"), GT._("Open solution."), "openSolution", false, true
        );
        /// <summary>
        /// The ribbon's Save, Print, Find, Undo and Redo bind the same commands as their main-menu
        /// entries, so both surfaces drive one command each.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_Save_MenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.RM_File, "6 Save"), null, BaseCommands.Save, GT._("Save"), GT._("Save the whole solution."), "save"
        );
        /// <summary>
        /// Archive is the only ribbon entry here with no main-menu counterpart; it binds
        /// SolutionCommands.Archive.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_Archive_MenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.RM_File, "7 Archive"), null, SolutionCommands.Archive, GT._("Archive"), GT._("Archive the whole solution."), "archive"
        );
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_File_Print_MenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.RM_File, "9 Print"), null, BaseCommands.Print, GT._("Print"), GT._("Select and Print project items."), "print"
        );

        [Menu(MenuType = MenuType.Ribbon)] private static readonly MenuPartDefinition m_Ribbon_Edit_MenuGroup = MenuPart.Define(BaseMenuPaths.RM_Edit, GT._("Edit"), string.Empty, null, false, false);
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_Help_Search = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.RM_Edit, "9 Find"), null, BaseCommands.GlobalSearch, GT._("Find"), GT._("Find in all solution files."), "search"
        );
        /// <summary>
        /// Within RM_Edit the segment texts begin with 9, 10 and 11; as with the main menu, these
        /// prefixes are part of each path.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_Edit_Undo_MenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.RM_Edit, "10 Undo"), null, BaseCommands.Undo, GT._("Undo"), GT._("Undo"), "undo"
        );
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_Edit_Redo_MenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.RM_Edit, "11 Redo"), null, BaseCommands.Redo, GT._("Redo"), GT._("Redo"), "redo"
        );

        /// <summary>
        /// The whole Debug ribbon group requires that no context equals EditingModes.AddressView.
        /// Its Start and Stop items then apply their own mode conditions on top of that.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_Debug_MenuGroup = MenuPart.Define(BaseMenuPaths.RM_Debug, GT._("Debug"), string.Empty, null, false, false,
            PredicateSources.AllContexts.All(x => !x.Equals(EditingModes.AddressView))
        );
        /// <summary>
        /// This Start accepts Default or BuildDeploy, one mode more than the main-menu Start. It
        /// shares the "05" segment prefix with Stop, and their conditions never hold for the same
        /// single context.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_Debug_StartDebugging_MenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.RM_Debug, "05 Start Debugging"), null, BaseCommands.StartDebugging, GT._("Start Debugging"), GT._("Start Debugging solution."), "startDebugging",
            PredicateSources.AllContexts.Any(x => x.Equals(EditingModes.Default) || x.Equals(EditingModes.BuildDeploy))
        );
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_Debug_StopDebugging_MenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.RM_Debug, "05 Stop Debugging"), null, BaseCommands.StopDebugging, GT._("Stop Debugging"), GT._("Stop Debugging solution."), "stopDebugging",
            PredicateSources.AllContexts.Any(x => x.Equals(EditingModes.RemoteDebug))
        );

        /// <summary>
        /// The Help ribbon group is declared with no items in this class.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)] private static readonly MenuPartDefinition m_Ribbon_Help_MenuGroup = MenuPart.Define(BaseMenuPaths.RM_Help, GT._("Help"), string.Empty, null, false, false);

        /// <summary>
        /// The variable-browser counterpart of the console entry hides the same two Edit folders
        /// whenever any context extends VariableBrowser. Because the two are separate definitions,
        /// each predicate hides the folders on its own.
        /// </summary>
        [Menu(MenuType = MenuType.Main)]
        private static readonly MenuPartDefinition m_Main_CutCopy_Properties_HideMenuItem_browser = MenuPart.ModifyHide(
            BaseMenuPaths.Edit_CutCopy, BaseMenuPaths.Edit_Properties,
            browser
        );
    }
}
