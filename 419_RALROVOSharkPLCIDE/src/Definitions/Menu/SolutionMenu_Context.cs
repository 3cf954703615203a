/*
 * Declares the context-menu entries for solution items as static fields marked with the Menu
 * attribute of type Context, so each field is pure data. MenuPart.Define adds a new item or folder
 * at a menu path, bound to a command and a predicate over the current contexts.
 * MenuPart.ModifyShow and ModifyHide change the visibility of paths that already exist. Several
 * entries share paths and build on each other. The Add folder and Import/Export items are defined
 * or shown in one entry and hidden in another, so changing a path constant affects every entry
 * that names it.
 */
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    static partial class SolutionMenu
    {
        #region Context menu

        /// <summary>
        /// Add folder whose own predicate is the constant False; it becomes visible only through
        /// the ModifyShow entry for the same CM_Add path, and the deploy hide list below also names
        /// this path.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_Add_MenuFolder =
            MenuPart.Define(
                SolutionMenuPaths.CM_Add,
                GT._("Add"), string.Empty,
                null,
                true,
                false,
                MenuPredicateExtensions.False
            );

        /// <summary>
        /// Unlike most items here, this one passes null before the command, and its predicate is
        /// built directly from Contexts.Any over the IsItem.Channel flag rather than a
        /// MenuPredicates value.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddLibDevPopUp =
            MenuPart.Define(
                SolutionMenuPaths.AddLibDevPopUp,
                null,
                SolutionItemCommands.AddLibraryDevice,
                GT._("Add Library Device"),
                PredicateSources.Contexts.Any(IsItem.Channel)
            );

        /// <summary>
        /// Save Solution reuses the generic BaseCommands.Save under the CM_Specific group and uses
        /// AllSolutionDocuments, while the hide entries below use AnySolutionDocument.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_SaveAllMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "SaveSolution"),
                BaseCommands.Save,
                GT._("Save Solution"), MenuPredicates.AllSolutionDocuments
            );

        /// <summary>
        /// For solution documents, the four standard cut/copy entries are hidden one path at a
        /// time; configurations later get Deep Copy and Shallow Copy under the same CM_CutCopy
        /// group instead.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_CutCopy_HideMenuItem =
            MenuPart.ModifyHide(
                BaseMenuPaths.CM_CutCopy_Copy,
                BaseMenuPaths.CM_CutCopy_Replace,
                BaseMenuPaths.CM_CutCopy_Delete,
                BaseMenuPaths.CM_CutCopy_Cut,
                MenuPredicates.AnySolutionDocument
            );

        /// <summary>
        /// Same AnySolutionDocument predicate as the cut/copy hide, applied to the Search group.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_Search_HideMenuItem =
            MenuPart.ModifyHide(
                BaseMenuPaths.CM_Search,
                MenuPredicates.AnySolutionDocument
            );

        /// <summary>
        /// Same AnySolutionDocument predicate, applied to the Selection group.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_Selection_HideMenuItem =
            MenuPart.ModifyHide(
                BaseMenuPaths.CM_Selection,
                MenuPredicates.AnySolutionDocument
            );

        /// <summary>
        /// The two predicates are joined with |, so a property-grid context or a dialog context is
        /// enough to hide all six groups listed, including Specific and ExportImport.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_CutCopy_Properties_Search_Selection_Specific_HideMenuItem_2 =
            MenuPart.ModifyHide(
                BaseMenuPaths.CM_Properties,
                BaseMenuPaths.CM_CutCopy,
                BaseMenuPaths.CM_Search,
                BaseMenuPaths.CM_Selection,
                BaseMenuPaths.CM_Specific,
                BaseMenuPaths.CM_ExportImport,

                MenuPredicates.AnyPropertyGrid | MenuPredicates.AnyDialog);

        /// <summary>
        /// The &amp; requires both conditions. At least one code unit must be present, and every
        /// context must pass IsLibraryItemPredicate, so a selection that mixes a library code unit
        /// with a code unit from a non-library project fails.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_CreateVersionMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "CreateVersion"),
                SolutionItemCommands.CreateVersion,
                GT._("Create version"),
                MenuPredicates.AnyCodeUnit & PredicateSources.Contexts.All(IsLibraryItemPredicate)
            );

        /// <summary>
        /// Add Program, Add Function Block, Add Function, Add Directory and Add Existing all use
        /// AnyProjectOrDirectory, the same predicate that shows the CM_Add folder. A new entry
        /// under CM_Add needs that predicate too, or it can appear while its folder is hidden.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddProgramMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_AddProgram,
                SolutionItemCommands.AddProgram,
                GT._("Add Program"),
                MenuPredicates.AnyProjectOrDirectory
            );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddFunctionBlockMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_AddFunctionBlock,
                SolutionItemCommands.AddFunctionBlock,
                GT._("Add Function Block"),
                MenuPredicates.AnyProjectOrDirectory
            );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddFunctionMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_AddFunction,
                SolutionItemCommands.AddFunction,
                GT._("Add Function"),
                MenuPredicates.AnyProjectOrDirectory
            );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddDirectoryMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_AddDirectory,
                SolutionItemCommands.AddDirectory,
                GT._("Add Directory"), MenuPredicates.AnyProjectOrDirectory
            );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddExistingMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_AddExisting,
                SolutionItemCommands.AddExisting,
                GT._("Add Existing"),
                MenuPredicates.AnyProjectOrDirectory
            );

        /// <summary>
        /// Counterpart of the Add folder's False predicate. This is what makes CM_Add appear for
        /// project and directory contexts.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddShowMenuItem =
            MenuPart.ModifyShow(
                SolutionMenuPaths.CM_Add,
                MenuPredicates.AnyProjectOrDirectory
            );

        /// <summary>
        /// Add Controller, Add Terminal and Add Data Source share the AnyDeploy predicate and sit
        /// directly in CM_Specific with unprefixed path names.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddControllerMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "AddController"),
                SolutionItemCommands.AddController,
                GT._("Add Controller"),
                MenuPredicates.AnyDeploy
            );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddTerminalMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "AddTerminal"),
                SolutionItemCommands.AddTerminal,
                GT._("Add Terminal"),
                MenuPredicates.AnyDeploy
            );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddDataSourceMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "AddDataSource"),
                SolutionItemCommands.AddDataSource,
                GT._("Add Data Source"),
                MenuPredicates.AnyDeploy
            );

        /// <summary>
        /// For deploy contexts this hides the Add folder, Build/Deploy, Search, Properties and
        /// Selection, both as groups and as individual items. It also hides the Rename path that is
        /// defined further down for any Item.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_Deploy_HideMenuItem =
            MenuPart.ModifyHide(
                SolutionMenuPaths.CM_Add,
                SolutionMenuPaths.CM_BuildDeploy,
                BaseMenuPaths.CM_Search,
                BaseMenuPaths.CM_Search_Find,
                BaseMenuPaths.CM_Search_Search,
                BaseMenuPaths.CM_Properties,
                BaseMenuPaths.CM_Properties_Properties,
                BaseMenuPaths.CM_Selection,
                BaseMenuPaths.CM_Selection_SelectAll,
                BaseMenuPaths.CM_Specific_Rename,
                MenuPredicates.AnyDeploy
            );

        /// <summary>
        /// The "011 " prefix is also used by Add Terminal Channel and Assign Device. Those three
        /// are told apart only by their predicates: controller, terminal and terminal channel.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddChannelMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "011 AddChannel"),
                SolutionItemCommands.AddChannel,
                GT._("Add Channel"),
                MenuPredicates.AnyController
            );

        /// <summary>
        /// PLC Operation folder, built with the same argument pattern as the Add folder but
        /// carrying its own AnyController predicate, so it needs no separate show entry.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_PlcOperation_MenuFolder =
            MenuPart.Define(
                BaseMenuPaths.CM_Specific_PlcOperation,
                GT._("PLC Operation"), "",
                null,
                true,
                false,
                MenuPredicates.AnyController
            );

        /// <summary>
        /// For controllers this shows the ExportImport group with the "0 Import" and "1 Import"
        /// paths; the channel entry further down shows "0 Import" and "1 Export" instead.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_ExportIntoControllerChannelMenuItem =
            MenuPart.ModifyShow(
                BaseMenuPaths.CM_ExportImport,
                MenuPath.Create(BaseMenuPaths.CM_ExportImport, "0 Import"),
                MenuPath.Create(BaseMenuPaths.CM_ExportImport, "1 Import"),
                MenuPredicates.AnyController
            );

        /// <summary>
        /// Terminal counterpart of Add Channel, placed in the same "011 " slot of CM_Specific.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddTerminalChannelMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "011 AddTerminalChannel"),
                SolutionItemCommands.AddTerminalChannel,
                GT._("Add Terminal Channel"),
                MenuPredicates.AnyTerminal
            );

        /// <summary>
        /// Terminal Operation folder, built like the PLC Operation folder but under the
        /// CM_Specific_TermnalOperation path and the AnyTerminal predicate.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_TerminalOperation_MenuFolder =
            MenuPart.Define(
                BaseMenuPaths.CM_Specific_TermnalOperation,
                GT._("Terminal Operation"), "",
                null,
                true,
                false,
                MenuPredicates.AnyTerminal
            );

        /// <summary>
        /// The label reads Assign Device, the command is AddTerminalAssignedDevice, and the item is
        /// shown only for terminal-channel contexts.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddControllerReferenceMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "011 AssignDeviceToTerminal"),
                SolutionItemCommands.AddTerminalAssignedDevice,
                GT._("Assign Device"),
                MenuPredicates.AnyTerminalChannel
            );

        /// <summary>
        /// Gated by MenuPredicates.AnySavedVariablnorvaTia, while the Show entry after it uses
        /// AnySavedVariablesCollection; the two items therefore depend on different predicates.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddSaveVariableCollectionMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "012 AddSaveVariableCollection"),
                SolutionItemCommands.AddSavedVariablesCollectionCommand,
                GT._("Add Variable Collection"),
                MenuPredicates.AnySavedVariablnorvaTia
            );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_ShowSaveVariableCollectionMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "013 ShowSaveVariableCollection"),
                SolutionItemCommands.ShowSavedVariablesCommand,
                GT._("Show Variable Collection"),
                MenuPredicates.AnySavedVariablesCollection
            );

        /// <summary>
        /// Every configuration entry (Add Child Profile, the two copy variants, the plain Copy hide
        /// and Set Active) keys on AnyConfiguration, so they appear and disappear together.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddConfigurationMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "AddChildConfiguration"),
                SolutionItemCommands.AddConfiguration,
                GT._("Add Child Profile"),
                MenuPredicates.AnyConfiguration
            );

        /// <summary>
        /// Deep Copy and Shallow Copy sit inside the standard CM_CutCopy group, next to the Copy
        /// item that the following entry hides for configurations.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_CopyDeepMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_CutCopy, "CopyDeep"),
                BaseCommands.CopyDeep,
                GT._("Deep Copy"),
                MenuPredicates.AnyConfiguration
            );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_CopyShallowMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_CutCopy, "CopyShallow"),
                BaseCommands.CopyShallow,
                GT._("Shallow Copy"),
                MenuPredicates.AnyConfiguration
            );

        /// <summary>
        /// This hide builds the path with MenuPath.Create from CM_CutCopy and "Copy", rather than
        /// using a BaseMenuPaths constant.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_CutCopy_HideMenuItem_2 =
            MenuPart.ModifyHide(
                MenuPath.Create(BaseMenuPaths.CM_CutCopy, "Copy"), MenuPredicates.AnyConfiguration);

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_SetActiveConfigurationMenuItem =
            MenuPart.Define(
                MenuPath.Create(BaseMenuPaths.CM_Specific, "SetActive"),
                SolutionItemCommands.SetActiveConfiguration,
                GT._("Set Active"),
                MenuPredicates.AnyConfiguration
            );

        /// <summary>
        /// Add Device is placed at the SolutionMenuPaths.CM_AddDevice path and appears only for
        /// channel contexts.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddDeviceMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_AddDevice,
                SolutionItemCommands.AddDevice,
                GT._("Add Device"),
                MenuPredicates.AnyChannel
            );

        /// <summary>
        /// For channels this shows the ExportImport group with "0 Import" and "1 Export"; compare
        /// the controller entry above, which names "1 Import".
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_ExportChannelMenuItem =
            MenuPart.ModifyShow(
                BaseMenuPaths.CM_ExportImport,
                MenuPath.Create(BaseMenuPaths.CM_ExportImport, "0 Import"),
                MenuPath.Create(BaseMenuPaths.CM_ExportImport, "1 Export"),
                MenuPredicates.AnyChannel
            );

        /// <summary>
        /// Add Data Point and Add Group both carry the constant False predicate, so nothing in
        /// their own definitions enables them.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddDataPointMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_AddDataPoint,
                SolutionItemCommands.AddDataPoint,
                GT._("Add Data Point"),
                MenuPredicateExtensions.False
            );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AddGroupMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_AddGroup,
                SolutionItemCommands.AddGroup,
                GT._("Add Group"),
                MenuPredicateExtensions.False
            );

        /// <summary>
        /// Make Custom and Update from HW library both require AnyUserDevice; Make Library uses
        /// AnyLibraryDevice.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_MakeCustomMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_MakeCustom,
                SolutionItemCommands.MakeCustom,
                GT._("Make Custom"),
                MenuPredicates.AnyUserDevice
            );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_UpdateFromLibraryMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_UpdateFromLibrary,
                SolutionItemCommands.UpdateFromLibrary,
                GT._("Update from HW library"),
                MenuPredicates.AnyUserDevice
            );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_MakeLibraryMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_MakeLibrary,
                SolutionItemCommands.MakeLibrary,
                GT._("Make Library"),
                MenuPredicates.AnyLibraryDevice
            );

        /// <summary>
        /// The IsItem flags are joined with | inside Contexts.Any, so a single device or channel
        /// anywhere in the selection is enough.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_ExportItemMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_ExportItem,
                SolutionItemCommands.ExportItem,
                GT._("Export Item"),
                PredicateSources.Contexts.Any(IsItem.Device | IsItem.Channel)
            );

        /// <summary>
        /// Open Editor uses AnyOpenEditorItem rather than a type-specific predicate.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_OpenEditorMenuItem =
            MenuPart.Define(
                SolutionMenuPaths.CM_OpenEditor,
                SolutionItemCommands.OpenEditor,
                GT._("Open Editor"),
                MenuPredicates.AnyOpenEditorItem
            );

        /// <summary>
        /// Rename applies only when every context is an Item, checked through the fully qualified
        /// ApplicationModel.Infrastructure.Extends&lt;Item&gt;.All.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_RenameItemMenuItem =
            MenuPart.Define(
                BaseMenuPaths.CM_Specific_Rename,
                BaseCommands.RenameItem,
                GT._("Rename"),
                PredicateSources.Contexts.All(ApplicationModel.Infrastructure.Extends<Item>.All)
            );

        /// <summary>
        /// The Build/Deploy group is also hidden for deploy contexts by the larger hide list above;
        /// this entry adds the HideAtBuild condition.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_BuildDeploy_HideMenuItem =
            MenuPart.ModifyHide(
                SolutionMenuPaths.CM_BuildDeploy,
                MenuPredicates.HideAtBuild
            );

        #endregion Context menu
    }
}
