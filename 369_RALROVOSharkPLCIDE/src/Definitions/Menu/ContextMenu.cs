/*
 * Declares the FBD editor's context-menu entries as static MenuPartDefinition fields tagged with
 * the Menu attribute. Each field binds a menu path, a command and predicates that gate it. Box
 * entries require the FBD predicate without the ladder predicate, while the variable folders
 * require both, so those two groups never show together. Three entries are lambdas that build
 * their child items from current state when invoked: the static RecentlyAddedBoxes and
 * RecentlyAddedVariables lists, filled elsewhere, and the recent locals of the single FbdGraph
 * found in the global IContext lookup. Those dynamic items share GetMenuLabel for their text and
 * CreateMenuContentMetadata for a 'menucontent' metadata entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.Dialog.Model;
using GT = RALROVO.Core.Gettext.GT;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.Core.Text.Parser;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    internal static class ContextMenu
    {
        /// <summary>
        /// Builds a tab-separated label from the name padded to 50 characters, the type display
        /// name padded to 20, and the kind in brackets, then doubles every underscore. For example,
        /// a field my_in of type INT and kind Input gives 'my__in' plus 45 spaces, a tab, 'INT'
        /// plus 17 spaces, a tab and '[Input]'. Doubling happens after padding, so each underscore
        /// widens its column by one, and PadRight never shortens a name longer than 50.
        /// </summary>
        private static String GetMenuLabel(FieldDefinition def)
        {
            var label1 = def.Name;
            var label2 = def.Type.GetFullDisplayName();
            var label3 = String.Format("[{0}]", def.Kind.ToString());
            return String.Format("{0}\t{1}\t{2}", label1.PadRight(50), label2.PadRight(20), label3).Replace("_", "__");
        }

        /// <summary>
        /// Two-column form for references: the full display name padded to 50, a tab, then the
        /// module name, with underscores doubled in the same way. The recent box and recent
        /// variable items pass their library references here.
        /// </summary>
        private static String GetMenuLabel(DeferredReference def)
        {
            var label1 = def.GetFullDisplayName();
            var label2 = def.GetModuleName();
            return String.Format("{0}\t{1}", label1.PadRight(50), label2).Replace("_", "__");
        }

        /// <summary>
        /// Wraps the field in a FieldDefinitionLabel under the single key 'menucontent'. Each
        /// recent-local item attaches this through WithMetadata, next to its plain-text label from
        /// GetMenuLabel.
        /// </summary>
        private static Dictionary<string, object> CreateMenuContentMetadata(FieldDefinition fieldDef)
        {
            return new Dictionary<string, object>(1)
            {
                ["menucontent"] = new FieldDefinitionLabel(fieldDef)
            };
        }

        /// <summary>
        /// Same single-entry metadata, used by the recent box and recent variable items.
        /// </summary>
        private static Dictionary<string, object> CreateMenuContentMetadata(DeferredReference deferredRef)
        {
            return new Dictionary<string, object>(1)
            {
                ["menucontent"] = new DeferredReferenceLabel(deferredRef)
            };
        }

        #region Cutting and copying

        /// <summary>
        /// Sits in the cut/copy group but is offered only when the node predicate holds. It issues
        /// the generic ReplaceAll command.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_ReplaceAll_MenuItem = MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.CM_CutCopy, new[] { "ReplaceAllInFbd" }),
                       supportedCommand: BaseCommands.ReplaceAll,
                       label: GT._("Replace all (in schema)"),
                       predicates: new[] { FbdEditorMenuPredicates.PredicateNode });

        /// <summary>
        /// Shared zero-length result that the recent-locals provider returns when it cannot pick a
        /// single graph, so that folder gets no child items.
        /// </summary>
        private static readonly MenuPartDefinition[] m_EmptyDefinitions = new MenuPartDefinition[0];
        #endregion

        #region Local Variables

        #region AddBox

        /// <summary>
        /// Static, mutable list that the recent-box provider reads each time it builds items. Only
        /// entries with IsResolved set become items, and no de-duplication happens here, so the
        /// code that fills the list decides order and repeats.
        /// </summary>
        internal static readonly List<LibraryElementReference> RecentlyAddedBoxes = new List<LibraryElementReference>();

        /// <summary>
        /// Holds the Add Library Box command and the Recently Added subfolder. It is visible in the
        /// FBD context only when the ladder predicate does not hold.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_Specific_AddLibraryBox_MenuFolder = MenuPart.Define(
                                 FbdEditorMenuPaths.CM_AddLibraryBoxFolder,
                                 GT._("Add Library Box"),
                                 String.Empty, null, true, false
                                 , visibilityPredicates: new[] { FbdEditorMenuPredicates.Predicate & !FbdEditorMenuPredicates.PredicateLadder });

        /// <summary>
        /// Placed inside the library box folder and gated by the same non-ladder condition as that
        /// folder.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddBoxMenuItem = MenuPart.Define(MenuPath.Create(FbdEditorMenuPaths.CM_AddLibraryBoxFolder, new[] { "0Add" }),
                        supportedCommand: FbdEditorCommands.AddBox,
                        label: GT._("Add Library Box"),
                        predicates: new[] { FbdEditorMenuPredicates.Predicate & !FbdEditorMenuPredicates.PredicateLadder });

        /// <summary>
        /// Its path nests inside the library box folder, and m_Context_AddItemDynamicMenuItem
        /// supplies its child items.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddBox_Recent_MenuFolder = MenuPart.Define(
                        FbdEditorMenuPaths.CM_AddRecentBoxFolder,
                                  GT._("Add Recently Added"),
                                  String.Empty, null, true, true
                                  , visibilityPredicates: new[] { FbdEditorMenuPredicates.Predicate & !FbdEditorMenuPredicates.PredicateLadder });
        #endregion

        #region AddVariable
        
        /// <summary>
        /// Counterpart of RecentlyAddedBoxes for variables. It is read only by the recent-variable
        /// provider, whose items appear only when the ladder predicate holds.
        /// </summary>
        internal static readonly List<LibraryElementReference> RecentlyAddedVariables = new List<LibraryElementReference>();

        /// <summary>
        /// Ladder-only folder that houses the insert, create and recent-variable entries.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_Specific_GlobalVariables_MenuFolder = MenuPart.Define(
                                 BaseMenuPaths.CM_Specific_GlobalVariables,
                                 GT._("Global Variables"),
                                 String.Empty, null, true, false
                                 , visibilityPredicates: new[] { FbdEditorMenuPredicates.Predicate & FbdEditorMenuPredicates.PredicateLadder });

        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddVariableMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific_GlobalVariables, new[] { "0 Insert Existing Variable" }),
                        supportedCommand: FbdEditorCommands.AddVariable,
                        label: GT._("Insert Existing Variable"),
                        imageName: String.Empty,
                        identifier: "addExistingVariable",
                        predicates: new[] { FbdEditorMenuPredicates.Predicate & FbdEditorMenuPredicates.PredicateLadder });

        /// <summary>
        /// Unlike its siblings, this item is gated by a deferred reference or a code-unit document
        /// being in context, not by the FBD predicates. It still sits inside the Global Variables
        /// folder, whose own visibility requires the FBD and ladder predicates.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_Refactor_CreateGlobalVariable_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific_GlobalVariables, new[] { "1 Create New Variable" }),
                        supportedCommand: FbdEditorCommands.CreateGlobal,
                        label: GT._("Create New Variable"),
                        imageName: String.Empty,
                        identifier: "addGlobalVariable",
                        predicates: new[] { RefactorMenuPredicates.PredicateDeferredReference | RefactorMenuPredicates.PredicateCodeUnitDocument });

        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddVariable_Recent_MenuFolder = MenuPart.Define(
                                  FbdEditorMenuPaths.CM_AddRecentVarFolder,
                                  GT._("Add Recently Added"),
                                  String.Empty, null, true, true
                                  , visibilityPredicates: new[] { FbdEditorMenuPredicates.Predicate & FbdEditorMenuPredicates.PredicateLadder });
        #endregion


        #region AddLocalItem

        /// <summary>
        /// Ladder-only Variables folder; the New Stuff and Add Existing Stuff folders are created
        /// under its path.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_Specific_AddLocalStuff_MenuFolder = MenuPart.Define(
                         BaseMenuPaths.CM_Specific_Variables,
                         GT._("Variables"),
                        String.Empty, null, true, false
                        , visibilityPredicates: new[] { FbdEditorMenuPredicates.Predicate & FbdEditorMenuPredicates.PredicateLadder });
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddNew_RootMenuFolder = MenuPart.Define(
                                FbdEditorMenuPaths.CM_AddNewFolder,
                                GT._("New Stuff"),
                                String.Empty, null, true, true
                                , visibilityPredicates: new[] { FbdEditorMenuPredicates.Predicate & FbdEditorMenuPredicates.PredicateLadder });

        /// <summary>
        /// Input creation is blocked when the right-side ladder predicate holds, and the next item,
        /// output creation, is blocked when the left-side one holds. When neither side predicate
        /// holds, both are offered.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddItemInputMenuItem = MenuPart.Define(
                                 MenuPath.Create(FbdEditorMenuPaths.CM_AddNewFolder, new[] { "1CreateInput" }),
                                 supportedCommand: FbdEditorCommands.CreateInput,
                                 label: GT._("Create Input"),
                                 imageName: String.Empty,
                                 identifier: "addInput",
                                 predicates: new[] { FbdEditorMenuPredicates.Predicate & !FbdEditorMenuPredicates.PredicateLadderRight & FbdEditorMenuPredicates.PredicateLadder }
                                 );

        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddItemOutputMenuItem = MenuPart.Define(
                                 MenuPath.Create(FbdEditorMenuPaths.CM_AddNewFolder, new[] { "2CreateOutput" }),
                                 supportedCommand: FbdEditorCommands.CreateOutput,
                                 label: GT._("Create Output"),
                                 imageName: String.Empty,
                                 identifier: "addOutput",
                                 predicates: new[] { FbdEditorMenuPredicates.Predicate & !FbdEditorMenuPredicates.PredicateLadderLeft & FbdEditorMenuPredicates.PredicateLadder }
                                 );

        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddItemLocalMenuItem = MenuPart.Define(
                                 MenuPath.Create(FbdEditorMenuPaths.CM_AddNewFolder, new[] { "3CreateLocal" }),
                                 supportedCommand: FbdEditorCommands.AddLocalVariable,
                                 label: GT._("Create Local"),
                                 imageName: String.Empty,
                                 identifier: "addLocal",
                                 predicates: new[] { FbdEditorMenuPredicates.Predicate & FbdEditorMenuPredicates.PredicateLadder }
                                 );
        /// <summary>
        /// The two Insert Existing Variable items share label, command and identifier. They differ
        /// only in path key, meta kind and side predicate: this one passes
        /// LocalDefinitionKind.Input and needs the left side, and the next passes Output and needs
        /// the right side. The '_Left' and '_Right' keys give them distinct paths.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddExistingLocalVariableMenuItem = MenuPart.Define(
                         MenuPath.Create(FbdEditorMenuPaths.CM_AddNewFolder, new[] { "4Insert Existing Variable_Left" }),
                         meta: LocalDefinitionKind.Input,
                         supportedCommand: FbdEditorCommands.AddExistingLocalVariable,
                         label: GT._("Insert Existing Variable"),
                        imageName: String.Empty,
                        identifier: "addExistingVariable",
                        predicates: new[] { FbdEditorMenuPredicates.Predicate & FbdEditorMenuPredicates.PredicateLadderLeft & FbdEditorMenuPredicates.PredicateLadder });
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddExistingLocalVariableMenuItem2 = MenuPart.Define(
                         MenuPath.Create(FbdEditorMenuPaths.CM_AddNewFolder, new[] { "4Insert Existing Variable_Right" }),
                         meta: LocalDefinitionKind.Output,
                         supportedCommand: FbdEditorCommands.AddExistingLocalVariable,
                         label: GT._("Insert Existing Variable"),
                        imageName: String.Empty,
                        identifier: "addExistingVariable",
                        predicates: new[]
                        {
                        FbdEditorMenuPredicates.Predicate & FbdEditorMenuPredicates.PredicateLadderRight  & FbdEditorMenuPredicates.PredicateLadder
                        });

        /// <summary>
        /// Ladder-only folder whose children come from the recent-locals provider below.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddExisting_RootMenuFolder = MenuPart.Define(
                                 FbdEditorMenuPaths.CM_AddExistingFolder,
                                 GT._("Add Existing Stuff"),
                                 String.Empty, null, true, true
                                 , visibilityPredicates: new[] { FbdEditorMenuPredicates.Predicate & FbdEditorMenuPredicates.PredicateLadder });

        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddRecentLocal = MenuPart.Define(
                                  () =>
                                  {
                                      // Collects every object registered under 'IContext' and
                                      // keeps only the FbdGraph instances.
                                      var graph = GlobalContext.LookupManager.GlobalLookup["IContext"].OfType<FbdGraph>().ToArray();
                                      // With no graph, or more than one, there is no single source
                                      // of recent locals, so the shared empty array is returned.
                                      if (graph.Length != 1)
                                          return m_EmptyDefinitions;
                                      // Recent locals pass through the field selector dialog's
                                      // comparer before becoming items, so entries it treats as
                                      // equal yield one menu item.
                                      return graph[0].GetRecentlyAddedLocals().Distinct(FbdFieldSelectorDialog.FieldDefinitionNameKindComparer).Select(def =>
                                      {
                                          // The path key joins the name, the escaped type name and
                                          // the module name; for example, x, INT and Std give
                                          // 'xINTStd'. The FieldDefinition itself is the meta
                                          // handed to AddItem. Input-kind locals also need the
                                          // left-ladder predicate, and every other kind uses the
                                          // always-true predicate.
                                          return MenuPart.Define(MenuPath.Create(FbdEditorMenuPaths.CM_AddExistingFolder, new[] { def.Name + def.Type.FullNameEscaped + def.Type.ModuleName }),
                                                                           meta: def,
                                                                           supportedCommand: BaseCommands.AddItem,
                                                                           label: GetMenuLabel(def),
                                                                           predicates: new[]
                                                                             {
                                                                                    def.Kind == LocalDefinitionKind.Input ?
                                                                                    FbdEditorMenuPredicates.PredicateLadderLeft : MenuPredicateExtensions.True
                                                                             }).WithMetadata(CreateMenuContentMetadata(def));
                                      }).ToArray();
                                  },
                                  visibilityPredicates: new[] { FbdEditorMenuPredicates.Predicate }
                                  );

        #endregion

        #region AddDynamic
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddItemDynamicMenuItem = MenuPart.Define(
                         () =>
                         {
                             // Turns each resolved recent box into an AddItem entry under the
                             // recent box folder. The parameter is a tuple whose FieldDefinition
                             // slot is null and whose second slot holds the reference. The
                             // recent-variable items pass the bare reference and the recent locals
                             // pass a FieldDefinition as meta, so AddItem receives three different
                             // shapes across these providers.
                             return RecentlyAddedBoxes.Where(callable => callable.IsResolved).Select(callable =>
                             {
                                 return MenuPart.Define(MenuPath.Create(FbdEditorMenuPaths.CM_AddRecentBoxFolder, new[] { callable.FullNameEscaped + callable.ModuleName }),
                                                        parameter: Tuple.Create<FieldDefinition, LibraryElementReference>(null, callable),
                                                        command: BaseCommands.AddItem,
                                                        name: GetMenuLabel(callable)
                                                        ).WithMetadata(CreateMenuContentMetadata(callable));
                             }).ToArray();
                         }, visibilityPredicates: new[] { FbdEditorMenuPredicates.Predicate & !FbdEditorMenuPredicates.PredicateLadder });
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddVariableDynamicMenuItem = MenuPart.Define(
                         () =>
                         {
                             // Same pattern for resolved recent variables, under the recent
                             // variable folder, with the reference itself as parameter and a
                             // ladder-only visibility gate.
                             return RecentlyAddedVariables.Where(variable => variable.IsResolved).Select(variable =>
                             {
                                 return MenuPart.Define(MenuPath.Create(FbdEditorMenuPaths.CM_AddRecentVarFolder, new[] { variable.FullNameEscaped + variable.ModuleName }),
                                                        parameter: variable,
                                                        command: BaseCommands.AddItem,
                                                        name: GetMenuLabel(variable)
                                                        ).WithMetadata(CreateMenuContentMetadata(variable));
                             }).ToArray();
                         }, visibilityPredicates: new[] { FbdEditorMenuPredicates.Predicate & FbdEditorMenuPredicates.PredicateLadder });
        #endregion

        #region AddComment

        /// <summary>
        /// Gated only by the FBD predicate, so it appears in both ladder and non-ladder contexts.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_AddNoteMenuItem = MenuPart.Define(
                                MenuPath.Create(BaseMenuPaths.CM_Specific, new[] { "9AddNote" }),
                                supportedCommand: FbdEditorCommands.AddNote,
                                label: GT._("Add Note"),
                                predicates: new[] { FbdEditorMenuPredicates.Predicate });
        #endregion
        #endregion

        #region Refactor
        /// <summary>
        /// Bound to the generic Clear command under the Refactor path and offered when the node
        /// predicate holds.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_RemoveUnresolvedPorts_MenuItem = MenuPart.Define(
                        MenuPath.Create(RefactorMenuPaths.CM_Refactor, new[] { "RemoveUnresolvedPorts" }),
                        supportedCommand: BaseCommands.Clear,
                        label: GT._("Remove Unresolved Ports"),
                        predicates: new[] { FbdEditorMenuPredicates.PredicateNode });


        /// <summary>
        /// Limited to call nodes by PredicateCallNode.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_ReplaceBoxVersion_MenuItem = MenuPart.Define(
                        MenuPath.Create(RefactorMenuPaths.CM_Refactor, new[] { "ReplaceVersion" }),
                        supportedCommand: FbdEditorCommands.ReplaceBoxVersion,
                        label: GT._("Replace version"),
                        predicates: new[] { FbdEditorMenuPredicates.PredicateCallNode });

        #endregion
    }
}
