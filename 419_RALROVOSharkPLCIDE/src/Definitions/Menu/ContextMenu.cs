/*
 * Declares the IDE's context menu as a set of menu-part definitions. Each is a private static
 * readonly field marked with [Menu(MenuType = MenuType.Bar)], so it is found through the attribute
 * rather than referenced by code. The first half builds the general folders (Cut Copy,
 * Export/Import, Search, Selection, Tree Manipulation, Specific, Help, Properties) and their
 * items. Each item is placed in a folder by a BaseMenuPaths constant or by MenuPath.Create on a
 * folder path. The variable browser half adds three folders of its own, gated on predicates from
 * MenuPredicates, and also drops items into the general Search and Cut Copy folders. A closing
 * ModifyHide entry names general paths together with the AnyVariableBrowser predicate.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using static RALROVO.ApplicationModel.Definitions.Commands.BaseCommands;
using static RALROVO.ApplicationModel.Infrastructure.MenuPredicateExtensions;
using static RALROVO.SharkPLC.IDE.Definitions.Menu.MenuPredicates;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// The class is static, internal and holds only fields, so it is never instantiated. C# runs
    /// its static field initializers, and so the MenuPart.Define calls, in the order the fields
    /// appear.
    /// </summary>
    internal static class ContextMenu
    {
        #region Folders

        /// <summary>
        /// Folders use the compound form of MenuPart.Define: compound is true, expanded is false,
        /// the hint and icon are empty, and there is no command. Children attach by path: the Cut
        /// Copy items use CM_CutCopy_* constants, and Copy Name adds one more child through
        /// MenuPath.Create(BaseMenuPaths.CM_CutCopy, "CopyName").
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_CutCopy_MenuFolder = MenuPart.Define(
            path: BaseMenuPaths.CM_CutCopy,
            name: GT._("Cut Copy"),
            hint: string.Empty,
            icon: string.Empty,
            compound: true,
            expanded: false
        );


        /// <summary>
        /// The folder starts out unavailable (a menu folder none of whose entries shows is hidden),
        /// and the Import and Export entries under it are both blocked by False.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_ImportExport_MenuFolder = MenuPart.Define(
            path: BaseMenuPaths.CM_ExportImport,
            name: GT._("Export/Import"),
            hint: string.Empty,
            icon: string.Empty,
            compound: true,
            expanded: false
        );

        /// <summary>
        /// This folder receives Quick Find through CM_Search_Find. It also receives Find Definition
        /// and Find References from the variable browser section, which build their paths from
        /// CM_Search with MenuPath.Create.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_Search_MenuFolder = MenuPart.Define(
            path: BaseMenuPaths.CM_Search,
            name: GT._("Search"),
            hint: string.Empty,
            icon: string.Empty,
            compound: true,
            expanded: false
        );

        /// <summary>
        /// The folder's only child in this class is Select All.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_Selection_MenuFolder = MenuPart.Define(
            path: BaseMenuPaths.CM_Selection,
            name: GT._("Selection"),
            hint: string.Empty,
            icon: string.Empty,
            compound: true,
            expanded: false
        );

        /// <summary>
        /// This is the only general folder here with a visibility predicate. It tests whether Any
        /// entry from PredicateSources.Contexts satisfies Extends&lt;SolutionDocument&gt;.All.
        /// Collapse All and Expand All define no predicates of their own, so this folder-level test
        /// is the only condition this class puts on them.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_TreeManipulation_MenuFolder = MenuPart.Define(
            path: BaseMenuPaths.CM_TreeManipulation,
            name: GT._("Tree Manipulation"),
            hint: string.Empty,
            icon: string.Empty,
            compound: true,
            expanded: false,
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                PredicateSources.Contexts.Any(Extends<SolutionDocument>.All),
            }
        );

        /// <summary>
        /// No item in this class is defined directly under CM_Specific. The only reference to this
        /// subtree is CM_Specific_Rename in the ModifyHide list at the end.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_Specific_MenuFolder = MenuPart.Define(
            path: BaseMenuPaths.CM_Specific,
            name: GT._("Specific"),
            hint: string.Empty,
            icon: string.Empty,
            compound: true,
            expanded: false
        );

        /// <summary>
        /// The folder holds the single Help item defined further down.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_Help_MenuFolder = MenuPart.Define(
            path: BaseMenuPaths.CM_Help,
            name: GT._("Help"),
            hint: string.Empty,
            icon: string.Empty,
            compound: true,
            expanded: false
        );

        /// <summary>
        /// Unlike the other folders, the Properties folder path itself is listed in the ModifyHide
        /// array, not just one of its children.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_Properties_MenuFolder = MenuPart.Define(
            path: BaseMenuPaths.CM_Properties,
            name: GT._("Properties"),
            hint: string.Empty,
            icon: string.Empty,
            compound: true,
            expanded: false
        );

        #endregion

        #region Items

        /// <summary>
        /// Items use the fuller overload: path, parameter, command, label, hint and iconName. The
        /// parameter is null, so no argument is supplied with the Find command from this
        /// definition.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_FindMenuItem = MenuPart.Define(
            path: BaseMenuPaths.CM_Search_Find,
            parameter: null,
            command: Find,
            name: GT._("Quick Find"),
            hint: string.Empty,
            iconName: "search"
        );

        #region Cut Copy

        /// <summary>
        /// Cut, Copy, Paste and Delete follow one pattern: a null parameter, an empty hint and a
        /// named icon. All four also appear in the ModifyHide array at the end.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_CutMenuItem = MenuPart.Define(
            path: BaseMenuPaths.CM_CutCopy_Cut,
            parameter: null,
            command: Cut,
            name: GT._("Cut"),
            hint: string.Empty,
            iconName: "cut"
        );

        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_CopyMenuItem = MenuPart.Define(
            path: BaseMenuPaths.CM_CutCopy_Copy,
            parameter: null,
            command: Copy,
            name: GT._("Copy"),
            hint: string.Empty,
            iconName: "copy"
        );

        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_PasteMenuItem = MenuPart.Define(
            path: BaseMenuPaths.CM_CutCopy_Paste,
            parameter: null,
            command: Paste,
            name: GT._("Paste"),
            hint: string.Empty,
            iconName: "paste"
        );

        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_DeleteMenuItem = MenuPart.Define(
            path: BaseMenuPaths.CM_CutCopy_Delete,
            parameter: null,
            command: Delete,
            name: GT._("Delete"),
            hint: string.Empty,
            iconName: "delete"
        );

        /// <summary>
        /// Replace uses the short overload with only path, command and label, so no icon or hint is
        /// set here. Its path is also in the ModifyHide array.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_ReplaceMenuItem = MenuPart.Define(
            path: BaseMenuPaths.CM_CutCopy_Replace,
            command: Replace,
            name: GT._("Replace")
        );

        #endregion

        #region Export Import

        /// <summary>
        /// The child key "0 Import" is appended to the folder path with MenuPath.Create instead of
        /// using a predefined constant. The command is fully qualified, so the name resolves to
        /// BaseCommands.Import whatever the other static imports bring into scope.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_ImportMenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.CM_ExportImport, "0 Import"),
            command: RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Import,
            name: GT._("Import"),
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                False,
            }
        );

        /// <summary>
        /// Export mirrors Import with the child key "1 Export". The two keys differ in their
        /// leading digit and their word.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_ExportMenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.CM_ExportImport, "1 Export"),
            command: RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Export,
            name: GT._("Export"),
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                False,
            }
        );

        #endregion

        #region Help

        /// <summary>
        /// The Help command is fully qualified in the same way as Import and Export. It keeps the
        /// null parameter and the "help" icon of the fuller overload.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_HelpMenuItem = MenuPart.Define(
            path: BaseMenuPaths.CM_Help_Help,
            parameter: null,
            command: RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Help,
            name: GT._("Help"),
            hint: string.Empty,
            iconName: "help"
        );

        #endregion

        #region Properties

        /// <summary>
        /// This item sits at CM_Properties_Properties inside the Properties folder, and the
        /// ModifyHide list names that folder as a whole.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_PropertiesMenuItem = MenuPart.Define(
            path: BaseMenuPaths.CM_Properties_Properties,
                command: Properties,
                name: GT._("Properties")
        );

        #endregion

        #region Selection

        /// <summary>
        /// Select All, Collapse All and Expand All all use the short overload, so none of them gets
        /// an icon or hint from this class.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_SelectAllMenuItem = MenuPart.Define(
            path: BaseMenuPaths.CM_Selection_SelectAll,
                command: SelectAll,
                name: GT._("Select All")
        );

        #endregion

        #region Tree Manipulation

        /// <summary>
        /// The two tree items differ only in path, command and label. Their visibility rests on the
        /// Tree Manipulation folder predicate.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_CollapseAll = MenuPart.Define(
            path: BaseMenuPaths.CM_TreeManipulation_CollapseAll,
                command: CollapseAll,
                name: GT._("Collapse All")
        );

        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_ExpandAll = MenuPart.Define(
            path: BaseMenuPaths.CM_TreeManipulation_ExpandAll,
                command: ExpandAll,
                name: GT._("Expand All")
        );

        #endregion

        #endregion

        #region Variable Browser

        #region Folders

        /// <summary>
        /// The variable browser folders use VariableBrowserMenuPaths rather than BaseMenuPaths, and
        /// each is gated on AnyVariableBrowser. Most items inside them are gated on
        /// AnyVariableModelAndVariableBrowser instead, so a folder and its items are checked by
        /// different predicates. This folder's label and path are separate from the general
        /// Export/Import folder.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_Export_MenuFolder = MenuPart.Define(
            path: VariableBrowserMenuPaths.CM_Export,
            name: GT._("Export / Import"),
            hint: string.Empty,
            icon: string.Empty,
            compound: true,
            expanded: false,
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableBrowser,
            }
        );

        /// <summary>
        /// Filter Presets holds Show Generated and Hide Generated, both taken from
        /// VariableBrowserCommands.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_FilterPresets_MenuFolder = MenuPart.Define(
            path: VariableBrowserMenuPaths.CM_FilterPresets,
            name: GT._("Filter Presets"),
            hint: string.Empty,
            icon: string.Empty,
            compound: true,
            expanded: false,
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableBrowser,
            }
        );

        /// <summary>
        /// History holds Track Value and Show Tracked Values under the child keys "TrackValue" and
        /// "ShowTrackedValues".
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_History_MenuFolder = MenuPart.Define(
            path: VariableBrowserMenuPaths.CM_History,
            name: GT._("History"),
            hint: string.Empty,
            icon: string.Empty,
            compound: true,
            expanded: false,
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableBrowser,
            }
        );

        #endregion

        #region Items

        /// <summary>
        /// Export Selected and Export All take their commands from BaseCommands, not
        /// VariableBrowserCommands. They are placed under the variable browser export folder
        /// through the bare child keys "ExportSelected" and "ExportAll".
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_ExportSelectedMenuItem = MenuPart.Define(
            path: MenuPath.Create(VariableBrowserMenuPaths.CM_Export, "ExportSelected"),
            command: RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.ExportSelected,
            name: GT._("Export Selected"),
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableModelAndVariableBrowser,
            }
        );

        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_ExportAllMenuItem = MenuPart.Define(
            path: MenuPath.Create(VariableBrowserMenuPaths.CM_Export, "ExportAll"),
            command: RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.ExportAll,
            name: GT._("Export All"),
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableModelAndVariableBrowser,
            }
        );

        /// <summary>
        /// Show Generated and Hide Generated are separate items with their own commands and the
        /// same predicate. Nothing in these definitions shows one in place of the other.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_ShowGeneratedMenuItem = MenuPart.Define(
            path: MenuPath.Create(VariableBrowserMenuPaths.CM_FilterPresets, "ShowGenerated"),
            command: VariableBrowserCommands.ShowGenerated,
            name: GT._("Show Generated"),
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableModelAndVariableBrowser,
            }
        );

        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_HideGeneratedMenuItem = MenuPart.Define(
            path: MenuPath.Create(VariableBrowserMenuPaths.CM_FilterPresets, "HideGenerated"),
            command: VariableBrowserCommands.HideGenerated,
            name: GT._("Hide Generated"),
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableModelAndVariableBrowser,
            }
        );

        /// <summary>
        /// This item goes into the general Search folder. The &amp; operator joins
        /// AnyVariableModelAndVariableBrowser and SingleVariableModel into a single array element.
        /// Its condition therefore differs from the export, filter and history items only by the
        /// added SingleVariableModel term.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_FindDefinitionMenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.CM_Search, "FindDefinition"),
            command: VariableBrowserCommands.FindDefinition,
            name: GT._("Find Definition"),
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableModelAndVariableBrowser &
                SingleVariableModel,
            }
        );

        /// <summary>
        /// The predicate is the same combined one as Find Definition, with the child key
        /// "FindReferences" and the command VariableBrowserCommands.FindReference.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_FindReferenceMenuItem = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.CM_Search, "FindReferences"),
            command: VariableBrowserCommands.FindReference,
            name: GT._("Find References"),
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableModelAndVariableBrowser &
                SingleVariableModel,
            }
        );

        /// <summary>
        /// Track Value uses the same predicate as the export and filter-preset items.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_TrackValueMenuItem = MenuPart.Define(
            path: MenuPath.Create(VariableBrowserMenuPaths.CM_History, "TrackValue"),
            command: VariableBrowserCommands.TrackValue,
            name: GT._("Track Value"),
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableModelAndVariableBrowser,
            }
        );

        /// <summary>
        /// Show Tracked Values is the second History child and has the same predicate as Track
        /// Value.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_ShowTrackedValuesMenuItem = MenuPart.Define(
            path: MenuPath.Create(VariableBrowserMenuPaths.CM_History, "ShowTrackedValues"),
            command: VariableBrowserCommands.ShowTrackedValues,
            name: GT._("Show Tracked Values"),
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableModelAndVariableBrowser,
            }
        );

        /// <summary>
        /// Copy Name joins the general Cut Copy folder. Unlike the other variable browser items, it
        /// is gated only on AnyVariableBrowser, the predicate the variable browser folders use.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_CopyName = MenuPart.Define(
            path: MenuPath.Create(BaseMenuPaths.CM_CutCopy, "CopyName"),
            command: VariableBrowserCommands.CopyName,
            name: GT._("Copy Name"),
            visibilityPredicates: new MenuEnumerablePredicate[]
            {
                AnyVariableBrowser,
            }
        );

        #endregion

        #endregion

        #region Modifications

        /// <summary>
        /// MenuPart.ModifyHide receives one object array that mixes BaseMenuPaths entries with the
        /// AnyVariableBrowser predicate. The paths are the five Cut Copy items, the Properties
        /// folder and CM_Specific_Rename. Cut, Copy, Paste, Delete and Replace define no visibility
        /// predicates themselves, so apart from their own definitions this is the only entry in
        /// this class that refers to them.
        /// </summary>
        [Menu(MenuType = MenuType.Bar)]
        private static readonly MenuPartDefinition m_Context_CutCopy_Properties_Help_Specific_HideMenuItem = MenuPart.ModifyHide(
            new object[]
            {
                BaseMenuPaths.CM_CutCopy_Delete,
                BaseMenuPaths.CM_CutCopy_Paste,
                BaseMenuPaths.CM_CutCopy_Cut,
                BaseMenuPaths.CM_CutCopy_Copy,
                BaseMenuPaths.CM_CutCopy_Replace,
                BaseMenuPaths.CM_Properties,
                BaseMenuPaths.CM_Specific_Rename,
                AnyVariableBrowser,
            }
        );

        #endregion
    }
}
