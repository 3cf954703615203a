/*
 * Declares the FBD editor's context-menu predicates and its ribbon entries. The static predicates
 * inspect the current menu contexts and report whether any of them is a graph, a node, a call
 * node, a left or right ladder element, or a resolvable library reference. The ribbon fields bind
 * editor commands, captions, tooltips and icon keys to paths under the FBD Editor group, and some
 * of them pass a predicate. FieldDefinitionLabel copies a field definition's name, type and kind
 * into display strings with every underscore doubled.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using System;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Views.FbdEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class FbdEditorMenuPredicates
    {
        /// <summary>
        /// Holds when any context object passes the Extends&lt;FbdGraph&gt; test.
        /// </summary>
        public static readonly MenuEnumerablePredicate PredicateGraph = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<FbdGraph>.All);

        public static readonly MenuEnumerablePredicate PredicateNode = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<FbdNode>.All);
        /// <summary>
        /// The lambda repeats the FbdNode type check because it receives a plain object, and it
        /// then requires GetIsCall to return true.
        /// </summary>
        public static readonly MenuEnumerablePredicate PredicateCallNode = MenuPredicateExtensions.Any(PredicateSources.Contexts, 
            Extends<FbdNode>.All & new Func<object, bool>(x => x is FbdNode fbdNode && fbdNode.GetIsCall()));

        public static readonly MenuEnumerablePredicate PredicateLadder = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<LadderElementView>.All);

        /// <summary>
        /// Same ladder test as PredicateLadder, narrowed to elements whose Type is LadderType.Left.
        /// </summary>
        public static readonly MenuEnumerablePredicate PredicateLadderLeft = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<LadderElementView>.All & new Func<object, bool>(x => x is LadderElementView ladder && ladder.Type == LadderType.Left));

        public static readonly MenuEnumerablePredicate PredicateLadderRight = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<LadderElementView>.All & new Func<object, bool>(x => x is LadderElementView ladder && ladder.Type == LadderType.Right));

        /// <summary>
        /// Requires a graph context and no node context. A graph alone passes, but a graph together
        /// with a node fails.
        /// </summary>
        public static readonly MenuEnumerablePredicate Predicate = PredicateGraph & !PredicateNode;
        /// <summary>
        /// Two context shapes yield an identifier. A LibraryElementReference to a Variable of
        /// FunctionBlockType gives the block type's full name. An FbdNode whose Call element is a
        /// Function gives that function's full name. Any other context leaves the identifier null.
        /// </summary>
        public static readonly MenuEnumerablePredicate PredicateLibraryReference = MenuPredicateExtensions.Any(PredicateSources.Contexts, new Func<object, bool>(x =>
        {
            IIdentifier elementIdentifier = null;
            if (x is LibraryElementReference libraryReference &&
                libraryReference.Element is Variable variable && variable.Type is FunctionBlockType fbType)
                elementIdentifier = fbType.FullNameIdentifier;
            else if (x is FbdNode node && node.Call != null && node.Call.Element is Function)
                elementIdentifier = node.Call.Element.FullNameIdentifier;

            // The null check short-circuits, so the code-unit lookup runs only when an identifier
            // was found. The context passes only if that identifier resolves to a code unit.
            return elementIdentifier != null && elementIdentifier.GetCodeUnitByIdentifierOfCodeUnit() != null;
        }));
    }
    /// <summary>
    /// Holds three display strings that are computed once in the constructor and never reassigned.
    /// </summary>
    public class FieldDefinitionLabel
    {
        private string m_Name;
        private string m_Type;
        private string m_Kind;

        public string Name => m_Name;
        public string Type => m_Type;
        public string Kind => m_Kind;

        public FieldDefinitionLabel(FieldDefinition fieldDef)
        {
            // Each underscore becomes two, so "my_var" becomes "my__var". The type display name
            // and the kind get the same treatment below.
            m_Name = fieldDef.Name.Replace("_", "__");
            m_Type = fieldDef.Type.GetFullDisplayName().Replace("_", "__");
            // The kind's enum name is wrapped in brackets before escaping, so a kind named Input
            // becomes "[Input]".
            m_Kind = $"[{fieldDef.Kind.ToString()}]".Replace("_", "__");
        }
    }
    /// <summary>
    /// Contains only static menu definitions, each marked with a Menu attribute of type Ribbon.
    /// </summary>
    class FbdEditor
    {
        
        #region FBD Editor
        /// <summary>
        /// Defines the group itself under RM_FbdEditor with an empty description. It is the only
        /// entry gated by PredicateGraph.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_FbdEditor_MenuGroup = MenuPart.Define(BaseMenuPaths.RM_FbdEditor,
                                                                                                  GT._("FBD Editor"),
                                                                                                  string.Empty, null, false, false, FbdEditorMenuPredicates.PredicateGraph);

        /// <summary>
        /// Each entry's path segment starts with a numeric prefix. The prefixes here are 02, 03,
        /// 05, 09, 10, 11 and 12, so declaration order differs from prefix order.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_FbdEditor_FitToWidth_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.RM_FbdEditor, "02 Fit to Width"),
                                                                                                         null, FbdEditorCommands.FitToWidth, GT._("Fit to Width"), 
                                                                                                        GT._("Zoom current FBD scheme to fit available screen."), "zoomFit");

        /// <summary>
        /// Zoom In and Zoom Out both end with the flag pair false, true, as Add Local and Add Input
        /// / Output do. Fit to Width passes neither flag.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_FbdEditor_ZoomIn_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.RM_FbdEditor, "03 Zoom In"),
                                                                                                null, FbdEditorCommands.ZoomIn, GT._("Zoom In"), 
                                                                                                GT._("Zoom In current FBD scheme."), "zoomIn", false, true);

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_FbdEditor_ZoomOut_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.RM_FbdEditor, "05 Zoom Out"),
                                                                                                 null, FbdEditorCommands.ZoomOut, GT._("Zoom Out"), 
                                                                                                 GT._("Zoom Out current FBD scheme."), "zoomOut", false, true);

        /// <summary>
        /// Unlike the zoom items, the add-variable items pass PredicateLadder, so they are tied to
        /// a ladder element being among the contexts.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_FbdEditor_AddLocal_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.RM_FbdEditor, "11 Add Local"),
                                                                                                         null, FbdEditorCommands.AddLocalVariable, GT._("Add Local"), 
                                                                                                         GT._("Add Local variable to selected positon"), "addLocal", false, true, FbdEditorMenuPredicates.PredicateLadder);

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_FbdEditor_AddInputOutput_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.RM_FbdEditor, "12 Add Input / Output"),
                                                                                        null, FbdEditorCommands.AddInputOutput, GT._("Add Input / Output"), 
                                                                                        GT._("Add Input or Output variable to selected position"), "addInputOutput", false, true, FbdEditorMenuPredicates.PredicateLadder);

        /// <summary>
        /// Add Existing and Add Global use the opposite flag pair, true, false, from the other add
        /// items.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_FbdEditor_AddExisting_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.RM_FbdEditor, "10 Add Existing variable"),
                                                                                                         null, FbdEditorCommands.AddVariable, GT._("Add Existing"), 
                                                                                                         GT._("Add Existing variable to selected position"), "addExistingVariable", true, false, FbdEditorMenuPredicates.PredicateLadder);

        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_FbdEditor_AddGlobal_MenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.RM_FbdEditor, "09 Add Global variable"),
                                                                                                           null, FbdEditorCommands.CreateGlobal, GT._("Add Global"), 
                                                                                                           GT._("Add Global variable to selected position"), "addGlobalVariable", true, false, FbdEditorMenuPredicates.PredicateLadder);

        #endregion
    }
}
