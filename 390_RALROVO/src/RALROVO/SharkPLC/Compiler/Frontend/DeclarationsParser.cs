/*
 * Builds the library model for one compilation unit by walking its syntax tree three times. Phase
 * one creates empty shells for namespaces, FB and interface types, named structures and the other
 * type specs, so later lookups can find them. Phase two resolves type references, fills members,
 * checks variable kinds and modifiers, and merges structurally equal unnamed types through a
 * shared key dictionary. Phase three evaluates initial values with a stack of expected types, then
 * checks interfaces and FBs and adds implicit init/finish methods. The parser object is stored in
 * pass metadata after phase one and reused later, so the three entry points must run in order on
 * the same results and tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Antlr.Runtime.Tree;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;
using Microsoft.CSharp.RuntimeBinder;
using VariableFlags = RALROVO.SharkPLC.Compiler.Ast.VarDeclNode.VariableFlags;

namespace RALROVO.SharkPLC.Compiler.Frontend
{

    /// <summary>
    /// The visitor base hands every node to OnVisiting before its children and to OnVisited after
    /// them; both overrides dispatch by runtime node type. Scope tracking depends on this pairing:
    /// each push made on entry is undone on exit.
    /// </summary>
    public class DeclarationsParser : RALROVO.Core.VisitorPattern.VisitorBase
    {

        /// <summary>
        /// The compilation unit this parser works on. The constructor derives the library and the
        /// symbol table from it.
        /// </summary>
        private CompilationUnitNode m_RootNode;

        /// <summary>
        /// Shared compilation state. It supplies the library, tables, pass metadata and constant
        /// evaluation used throughout the parser.
        /// </summary>
        private CompilationResults m_Results;

        private RALROVO.SharkPLC.Compiler.STLib.Library m_Library;

        private RALROVO.SharkPLC.Compiler.Backend.SymbolTable m_Table;

        /// <summary>
        /// Selects which branch each visit method runs. The constructor sets it for phase one, and
        /// the later static entry points overwrite it on the stored instance before traversing
        /// again.
        /// </summary>
        private Phase m_CurrentPhase;

        #region Start of parsing metadata
        /// <summary>
        /// Namespaces brought in by USING during phase two. ScopesStack yields them after the
        /// enclosing namespaces, so every FindInScope call without explicit scopes also searches
        /// them.
        /// </summary>
        private List<RALROVO.SharkPLC.Compiler.STLib.Namespace> m_UsingImportedScopes = new List<RALROVO.SharkPLC.Compiler.STLib.Namespace>();

        /// <summary>
        /// Maps a structural key of an unnamed type to the first type registered with that key. It
        /// is obtained from pass metadata under a fixed name with a structural comparer, and phase
        /// two fetches the same dictionary again.
        /// </summary>
        private Dictionary<object, RALROVO.SharkPLC.Compiler.STLib.Type> m_TypeEqualityKeys;

        /// <summary>Contains the actual stack of scopes. Consists of namespaces and given FB, Prog. </summary>
        private Stack<RALROVO.SharkPLC.Compiler.STLib.Namespace> m_NamespacesStack = new Stack<RALROVO.SharkPLC.Compiler.STLib.Namespace>();

        /// <summary>Contains definitions of scope in the order they were parsed. </summary>
        private Stack<STNode> m_ScopesStack = new Stack<STNode>();

        private List<InitialValueNode> m_InitVals = new List<InitialValueNode>();

        /// <summary>
        /// Keeps all parsed FB declarations for the last spec block checking phase
        /// </summary>
        private List<FunctionBlockLED> m_FbsVals = new List<FunctionBlockLED>();

        /// <summary>
        /// Keeps all parsed program declarations for the last spec block checking phase
        /// </summary>
        private List<ProgramLED> m_ProgVals = new List<ProgramLED>();

        /// <summary>
        /// Keeps all parsed interface declarations for the interface block checking phase
        /// </summary>
        private List<InterfaceLED> m_IntsVals = new List<InterfaceLED>();

        /// <summary>
        /// Keeps types being initialized at the time.
        /// </summary>
        private Stack<RALROVO.SharkPLC.Compiler.STLib.Type> m_TypesStack = new Stack<RALROVO.SharkPLC.Compiler.STLib.Type>();

        /// <summary>
        /// holds the structural equivalent type registrations, which has to be defered until the all types are defined.
        /// </summary>
        private List<Tuple<TypeSpecNode, RALROVO.SharkPLC.Compiler.STLib.Type, RALROVO.SharkPLC.Compiler.STLib.Namespace>> m_DefferedTypeRegistrations = new List<Tuple<TypeSpecNode, STLib.Type, STLib.Namespace>>();
        #endregion

        #region Parser phases
        /// <summary>
        /// Traversal pass selector. Each visit method compares against these values to decide
        /// whether to create shells, resolve references or evaluate initializers.
        /// </summary>
        protected enum Phase: int
        {
            First = 0,
            Second = 1,
            Third = 2

        }
        #endregion

        /// <summary>
        /// All bits that describe a variable's kind. In and Out together mean an in-out variable,
        /// and no kind bit means a local variable.
        /// </summary>
        private static readonly VariableFlags m_KindsMask = VariableFlags.In | VariableFlags.Out | VariableFlags.Temp | VariableFlags.External | VariableFlags.Global;

        /// <summary>
        /// Kinds accepted inside a function block. OnVisiting(VarDeclGroupNode) compares the
        /// group's kind bits masked with this set against the same bits masked with m_KindsMask, so
        /// any extra kind bit becomes an error.
        /// </summary>
        private static readonly VariableFlags m_ValidFBVariableKinds = VariableFlags.In | VariableFlags.Out | VariableFlags.Temp | VariableFlags.External;
        private static readonly VariableFlags m_ValidFunVariableKinds = VariableFlags.In | VariableFlags.Out | VariableFlags.Temp | VariableFlags.External;
        private static readonly VariableFlags m_ValidProgVariableKinds = VariableFlags.In | VariableFlags.Out | VariableFlags.Temp | VariableFlags.External;
        private static readonly VariableFlags m_ValidMethVariableKinds = VariableFlags.In | VariableFlags.Out | VariableFlags.Temp | VariableFlags.External;
        /// <summary>
        /// Interface method declarations accept only input, output or in-out groups. Temp and
        /// external groups are rejected there.
        /// </summary>
        private static readonly VariableFlags m_ValidIntrmethVariableKinds = VariableFlags.In | VariableFlags.Out;
        /// <summary>
        /// Namespace-level groups must be GLOBAL. A group without the Global bit gets a separate
        /// error as well.
        /// </summary>
        private static readonly VariableFlags m_ValidGlobVariableKinds = VariableFlags.Global;

        /// <summary>
        /// All modifier bits. They are checked against the per-context set and again against the
        /// per-kind set.
        /// </summary>
        private static readonly VariableFlags m_ModifiersMask = VariableFlags.Retain | VariableFlags.NonRetain | VariableFlags.Const;

        private static readonly VariableFlags m_ValidFBVariableFlags = VariableFlags.Retain | VariableFlags.NonRetain | VariableFlags.Const;
        private static readonly VariableFlags m_ValidFunVariableFlags = VariableFlags.Retain | VariableFlags.NonRetain | VariableFlags.Const;
        private static readonly VariableFlags m_ValidProgVariableFlags = VariableFlags.Retain | VariableFlags.NonRetain | VariableFlags.Const;
        private static readonly VariableFlags m_ValidMethVariableFlags = VariableFlags.Retain | VariableFlags.NonRetain | VariableFlags.Const;
        /// <summary>
        /// Interface method parameters accept no modifier at all, so RETAIN, NON_RETAIN or CONST
        /// there is an error.
        /// </summary>
        private static readonly VariableFlags m_ValidIntrmethVariableFlags = VariableFlags.None;
        /// <summary>
        /// Globals accept RETAIN and CONST but not NON_RETAIN.
        /// </summary>
        private static readonly VariableFlags m_ValidGlobVariableFlags = VariableFlags.Retain | VariableFlags.Const;

        /// <summary>
        /// Modifiers that are accepted in a context but produce a "not necessary" warning. For FBs
        /// this set is empty, so no warning is raised.
        /// </summary>
        private static readonly VariableFlags m_WarningFBVariableFlags = VariableFlags.None;
        /// <summary>
        /// In functions, RETAIN and NON_RETAIN are allowed but superfluous, so they produce a
        /// warning instead of an error.
        /// </summary>
        private static readonly VariableFlags m_WarningFunVariableFlags = VariableFlags.Retain | VariableFlags.NonRetain;
        private static readonly VariableFlags m_WarningProgVariableFlags = VariableFlags.None;
        /// <summary>
        /// Methods are treated like functions: retain modifiers are accepted with a warning.
        /// </summary>
        private static readonly VariableFlags m_WarningMethVariableFlags = VariableFlags.Retain | VariableFlags.NonRetain;
        private static readonly VariableFlags m_WarningIntrmethVariableFlags = VariableFlags.None;
        private static readonly VariableFlags m_WarningGlobVariableFlags = VariableFlags.None;

        /// <summary>
        /// Per-kind modifier sets, selected by the switch on the exact kind combination in
        /// OnVisiting(VarDeclGroupNode). Inputs accept the retain modifiers but not CONST.
        /// </summary>
        private static readonly VariableFlags m_InAllowed = VariableFlags.Retain | VariableFlags.NonRetain;
        /// <summary>
        /// In-out variables accept no modifier.
        /// </summary>
        private static readonly VariableFlags m_InOutAllowed = VariableFlags.None;
        private static readonly VariableFlags m_OutAllowed = VariableFlags.Retain | VariableFlags.NonRetain;
        private static readonly VariableFlags m_GlobalAllowed = VariableFlags.Retain | VariableFlags.Const;
        /// <summary>
        /// Temp variables accept no modifier.
        /// </summary>
        private static readonly VariableFlags m_TempAllowed = VariableFlags.None;
        /// <summary>
        /// Plain local variables, meaning no kind bit, accept every modifier.
        /// </summary>
        private static readonly VariableFlags m_LocalAllowed = VariableFlags.Retain | VariableFlags.NonRetain | VariableFlags.Const;
        /// <summary>
        /// External variables accept only CONST.
        /// </summary>
        private static readonly VariableFlags m_ExternalAllowed = VariableFlags.Const;

        #region Visitors part
        /// <summary>
        /// Compilation state passed in at construction. SearchTable and TCDependencies are read
        /// through it.
        /// </summary>
        public CompilationResults Results {
            get {
                return m_Results; }
        }
        public RALROVO.SharkPLC.Compiler.STLib.Library Library {
            get { return m_Library; }
            private set { m_Library = value; }
        }


        public SymbolTable Table {
            get { return m_Table; }
            private set { m_Table = value; }
        }

        /// <summary>
        /// Lookup table used for every name resolution and collision check. Inserts go to Table,
        /// but searches go here.
        /// </summary>
        public CompoundTable SearchTable {
            get { return Results.SearchTable; }
        }
        public CompilationUnitNode RootNode {
            get { return m_RootNode; }
            private set { m_RootNode = value; }
        }

        /// <summary>
        /// Graph of which type is composed of which. It is kept in pass metadata and created on
        /// first access. Every caller treats a false result from AddEdge as a dependency cycle and
        /// does not store the reference.
        /// </summary>
        public DependencyGraph<object> TCDependencies {
            get { return Results.GetPassMetadata<DependencyGraph<object>>("type_composition_dependency", () => new DependencyGraph<object>()); }
        }

        /// <summary>
        /// Protected so that instances come only from the static phase entry points. Library and
        /// Table are looked up for the root node right away.
        /// </summary>
        protected DeclarationsParser(CompilationResults results, Phase phs, CompilationUnitNode root)
        {
            m_Results = results;
            m_CurrentPhase = phs;
            RootNode = root;
            Library = Results.GetLibraryFor(RootNode);
            Table = Results.GetTableFor(RootNode);
        }

        /// <summary>
        /// Phase one entry: a fresh parser walks the declarations and registers shells. The parser
        /// is then stored under "declaration_parser" for this tree so that phases two and three
        /// continue with the same stacks and lists.
        /// </summary>
        public static void ParseDeclarations_1stPhase(CompilationResults results, CompilationUnitNode ast)
        {
            DeclarationsParser parser = new DeclarationsParser(results, Phase.First, ast);
            SimpleTraverser traverser = new SimpleTraverser(parser, CompilationPhases.Declarations);
            // The equality-key dictionary must exist before traversal because MergeWithSEquiv can
            // be reached from phase-one visits of subrange and enumeration specs.
            parser.m_TypeEqualityKeys = results.GetPassMetadata<Dictionary<object, RALROVO.SharkPLC.Compiler.STLib.Type>>("declaration_parser_typeequalitykeys", () => new Dictionary<object, STLib.Type>(new StructuralEqualityComparer<object>()));
            traverser.RunVisitorOn(ast);

            // Keyed by the tree, so each compilation unit keeps its own parser between phases.
            results.StorePassMetadata("declaration_parser", ast, parser);
        }

        /// <summary>
        /// Phase two entry: resolves references on the parser kept from phase one. The stored
        /// instance still holds m_FbsVals and the other lists, which this pass fills.
        /// </summary>
        public static void ParseDeclarations_2ndPhase(CompilationResults results, CompilationUnitNode ast)
        {
            // Depends on ParseDeclarations_1stPhase having stored a parser for this same tree; the
            // cast expects that object.
            DeclarationsParser parser = (DeclarationsParser)results.GetPassMetadata("declaration_parser", ast);
            parser.m_CurrentPhase = Phase.Second;
            SimpleTraverser traverser = new SimpleTraverser(parser, CompilationPhases.Declarations);
            parser.m_TypeEqualityKeys = results.GetPassMetadata<Dictionary<object, RALROVO.SharkPLC.Compiler.STLib.Type>>("declaration_parser_typeequalitykeys");
            traverser.RunVisitorOn(ast);
            // Runs after the whole traversal, when every type spec has had its metadata resolved,
            // so merges that failed earlier can be retried.
            parser.ProcessDefferedTypeRegistrations();

        }

        /// <summary>
        /// Phase three entry: evaluates initializers and checks the blocks collected in phase two.
        /// This traverser also covers analysis-phase nodes.
        /// </summary>
        public static void ParseDeclarations_3rdPhase(CompilationResults results, CompilationUnitNode ast)
        {
            DeclarationsParser parser = (DeclarationsParser)results.GetPassMetadata("declaration_parser", ast);
            SimpleTraverser traverser = new SimpleTraverser(parser, CompilationPhases.Declarations | CompilationPhases.Analysis);
            parser.m_CurrentPhase = Phase.Third;
            traverser.RunVisitorOn(ast);

            // Interfaces are checked first, then FBs, where prototypes are built. FinalizeDecls
            // runs last and adds init/finish methods to the now-complete types.
            parser.CheckIntss();
            parser.CheckFBs();
            parser.FinalizeDecls();

            // The collected nodes are cleared so the stored parser holds no block lists after the
            // last phase.
            parser.m_FbsVals.Clear();
            parser.m_IntsVals.Clear();
            parser.m_ProgVals.Clear();
        }

        /// <summary>
        /// Dispatches by runtime type to the typed overload. The bool is returned to the traverser,
        /// and visits return false where a node's children must not be walked in the current phase.
        /// Nodes with no overload return true. UsingNode and VarDeclNode have only an OnVisited
        /// handler.
        /// </summary>
        public override bool OnVisiting(object o)
        {
            if (o is ArrayTypeSpecNode)
                return OnVisiting((ArrayTypeSpecNode)o);
            if (o is SubrangeTypeSpecNode)
                return OnVisiting((SubrangeTypeSpecNode)o);
            if (o is StructureTypeSpecNode)
                return OnVisiting((StructureTypeSpecNode)o);
            if (o is EnumeratedTypeSpecNode)
                return OnVisiting((EnumeratedTypeSpecNode)o);
            if (o is ReferenceTypeSpecNode)
                return OnVisiting((ReferenceTypeSpecNode)o);
            if (o is PointerTypeSpecNode)
                return OnVisiting((PointerTypeSpecNode)o);
            if (o is DerivedTypeSpecNode)
                return OnVisiting((DerivedTypeSpecNode)o);
            if (o is StringTypeSpecNode)
                return OnVisiting((StringTypeSpecNode)o);
            if (o is FunctionBlockLED)
                return OnVisiting((FunctionBlockLED)o);
            if (o is MethodNode)
                return OnVisiting((MethodNode)o);
            if (o is FunctionLED)
                return OnVisiting((FunctionLED)o);
            if (o is ProgramLED)
                return OnVisiting((ProgramLED)o);
            if (o is InterfaceLED)
                return OnVisiting((InterfaceLED)o);
            if (o is SimpleInitialValueNode)
                return OnVisiting((SimpleInitialValueNode)o);
            if (o is StructureInitialValueNode)
                return OnVisiting((StructureInitialValueNode)o);
            if (o is ArrayInitalValueNode)
                return OnVisiting((ArrayInitalValueNode)o);
            if (o is NamespaceNode)
                return OnVisiting((NamespaceNode)o);
            if (o is VarDeclGroupNode)
                return OnVisiting((VarDeclGroupNode)o);
            if (o is StructureFieldInitialValueNode)
                return OnVisiting((StructureFieldInitialValueNode)o);
            return true;
        }

        /// <summary>
        /// Post-order counterpart of OnVisiting. It runs after a node's children, which is why
        /// block and group handlers can read metadata their children have just produced.
        /// </summary>
        public override void OnVisited(object o)
        {
            if (o is StructureTypeSpecNode)
                OnVisited((StructureTypeSpecNode)o);
            else if (o is FunctionBlockLED)
                OnVisited((FunctionBlockLED)o);
            else if (o is MethodNode)
                OnVisited((MethodNode)o);
            else if (o is FunctionLED)
                OnVisited((FunctionLED)o);
            else if (o is ProgramLED)
                OnVisited((ProgramLED)o);
            else if (o is InterfaceLED)
                OnVisited((InterfaceLED)o);
            else if (o is StructureInitialValueNode)
                OnVisited((StructureInitialValueNode)o);
            else if (o is ArrayInitalValueNode)
                OnVisited((ArrayInitalValueNode)o);
            else if (o is UsingNode)
                OnVisited((UsingNode)o);
            else if (o is NamespaceNode)
                OnVisited((NamespaceNode)o);
            else if (o is VarDeclGroupNode)
                OnVisited((VarDeclGroupNode)o);
            else if (o is VarDeclNode)
                OnVisited((VarDeclNode)o);
            else if (o is StructureFieldInitialValueNode)
                OnVisited((StructureFieldInitialValueNode)o);
        }
        #endregion
        #region Helpers

        /// <summary>
        /// Innermost namespace first, because a Stack enumerates from the top, followed by the
        /// USING imports in the order they were added.
        /// </summary>
        private IEnumerable<RALROVO.SharkPLC.Compiler.STLib.LibraryElement> ScopesStack()
        {
            foreach (RALROVO.SharkPLC.Compiler.STLib.Namespace ns in m_NamespacesStack)
                yield return ns;
            foreach (RALROVO.SharkPLC.Compiler.STLib.Namespace ns in m_UsingImportedScopes)
                yield return ns;
        }

        /// <summary>
        /// Names a type and links it into the current namespace. A spec whose parent is a TypeLED
        /// takes that declaration's name; any other spec gets a generated id and is flagged
        /// Unnamed. The resulting type is stored as the node's metadata.
        /// </summary>
        private void AddElementToNamespace(TypeSpecNode node, RALROVO.SharkPLC.Compiler.STLib.Type type)
        {
            //  naming types are defined inside TypeLED
            var parent = node.Parent is TypeLED ? (TypeLED)(node.Parent) : null;
            if (parent != null)
            {
                // A type that already has a name keeps it; only the empty identifier is replaced.
                if (type.NameIdentifier.Equals(CasePreservingIdentifier.Empty))
                    type.NameIdentifier = CasePreservingIdentifier.Create(parent.Name);
            }
            else
            {
                // tags all noname as unnamed
                if (type.NameIdentifier.Equals(CasePreservingIdentifier.Empty))
                {
                    // The random id only gives anonymous types a unique table key; the Unnamed
                    // flag is what structural merging and unnamed-derived handling test.
                    type.NameIdentifier = CasePreservingIdentifier.Create(BackendHelpers.GenerateRandomId());
                    type.Unnamed = true;
                }
            }

            // Unresolved and invalid placeholders are not linked into the namespace, but they
            // still become the node's metadata below.
            if (!(type is STLib.UnresolvedType) && !(type is STLib.InvalidType))
            {
                // An anonymous alias adds nothing of its own, so the node's metadata becomes the
                // underlying base type and nothing is linked.
                if (type.Unnamed && type is STLib.DerivedType)
                {
                    // unnamed derived type thus adding directly underlaying base type.
                    type = BackendHelpers.GetTypeBaseType(type);
                }
                else if (!LinkElements(m_NamespacesStack.Peek(), type, false, false))
                    SemanticMessage.EmitError(node, CompilerMessageCode.MemberCollision, GT._("there is a type already defined  in the same scope with the same typename as {0:p}"), type);
            }

            // Later phases read the type back from this metadata, for example
            // OnVisited(StructureTypeSpecNode) and VarDeclNode processing.
            node.Metadata = type;

            // Marks the node as one that produced a type.
            node.SetEmitsType();
        }

        /// <summary>
        /// Links a block-level element such as an FB, function, program or interface into the
        /// current namespace and stores it as the node's metadata. A collision is reported, but the
        /// element is still linked by LinkElements.
        /// </summary>
        private void AddLibElementToNamespace(ExecutableBlockNode node, RALROVO.SharkPLC.Compiler.STLib.LibraryElement libelement)
        {

            if (!this.LinkElements(m_NamespacesStack.Peek(), libelement, false, false))
                SemanticMessage.EmitError(node, CompilerMessageCode.MemberCollision, GT._("there is {0:p} already defined in the same scope"), libelement);

            node.Metadata = libelement;
        }

        /// <summary>
        /// Variant for global variables. Metadata is not set here because the VarDeclNode's
        /// metadata already holds its list of variables.
        /// </summary>
        private void AddLibElementToNamespace(VarDeclNode declaringNode, RALROVO.SharkPLC.Compiler.STLib.LibraryElement libelement)
        {

            if (!LinkElements(m_NamespacesStack.Peek(), libelement, false, false))
                SemanticMessage.EmitError(declaringNode, CompilerMessageCode.MemberCollision, GT._("there is already defined object {0:p} in the same scope"), libelement);
        }

        /// <summary>
        /// Reports a failed lookup. If nothing was found, msg1 receives the dotted name, for
        /// example {"A","B"} becomes "A.B". If something of the wrong kind was found, msg2 receives
        /// that element.
        /// </summary>
        private void ReportMissingElement(STNode node, string msg1, string msg2, string[] missingTypename, RALROVO.SharkPLC.Compiler.STLib.LibraryElement found)
        {
            if (found == null)
            {
                string typenameStr = string.Join(".", missingTypename);
                SemanticMessage.EmitError(node, CompilerMessageCode.TypeReferencedTypeNotFound, msg1, typenameStr);
            }
            else
            {
                SemanticMessage.EmitError(node, CompilerMessageCode.TypeReferencedTypeNotFound, msg2, found);

            }
        }

        /// <summary>
        /// Same pattern as ReportMissingElement with fixed wording for type lookups.
        /// </summary>
        private void ReportMissingType(STNode node, string[] missingTypename, RALROVO.SharkPLC.Compiler.STLib.LibraryElement found)
        {
            if (found == null)
            {
                string typenameStr = string.Join(".", missingTypename);
                SemanticMessage.EmitError(node, CompilerMessageCode.TypeReferencedTypeNotFound, GT._("cannot find type {0}"), typenameStr);
            }
            else
            {
                SemanticMessage.EmitError(node, CompilerMessageCode.TypeReferencedTypeNotFound, GT._("found {0:p} instead of type"), found);
            }
        }

        /// <summary>
        /// Emits the found kind bits and the allowed set as their enum text.
        /// </summary>
        private void ReportVariableKindUnallowed(VarDeclGroupNode node, VariableFlags flags, VariableFlags expected)
        {
            SemanticMessage.EmitError(node, CompilerMessageCode.VariableKindInvalid, GT._("variables of kind {0} cannot exist in the context (expected {1})"), flags.ToString(), expected.ToString());
        }

        private void ReportVariableModifiersUnallowed(VarDeclGroupNode node, VariableFlags allowed)
        {
            SemanticMessage.EmitError(node, CompilerMessageCode.VariableModifiersInvalid, GT._("unallowed combination of modifiers for variable kind. Allowed {0}"), allowed.ToString());
        }

        private void ReportVariableModifiersUnallowed(VarDeclNode node, string message, VariableFlags allowed)
        {
            SemanticMessage.EmitError(node, CompilerMessageCode.VariableModifiersInvalid, GT._("{0} (only {1} modifiers are allowed here)"), message, allowed.ToString());
        }

        /// <summary>
        /// True if any enclosing scope node is a T, checking from innermost outward. Used to tell
        /// an interface method from an FB or program method.
        /// </summary>
        private bool IsInScope<T>()
        {
            bool f = false;
            foreach (STNode node in m_ScopesStack)
            {
                f = node is T;
                if (f)
                    break;
            }
            return f;
        }
        #endregion
        #region Adding to lib tree

        /// <summary>
        /// Adds namespace into the library (an ordinary namespace).
        /// </summary>
        /// <param name="parent">Namespace where to nest new child</param>
        /// <param name="child">a child name</param>
        /// <returns>new nested namespace</returns>
        public Namespace PutNamespaceToLib(Namespace parent, string child)
        {
            // Reuses a namespace already registered under the parent, so reopening the same name
            // in several places fills one namespace. If the name is taken by a non-namespace
            // element, the cast gives null and a new namespace is added beside it.
            Namespace ns;
            if ((ns = this.Table.FindAny(parent, CanonicalIdentifier.Create(child)) as Namespace) == null)
            {
                ns = new Namespace(child);
                // Children are added inside an edit transaction that is disposed at the end of the
                // using block.
                using (var transaction = parent.EditChildren())
                {
                    transaction.Add(ns);
                }
                // The new namespace also goes into the symbol table so later FindAny calls see it.
                Table.Insert(ns);
            }

            return ns;
        }

        /// <summary>
        /// Links parent-child LibraryElement and inserts to corresponding symboltable.
        /// </summary>
        /// <param name="parent">a parent LE</param>
        /// <param name="child">a child LE</param>
        /// <param name="allowSameName">states whether child can share the name with parent stuff</param>
        /// <param name="allowSameKind">states whether child can share kind with parent stuff</param>
        /// <returns>flag, whether child can be attached.</returns>
        /// <exception cref="System.ApplicationException">thrown when called without defined parent</exception>
        public bool LinkElements(STLib.LibraryElement parent, STLib.LibraryElement child, bool allowSameName, bool allowSameKind)
        {
            // Decides whether the child may coexist with siblings of the same name, then attaches
            // it and inserts it into the table regardless of the outcome. Callers use the result
            // only to report collisions.
            bool ok = true;
            if (parent != null)
            {
                // With allowSameName false, any existing element with that canonical name in the
                // parent is a collision.
                if (!allowSameName && SearchTable.FindAny(parent, child.NameIdentifier.CanonicalForm) != null)
                    ok = false;
                else if (allowSameKind == false)
                {
                    // Only reached when allowSameName is true and allowSameKind is false. A
                    // sibling collides if both are types, or if both have exactly the same runtime
                    // class.
                    var siblings = SearchTable.Find(parent, child.NameIdentifier.CanonicalForm);
                    foreach(STLib.LibraryElement sibling in siblings.Span())
                    {
                        if (sibling is STLib.Type && child is STLib.Type || sibling.GetType() == child.GetType())
                        {
                            ok = false;
                            break;
                        }
                    }
                    // Find returns a pooled array; it goes back to the table after the siblings
                    // have been scanned.
                    SearchTable.Internal_ReturnResultsBuffer(siblings.Array);
                }

                using (var transaction = parent.EditChildren())
                {
                    transaction.Add(child);
                }
                Table.Insert(child);
                return ok;
            }
            else
                throw new System.ApplicationException();
        }
        #endregion
        #region Searching
        /// <summary>
        /// Finds any declared element. It searches in all imported namespaces and in scope nested namespaces.
        /// </summary>
        /// <param name="name"></param>
        /// <returns><see cref="STLib.LibraryElement"/> when found, <c>null</c> otherwise.</returns>
        public STLib.LibraryElement FindInScope(string[] name)
        {
            // Resolves a possibly dotted name, such as {"ns","T"}, against the enclosing
            // namespaces and the USING imports.
            return this.SearchTable.FindAny(ScopesStack(), CanonicalCompoundIdentifier.Create(name, false));
        }
        /// <summary>
        /// Finds a <see cref="STLib.LibraryElement"/> in the set scopes.
        /// </summary>
        /// <param name="scopes">enumerable of <see cref="STLib.LibraryElement"/>s which define the scope</param>
        /// <param name="name">a canonical name of the element</param>
        /// <returns>found element</returns>
        public STLib.LibraryElement FindInScope(IEnumerable<STLib.LibraryElement> scopes, string[] name)
        {
            // Same resolution with caller-chosen scopes, used where imports must be excluded.
            return this.SearchTable.FindAny(scopes, CanonicalCompoundIdentifier.Create(name, false));
        }

        #endregion
        #region Visit methods
        /// <summary>
        /// USING is handled in phase two, once phase one has registered every namespace. The import
        /// is resolved only against the enclosing namespaces, so an earlier import cannot be used
        /// to reach another.
        /// </summary>
        public void OnVisited(UsingNode node)
        {
            if (m_CurrentPhase == Phase.Second)
            {
                STLib.LibraryElement import = FindInScope(m_NamespacesStack.Cast<LibraryElement>(), node.Imported);
                if (import is STLib.Namespace)
                {
                    // Imports are compared by full name. Importing the same namespace twice
                    // reports an error and leaves the list unchanged.
                    if(m_UsingImportedScopes.Exists((x) => x.FullNameIdentifier.Equals(import.FullNameIdentifier)))
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.ImportedNamespaceAlreadyImported, GT._("duplicate imported namespaces have been found"));
                        return;
                    }
                    // From here on, the import is part of every ScopesStack search.
                    m_UsingImportedScopes.Add((RALROVO.SharkPLC.Compiler.STLib.Namespace)import);
                    node.Metadata = import;
                }
                else
                {
                    SemanticMessage.EmitError(node, CompilerMessageCode.ImportedNamespaceNotFound, SH.Format(GT._("Imported namespace '{0}' has not been found"), String.Join(".", node.Imported)));
                }
            }
        }
        /// <summary>
        /// Namespace nodes are pushed on both stacks so nested declarations and global variable
        /// groups know their context. Phase one creates or reuses the library namespace; later
        /// phases take it from the node's metadata.
        /// </summary>
        public bool OnVisiting(NamespaceNode node)
        {
            m_ScopesStack.Push(node);

            if (m_CurrentPhase == Phase.First)
            {
                Namespace ns;

                // An unnamed namespace node maps to the library's default namespace instead of
                // creating a child.
                if (node.Name == string.Empty)
                {
                    ns = this.Library.DefaultNamespace;
                }
                else
                {
                    // Nested namespaces are created under the current top, so a namespace inside
                    // namespace A ends up under A.
                    ns = PutNamespaceToLib(m_NamespacesStack.Peek(), node.Name);
                }

                m_NamespacesStack.Push(ns);
                node.Metadata = ns;
            }
            else
                m_NamespacesStack.Push((Namespace)node.Metadata);

            return true;
        }

        /// <summary>
        /// Pops both stacks pushed in OnVisiting, keeping them paired for every phase.
        /// </summary>
        public void OnVisited(NamespaceNode node)
        {
            m_NamespacesStack.Pop();
            m_ScopesStack.Pop();

        }
        #endregion
        #region Types

        /// <summary>
        /// Array specs are built in two steps. Phase one computes the dimensions from constant
        /// bounds. Phase two resolves the element type and merges unnamed arrays with structurally
        /// equal ones.
        /// </summary>
        public bool OnVisiting(ArrayTypeSpecNode node)
        {
            if (m_CurrentPhase == Phase.First)
            {
                ArrayType arr = new ArrayType();
                STLib.Type res = arr;
                List<ArrayType.Dimension> dims = new List<ArrayType.Dimension>();
                foreach (SubrangeNode rng in node.Indexes)
                {
                    // Dimensions must be integral constants. A non-constant bound replaces the
                    // result with an invalid type and stops reading dimensions.
                    if (!rng.LowIndex.ConstantIsIntegral() || !rng.HighIndex.ConstantIsIntegral())
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("array type needs the dimension ranges specified as integral constants"));
                        res = new RALROVO.SharkPLC.Compiler.STLib.InvalidType();
                        break;

                    }

                    ArrayType.Dimension dim = new ArrayType.Dimension()
                    {
                        LowIndex = BackendHelpers.ConstantGetInt(rng.LowIndex, Results),
                        HighIndex = BackendHelpers.ConstantGetInt(rng.HighIndex, Results)
                    };
                    dims.Add(dim);

                    // Per-dimension limit check. For example, 0..1048576 holds 1048577 elements
                    // and is reported, but the type stays valid.
                    if ((dim.HighIndex - dim.LowIndex + 1) > 1048576)
                        SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("the dimension's range {1} .. {2} exceeds the allowed maximal limit {0}"), 1048576, dim.LowIndex, dim.HighIndex);

                    // Reversed bounds, for example 5..1, make the type invalid and stop the loop.
                    if (dim.LowIndex > dim.HighIndex)
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("the lower index bound is of a greater value than the upper index bound"));
                        res = new RALROVO.SharkPLC.Compiler.STLib.InvalidType();
                        break;
                    }

                }

                // The dimensions collected so far are stored even after a break, but res then
                // refers to the invalid type.
                arr.Dimensions = dims.ToArray();
                int size = 1;

                foreach (var d in arr.Dimensions)
                {
                    // Total element count is the product of the extents. For example, [1..10,
                    // 0..99] gives 10 * 100 = 1000.
                    size *= d.HighIndex - d.LowIndex + 1;
                }

                if (size > 1048576)
                    SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("array size {1} exceeds allowed maximal limit {0}"), 1048576, size);

                // Set before AddElementToNamespace so that, for an anonymous array, the metadata
                // is this array until phase two merges it.
                node.Metadata = res;
                
                // Only named arrays are linked now. Anonymous ones are registered in phase two by
                // MergeWithSEquiv, once the element type is known and the structural key can be
                // computed.
                if (node.Parent is TypeLED)
                    AddElementToNamespace(node, res);
            
                // Invalid arrays are excluded from analysis, and phase two then skips them.
                if (res is RALROVO.SharkPLC.Compiler.STLib.InvalidType)
                    node.SetIgnoreIn(CompilationPhases.FromAnalysis);

                // Children are not walked in phase one.
                return false;

            }
            else if (m_CurrentPhase == Phase.Second)
            {
                // Arrays marked invalid in phase one are skipped.
                if (node.IsIgnored(CompilationPhases.Analysis))
                    return false;

                // The metadata is still the ArrayType built in phase one, because no merge has
                // happened yet.
                ArrayType arr = (ArrayType)node.Metadata;
                RALROVO.SharkPLC.Compiler.STLib.LibraryElement elem = FindInScope(node.TargetType);
                // Arrays of interfaces are rejected; the element type becomes an unresolved
                // placeholder.
                if (elem is RALROVO.SharkPLC.Compiler.STLib.InterfaceType)
                {
                    node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                    arr.ElementType = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.TargetType);
                    SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("interfaces are not allowed to be elements of arrays. Use pointers instead."));
                }
                else if (elem is STLib.Type)
                {
                    // The composition edge array-to-element must not close a cycle. For example, a
                    // structure whose field is an array of that structure would be refused here.
                    if (TCDependencies.AddEdge(arr, (STLib.Type)elem))
                        arr.ElementType = (STLib.Type)elem;
                    else
                    {
                        arr.ElementType = new STLib.UnresolvedType(node.TargetType);
                        SemanticMessage.EmitError(node, CompilerMessageCode.TypeDependencyCycle, GT._("definition of {0:p} creates a dependency cycle among types. Check how {1:p} refers to {0:p}"), arr, elem);
                        node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                    }
                }
                else
                {
                    arr.ElementType = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.TargetType);
                    this.ReportMissingType(node, node.TargetType, elem);
                    node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                }

                // Anonymous arrays are merged with an equal existing array or registered; named
                // ones are left as they are.
                MergeWithSEquiv(node, arr);

                return !node.IsIgnored(CompilationPhases.Analysis);

            }

            // Phase three walks the array only if it was not excluded.
            return !node.IsIgnored(CompilationPhases.Analysis);
        }

        /// <summary>
        /// Subrange specs are completed in phase one, since the base must be an elementary integer
        /// type that already exists. The bounds are checked against that base.
        /// </summary>
        public bool OnVisiting(SubrangeTypeSpecNode node)
        {
            if (m_CurrentPhase == Phase.First)
            {
                STLib.SubrangeType subr = new RALROVO.SharkPLC.Compiler.STLib.SubrangeType();
                STLib.Type res = subr;

                RALROVO.SharkPLC.Compiler.STLib.LibraryElement baseType = FindInScope(node.BaseType);
                if (baseType is RALROVO.SharkPLC.Compiler.STLib.ElementaryType)
                {
                    // Only types of the AnyInt generic class qualify, so REAL or BOOL bases are
                    // rejected.
                    if (((STLib.ElementaryType)baseType).GetTypeGenericType() == RALROVO.SharkPLC.Compiler.STLib.GenericType.AnyInt)
                        subr.IntegralType = ((STLib.ElementaryType)baseType);
                    else
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("subrange type needs an integral type as a base"));
                        res = new RALROVO.SharkPLC.Compiler.STLib.InvalidType();
                    }
                }
                else
                {
                    SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("cannot find any integral type for use in the subrange"));
                    res = new RALROVO.SharkPLC.Compiler.STLib.InvalidType();
                }

                // Both bounds must be integral constants; this is checked even if the base type
                // already failed.
                if (!node.Range.LowIndex.ConstantIsIntegral() || !node.Range.HighIndex.ConstantIsIntegral())
                {
                    SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("subrange type needs a range specified as integral constants"));
                    res = new RALROVO.SharkPLC.Compiler.STLib.InvalidType();
                }

                if (res is STLib.SubrangeType)
                {
                    // Bounds are read as decimals so they can be compared without overflow across
                    // all integer widths.
                    subr.LowBound = node.Range.LowIndex.ConstantGetDecimal(Results);
                    subr.HighBound = node.Range.HighIndex.ConstantGetDecimal(Results);

                    // Each bound must be representable in the base type. For example, 0..300 fails
                    // on a SINT base.
                    if (!node.Range.LowIndex.ConstantValueFit(subr.IntegralType))
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("the low bound does not fit the subrange base type"));
                        res = new RALROVO.SharkPLC.Compiler.STLib.InvalidType();
                    }
                    if (!node.Range.HighIndex.ConstantValueFit(subr.IntegralType))
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("the high bound does not fit the subrange base type"));
                        res = new RALROVO.SharkPLC.Compiler.STLib.InvalidType();
                    }


                    // For example, 10..5 is rejected as invalid.
                    if (subr.LowBound > subr.HighBound)
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("the lower bound is of a greater value than the upper bound"));
                        res = new RALROVO.SharkPLC.Compiler.STLib.InvalidType();
                    }

                }

                // Named subranges are linked directly. Anonymous ones are merged with an existing
                // equal subrange or registered.
                AddOrMergeWithSEquiv(node, res);

                if (res is RALROVO.SharkPLC.Compiler.STLib.InvalidType)
                    node.SetIgnoreIn(CompilationPhases.FromAnalysis);

                return false;
            }
            else
                return !node.IsIgnored(CompilationPhases.Analysis);
        }


        /// <summary>
        /// Phase one creates an empty structure and registers it, anonymous or not. Fields are
        /// added in OnVisited during phase two, after the field type specs have resolved.
        /// </summary>
        public bool OnVisiting(StructureTypeSpecNode node)
        {
            if (m_CurrentPhase == Phase.First)
            {


                var defstruct = new StructureType();

                AddElementToNamespace(node, defstruct);
            }



            return !node.IsIgnored(CompilationPhases.Analysis);
        }

        /// <summary>
        /// Runs after the field type specs were visited, so each fieldspec.TypeSpec.Metadata
        /// already holds its resolved type.
        /// </summary>
        public void OnVisited(StructureTypeSpecNode node)
        {
            if (m_CurrentPhase != Phase.First)
            {
                if (m_CurrentPhase == Phase.Second)
                {
                    var definedstruct = (StructureType)node.Metadata;
                    foreach (StructureFieldSpecNode fieldspec in node.Fields)
                    {
                        // Fields without a type spec are excluded and skipped.
                        if (fieldspec.TypeSpec == null)
                        {
                            fieldspec.SetIgnoreIn(CompilationPhases.FromAnalysis);
                            continue;
                        }

                        // Aliases are unwrapped, so the field stores the underlying base type.
                        StructureField field = new StructureField()
                        {
                            Type = BackendHelpers.GetTypeBaseType((STLib.Type)fieldspec.TypeSpec.Metadata),
                            NameIdentifier = CasePreservingIdentifier.Create(fieldspec.Name)
                        };

                        // AssignInitialValue later finds the field through this metadata to attach
                        // its initializer.
                        fieldspec.SetMetadata(field);

                        // A structure may not embed an FB or interface by value. The whole
                        // structure is then excluded, but the remaining fields are still
                        // processed.
                        if (field.Type is STLib.FunctionBlockType || field.Type is STLib.InterfaceType)
                        {
                            SemanticMessage.EmitError(fieldspec, CompilerMessageCode.TypeStructureConstraintBreach, GT._("structure cannot contain fields of type FB or interface (references and pointers to FB or interfaces are allowed)"));
                            node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                            continue;
                        }

                        // The edge structure-to-field-type refuses cycles. For example, field x of
                        // type S inside S is rejected, and the field is not added.
                        if (!TCDependencies.AddEdge(definedstruct, field.Type))
                        {
                            SemanticMessage.EmitError(node, CompilerMessageCode.TypeDependencyCycle, GT._("declaration cycle detected when considering field {0} as a member of {1:p}. Field's type directly or indirectly refers to {1:p}"), fieldspec.Name, definedstruct);
                            node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                            continue;
                        }

                        // A duplicate field name is reported and the structure is excluded.
                        if (!LinkElements(definedstruct, field, false, false))
                        {
                            node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                            SemanticMessage.EmitError(fieldspec, CompilerMessageCode.MemberCollision, GT._("there is already defined field with the same name {0}"), fieldspec.Name);

                        }


                    }
                }
            }
        }



        /// <summary>
        /// Enumerations are built in phase one from their literal names. They need no other type,
        /// so nothing is left for phase two.
        /// </summary>
        public bool OnVisiting(EnumeratedTypeSpecNode node)
        {
            if (m_CurrentPhase == Phase.First)
            {
                EnumeratedType enumerated = new EnumeratedType();
                HashSet<string> values = new HashSet<string>();
                foreach (var s in node.Elements)
                {
                    // Literals are compared as exact strings. At the first repeat, scanning stops,
                    // so for A, B, A, C only A and B are kept.
                    if (values.Contains(s))
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("there are duplicitly enumerated values"));
                        break;
                    }
                    else
                    {
                        values.Add(s);
                    }
                }

                // Each kept literal becomes a case-preserving identifier.
                enumerated.Values = values.Select(s => CasePreservingIdentifier.Create(s)).ToArray();

                // An enumeration with no values is reported and excluded, but it is still
                // registered below.
                if (enumerated.Values.Length == 0)
                {
                    SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("there is no enumerated value for enumerated type"));
                    node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                }

                AddOrMergeWithSEquiv(node, enumerated);

                return false;
            }
            else
                return !node.IsIgnored(CompilationPhases.Analysis);
        }

        /// <summary>
        /// Reference specs get an empty ReferenceType in phase one. The target is resolved in phase
        /// two, so references can point at types declared later.
        /// </summary>
        public bool OnVisiting(ReferenceTypeSpecNode node)
        {
            if (m_CurrentPhase == Phase.First)
            {
                var reference = new ReferenceType();
                node.Metadata = reference;
                if (node.Parent is TypeLED)
                    AddElementToNamespace(node, reference);

                return false;
            }
            else if (m_CurrentPhase == Phase.Second)
            {
                var other = (ReferenceType)node.Metadata;
                var target = FindInScope(node.TargetType);
                // A reference to a reference type is rejected.
                if (target is STLib.ReferenceType)
                {
                    other.TargetType = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.TargetType);
                    SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("it is not allowed to make reference to reference type"));
                    node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                }
                else if (target is STLib.Type)
                {

                    // Any other type is accepted as target, including FBs and interfaces.
                    other.TargetType = (STLib.Type)target;
                }
                else
                {
                    node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                    other.TargetType = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.TargetType);
                    ReportMissingType(node, node.TargetType, target);
                }

                // Anonymous references are merged with an equal existing reference type.
                MergeWithSEquiv(node, other);
                return !node.IsIgnored(CompilationPhases.Analysis);
            }
            else
                return !node.IsIgnored(CompilationPhases.Analysis);
        }


        /// <summary>
        /// Same two-step pattern as references, for pointers.
        /// </summary>
        public bool OnVisiting(PointerTypeSpecNode node)
        {
            if (m_CurrentPhase == Phase.First)
            {
                var pointer = new RALROVO.SharkPLC.Compiler.STLib.PointerType();
                node.Metadata = pointer;
                if (node.Parent is TypeLED)
                    AddElementToNamespace(node, pointer);

                return false;
            }
            else if (m_CurrentPhase == Phase.Second)
            {
                var other = (RALROVO.SharkPLC.Compiler.STLib.PointerType)(node.Metadata);
                var target = FindInScope(node.TargetType);
                // A pointer to a reference type is rejected.
                if (target is STLib.ReferenceType)
                {
                    other.TargetType = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.TargetType);
                    SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("it is not allowed to make pointer to reference type"));
                    node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                }
                else if (target is STLib.Type)
                {

                    other.TargetType = (STLib.Type)target;
                }
                else
                {
                    other.TargetType = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.TargetType);

                    ReportMissingType(node, node.TargetType, target);

                }

                // Anonymous pointers are merged with an equal existing pointer type.
                MergeWithSEquiv(node, other);
                return !node.IsIgnored(CompilationPhases.Analysis);
            }
            else
                return !node.IsIgnored(CompilationPhases.Analysis);
        }

        /// <summary>
        /// Gives anonymous types structural identity. The first type with a given key is registered
        /// in the namespace, and any later equal spec's metadata points to that first instance.
        /// Named types are left alone.
        /// </summary>
        private void MergeWithSEquiv(TypeSpecNode node, STLib.Type type)
        {
            // Named types are already linked by AddElementToNamespace and looked up by name, so
            // only anonymous ones are merged.
            if (!(node.Parent is TypeLED))
            // there is no need for merging the type if its declared via typedecl. In such cases it is returned both in search table and here.
            {
                STLib.Type existing = null;
                try
                {
                    // The key is computed from the type's structure; the Unnamed flag must be set
                    // before GetKey.
                    type.Unnamed = true; // !! vital to enter following code robustly - UnnamedTypeStructuralEqualityComparer needs to check unnamedness
                    object key = UnnamedTypeStructuralEqualityComparer.GetKey(type);
                    // If the key is already present, existing holds the earlier type and this one
                    // is neither stored nor linked.
                    if (!m_TypeEqualityKeys.TryGetValue(key, out existing))
                    {
                        m_TypeEqualityKeys.Add(key, type);
                        AddElementToNamespace(node, type);
                    }
                    // The node's metadata switches to the shared instance when one exists.
                    node.Metadata = existing ?? type;

                }
                catch (RuntimeBinderException)
                {
                    // Storing defined types which during second stage create new element, but such element is defined with type referencing another not defined type.
                    // We shall distinquish this case and delay the structural merge for the close-up after all types are defined.
                    m_DefferedTypeRegistrations.Add(new Tuple<TypeSpecNode, STLib.Type, Namespace>(node, type, m_NamespacesStack.Peek()));
                }
            }
        }

        /// <summary>
        /// Retries merges that threw while computing the key during phase two. The list is copied
        /// and cleared first, so a merge that throws again adds to the fresh list instead of the
        /// one being enumerated.
        /// </summary>
        private void ProcessDefferedTypeRegistrations()
        {
            var deferred = m_DefferedTypeRegistrations.ToList();
            m_DefferedTypeRegistrations.Clear();
            foreach (Tuple<TypeSpecNode, STLib.Type, Namespace> t in deferred)
            {
                // The namespace recorded at deferral time is pushed back so that
                // AddElementToNamespace links the type where it was declared.
                m_NamespacesStack.Push(t.Item3);
                MergeWithSEquiv(t.Item1, t.Item2);
                m_NamespacesStack.Pop();
            }
        }

        /// <summary>
        /// A named spec is linked by name; an anonymous one goes through structural merging.
        /// </summary>
        private void AddOrMergeWithSEquiv(TypeSpecNode node, STLib.Type type)
        {
            if (node.Parent is TypeLED)
                AddElementToNamespace(node, type);
            else
                MergeWithSEquiv(node, type);
        }

        /// <summary>
        /// A named derived spec, one whose parent is a TypeLED, is an alias with its own
        /// DerivedType. An anonymous one is just a reference, and its metadata becomes the found
        /// type itself.
        /// </summary>
        public bool OnVisiting(DerivedTypeSpecNode node)
        {
            var named = node.Parent is TypeLED ? (TypeLED)(node.Parent) : null;
            if (m_CurrentPhase == Phase.First)
            {
                // Anonymous derived specs create nothing in phase one.
                if (named != null)
                    AddElementToNamespace(node, new STLib.DerivedType());

                return false;
            }
            else if (m_CurrentPhase == Phase.Second)
            {
                if (named != null)
                {
                    // The alias shell created in phase one.
                    STLib.DerivedType type = (STLib.DerivedType)node.Metadata;
                    var basetype = FindInScope(node.BaseType);
                    if (basetype is STLib.InterfaceType)
                    {
                        node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                        type.BaseType = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.BaseType);
                        SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("interfaces are not allowed to have an initialization and it is not allowed to derive from them"));
                    }
                    else if (basetype is RALROVO.SharkPLC.Compiler.STLib.Type)
                    {
                        // The edge alias-to-base refuses cycles. For example, TYPE A : B and TYPE
                        // B : A fails on the second edge.
                        if (TCDependencies.AddEdge(type, (STLib.Type)basetype))
                            type.BaseType = (RALROVO.SharkPLC.Compiler.STLib.Type)basetype;
                        else
                        {
                            type.BaseType = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.BaseType);
                            SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("definition of {0:p} creates a dependency circle among types. Check how {1:p} refers to {0:p}"), type, basetype);
                            node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                        }
                    }
                    else
                    {
                        node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                        type.BaseType = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.BaseType);
                        ReportMissingType(node, node.BaseType, basetype);
                    }
                }
                else
                {
                    // Anonymous use: the referenced type is used directly, so no new type is
                    // created or merged.
                    var basetype = FindInScope(node.BaseType);
                    if (basetype is STLib.InterfaceType)
                    {
                        node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                        node.Metadata = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.BaseType);
                        SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("interfaces are not allowed to have an initialization and it is not allowed to derive from them nor use them directly."));

                    }
                    else if (basetype is RALROVO.SharkPLC.Compiler.STLib.Type)
                    {
                        node.Metadata = basetype;
                    }
                    else
                    {
                        node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                        node.Metadata = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.BaseType);
                        ReportMissingType(node, node.BaseType, basetype);
                    }
                }

                return !node.IsIgnored(CompilationPhases.Analysis);

            }
            else
                return !node.IsIgnored(CompilationPhases.Analysis);
        }

        /// <summary>
        /// String specs hold a fixed length. An over-long length is reported but still stored, and
        /// the type stays valid.
        /// </summary>
        public bool OnVisiting(StringTypeSpecNode node)
        {
            if (m_CurrentPhase == Phase.First)
            {
                STLib.StringType str = new STLib.StringType();
                str.Length = node.Len;

                if (node.Len > 16384)
                    SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("custom string size exceeded allowed maximal limit {0}"), 16384);

                node.Metadata = str;

                if (node.Parent is TypeLED)
                    AddElementToNamespace(node, str);

                return false;
            }
            else if (m_CurrentPhase == Phase.Second)
            {

                // Anonymous strings are merged in phase two, so STRING[10] used twice resolves to
                // one type.
                if (!(node.Parent is TypeLED))
                {
                    MergeWithSEquiv(node, (STLib.Type)node.Metadata);
                }

                // String specs are always walked in phases two and three.
                return true;
            }
            else
                return true;
        }
        #endregion
        #region Functional elements - FB, Method, Function, InitialValues
        /// <summary>
        /// Pushed so that variable groups inside know they are in an FB.
        /// </summary>
        public bool OnVisiting(FunctionBlockLED node)
        {
            m_ScopesStack.Push(node);

            return true;
        }

        /// <summary>
        /// Runs after all children, so each variable group already carries its variable list and
        /// each method its Method object.
        /// </summary>
        public void OnVisited(FunctionBlockLED node)
        {
            // The scope is popped before registration, so the FB itself is linked into the
            // enclosing namespace.
            m_ScopesStack.Pop();

            if (m_CurrentPhase == Phase.First)
            {
                // The FB type exists from phase one on, so other declarations can reference it in
                // phase two.
                STLib.FunctionBlockType fb = new STLib.FunctionBlockType() { NameIdentifier = CasePreservingIdentifier.Create(node.Name) };
                AddLibElementToNamespace(node, fb);
            }
            else if (m_CurrentPhase == Phase.Second)
            {
                // Recorded for the phase-three checks and init/finish filling.
                m_FbsVals.Add(node);
                STLib.FunctionBlockType fb = (STLib.FunctionBlockType)node.Metadata;

                // Tracks interfaces already listed so that a repeated entry is reported and not
                // added twice.
                Hashtable h = new Hashtable();
                foreach (string[] i in node.Implements)
                {
                    var intf = FindInScope(i);
                    if (intf is RALROVO.SharkPLC.Compiler.STLib.InterfaceType)
                    {
                        if (h.ContainsKey(intf))
                        {
                            SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("TODO ..."));
                            continue;
                        }
                        h[intf] = null;
                        fb.Implements.Add((RALROVO.SharkPLC.Compiler.STLib.InterfaceType)intf);
                    }
                    else
                        this.ReportMissingElement(node, "cannot find interface {0:p}", "found {0:p} instead of interface", i, intf);
                }

                // The super block may be an FB or an alias of one. The alias is kept in
                // SuperBlockOrigType, and the unwrapped FB in SuperBlock.
                if (node.Super != null)
                {
                    var super = FindInScope(node.Super);
                    if (super is STLib.Type && BackendHelpers.GetTypeBaseType((STLib.Type)super) is STLib.FunctionBlockType)
                    {
                        // The edge FB-to-super refuses inheritance cycles. On failure, SuperBlock
                        // stays null, and the block then receives its own en/eno below.
                        if (TCDependencies.AddEdge(fb, (STLib.Type)super))
                        {
                            fb.SuperBlockOrigType = (STLib.Type)super;
                            fb.SuperBlock = (STLib.FunctionBlockType)BackendHelpers.GetTypeBaseType((STLib.Type)super);
                        }
                        else
                        {
                            SemanticMessage.EmitError(node, CompilerMessageCode.TypeDependencyCycle, GT._("definition of {0:p} creates a dependency cycle between itself and {1:p}. Check how {1:p} refers to {0:p}"), fb, super);
                        }
                    }
                    else
                        this.ReportMissingElement(node, "cannot find function block {0:p}", "super block has to be an FB or FB with initialization, but found {0:p} instead of function block", node.Super, super);
                }

                // Only a block with no super gets its own en/eno variables; derived blocks inherit
                // them from the chain.
                if (fb.SuperBlock == null)
                {
                    this.LinkElements(fb, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("eno"), Type = STLib.ElementaryType.Bool, VarKind = STLib.Variable.Kind.Out, IsEnEno = true }, false, false);
                    this.LinkElements(fb, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("en"), Type = STLib.CustomElementaryTypes.EnBool, VarKind = STLib.Variable.Kind.In, IsEnEno = true }, false, false);
                }

                foreach (VarDeclGroupNode gr in node.VariableGroups)
                {
                    foreach (STLib.Variable v in (List<STLib.Variable>)gr.Metadata)
                    {

                        // User variables named EN or ENO are rejected because they would clash
                        // with the implicit ones.
                        if (v.NameIdentifier.Equals(CommonStIdentifiers.EN))
                            SemanticMessage.EmitError(gr, CompilerMessageCode.TypeStructureConstraintBreach, GT._("variable cannot be named {0} because of conflicting FB's {0} variable"), v.NameIdentifier.Value);
                        else if (v.NameIdentifier.Equals(CommonStIdentifiers.ENO))
                            SemanticMessage.EmitError(gr, CompilerMessageCode.TypeStructureConstraintBreach, GT._("variable cannot be named {0} because of conflicting FB's {0} variable"), v.NameIdentifier.Value);
                        else if (!TCDependencies.AddEdge(fb, v.Type))
                            SemanticMessage.EmitError(node, CompilerMessageCode.TypeDependencyCycle, GT._("the type of variable {0} creates cycle between {1:p} and the {2:p}. Use REFERENCE TO {2:p} instead."), v.NameIdentifier.Value, v.Type, fb);
                        else if (!LinkElements(fb, v, false, false))
                            SemanticMessage.EmitError(gr, CompilerMessageCode.MemberCollision, GT._("there is already declared variable of name {0}"), v.NameIdentifier.Value);
                    }

                }

                // Method objects were set as metadata when each MethodNode was visited as a child,
                // before this handler.
                foreach (MethodNode m in node.Methods)
                {
                    if (!LinkElements(fb, (STLib.Method)m.Metadata, false, false))
                        SemanticMessage.EmitError(m, CompilerMessageCode.MemberCollision, GT._("there is already declared method of the name {0}"), m.Name);
                }
            }

        }

        /// <summary>
        /// Pushed so that variable groups inside know they belong to a method, and IsInScope can
        /// tell interface methods apart.
        /// </summary>
        public bool OnVisiting(MethodNode node)
        {
            m_ScopesStack.Push(node);
            return true;
        }

        /// <summary>
        /// Methods are built in phase two after their variable groups were visited. The enclosing
        /// FB, interface or program links them.
        /// </summary>
        public void OnVisited(MethodNode node)
        {
            m_ScopesStack.Pop();

            if (m_CurrentPhase != Phase.First)
            {
                if (m_CurrentPhase == Phase.Second)
                {

                    // Stays null when no return type is declared; then no return variable is added
                    // and the prototype has no result.
                    RALROVO.SharkPLC.Compiler.STLib.Type ret = null;
                    if (node.ReturnType != null)
                    {
                        var oret = FindInScope(node.ReturnType);
                        if (oret is RALROVO.SharkPLC.Compiler.STLib.InterfaceType)
                        {
                            ret = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.ReturnType);
                            SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("interfaces are not allowed as return values of methods and functions"));
                        }
                        else if (oret is STLib.Type)
                            ret = (STLib.Type)oret;
                        else
                        {
                            ret = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.ReturnType);
                            ReportMissingType(node, node.ReturnType, oret);
                        }
                    }


                    STLib.Method method = new STLib.Method();
                    method.NameIdentifier = CasePreservingIdentifier.Create(node.Name);
                    method.Virtual = node.Virtual;
                    method.MethodType = node.BlockKind;

                    // Every method gets implicit en/eno variables, linked before the user
                    // variables so that name clashes with them can be reported.
                    this.LinkElements(method, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("eno"), Type = STLib.ElementaryType.Bool, VarKind = STLib.Variable.Kind.Out, IsEnEno = true }, false, false);
                    this.LinkElements(method, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("en"), Type = STLib.CustomElementaryTypes.EnBool, VarKind = STLib.Variable.Kind.In, IsEnEno = true }, false, false);


                    foreach (VarDeclGroupNode gr in node.VariableGroups)
                    {
                        foreach (STLib.Variable v in (List<STLib.Variable>)gr.Metadata)
                        {
                            // A variable may not share the method's name, because that name is
                            // used for the return variable.
                            if (v.NameIdentifier.Equals(method.NameIdentifier))
                                SemanticMessage.EmitError(gr, CompilerMessageCode.MemberCollision, GT._("variable can not have a name of containing method"));
                            else if (v.NameIdentifier.Equals(CommonStIdentifiers.EN))
                                SemanticMessage.EmitError(gr, CompilerMessageCode.MemberCollision, GT._("variable cannot be named {0} because of conflicting method's {0} variable"), v.NameIdentifier.Value);
                            else if (v.NameIdentifier.Equals(CommonStIdentifiers.ENO))
                                SemanticMessage.EmitError(gr, CompilerMessageCode.MemberCollision, GT._("variable cannot be named {0} because of conflicting method's {0} variable"), v.NameIdentifier.Value);
                            else if (!LinkElements(method, v, false, false))
                                SemanticMessage.EmitError(gr, CompilerMessageCode.MemberCollision, GT._("there is already declared variable of name {0}"), v.NameIdentifier.Value);
                        }
                    }

                    // The prototype is created from the variables present at this point, before
                    // the return variable is added; the return type is passed separately.
                    method.Prototype = STLib.FunctionPrototype.CreateFunctionPrototype(method.Variables, ret);

                    // The result is stored in an output variable named like the method.
                    if (ret != null)
                        LinkElements(method, new STLib.Variable() { NameIdentifier = method.NameIdentifier, Type = ret, VarKind = STLib.Variable.Kind.Out }, false, false);

                    // Read back by OnVisited of the enclosing FB, program or interface.
                    node.Metadata = method;
                }
            }
        }

        /// <summary>
        /// Pushed so that variable groups inside know they are in a function.
        /// </summary>
        public bool OnVisiting(FunctionLED node)
        {
            m_ScopesStack.Push(node);

            return true;
        }

        /// <summary>
        /// Functions are created and linked in phase two only. Other declarations cannot reference
        /// them as types, so no phase-one shell is needed.
        /// </summary>
        public void OnVisited(FunctionLED node)
        {
            m_ScopesStack.Pop();

            if (m_CurrentPhase != Phase.First)
            {
                if (m_CurrentPhase == Phase.Second)
                {

                    STLib.Function fun = new STLib.Function() { NameIdentifier = CasePreservingIdentifier.Create(node.Name) };
                    RALROVO.SharkPLC.Compiler.STLib.Type ret;
                    // Unlike methods, a function's return type is always looked up.
                    var oret = FindInScope(node.ReturnType);
                    if (oret is RALROVO.SharkPLC.Compiler.STLib.InterfaceType)
                    {
                        ret = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.ReturnType);
                        SemanticMessage.EmitError(node, CompilerMessageCode.CallableStructureError, GT._("interfaces are not allowed as return values of methods and functions"));
                    }
                    else if (oret is STLib.Type)
                        ret = (STLib.Type)oret;
                    else
                    {
                        ret = new RALROVO.SharkPLC.Compiler.STLib.UnresolvedType(node.ReturnType);
                        ReportMissingType(node, node.ReturnType, oret);
                    }

                    this.LinkElements(fun, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("eno"), Type = STLib.ElementaryType.Bool, VarKind = STLib.Variable.Kind.Out, IsEnEno = true }, false, false);
                    this.LinkElements(fun, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("en"), Type = STLib.CustomElementaryTypes.EnBool, VarKind = STLib.Variable.Kind.In, IsEnEno = true }, false, false);


                    foreach (VarDeclGroupNode gr in node.VariableGroups)
                    {
                        foreach (STLib.Variable v in (List<STLib.Variable>)gr.Metadata)
                        {
                            // A variable may not share the function's name, which is used for the
                            // return variable linked below.
                            if (v.NameIdentifier.Equals(fun.NameIdentifier))
                                SemanticMessage.EmitError(gr, CompilerMessageCode.MemberCollision, GT._("variable can not have a name of containing function"));
                            else if (v.NameIdentifier.Equals(CommonStIdentifiers.EN))
                                SemanticMessage.EmitError(gr, CompilerMessageCode.MemberCollision, GT._("variable cannot be named {0} because of conflicting function's {0} variable"), v.NameIdentifier.Value);
                            else if (v.NameIdentifier.Equals(CommonStIdentifiers.ENO))
                                SemanticMessage.EmitError(gr, CompilerMessageCode.MemberCollision, GT._("variable cannot be named {0} because of conflicting function's {0} variable"), v.NameIdentifier.Value);
                            else if (!LinkElements(fun, v, false, false))
                                SemanticMessage.EmitError(gr, CompilerMessageCode.MemberCollision, GT._("there is already declared variable of name {0}"), v.NameIdentifier.Value);
                        }
                    }
                    // The prototype is built before the return variable is linked; the return type
                    // is passed separately.
                    fun.Prototype = STLib.FunctionPrototype.CreateFunctionPrototype(fun.Variables, ret);
                    LinkElements(fun, new STLib.Variable() { NameIdentifier = fun.NameIdentifier, Type = ret, VarKind = STLib.Variable.Kind.Out }, false, false);

                    // Linked into the enclosing namespace; a name collision is reported there.
                    AddLibElementToNamespace(node, fun);
                }
            }
        }

        /// <summary>
        /// Pushed so that variable groups inside know they are in a program.
        /// </summary>
        public bool OnVisiting(ProgramLED node)
        {
            m_ScopesStack.Push(node);
            return true;
        }

        public void OnVisited(ProgramLED node)
        {
            m_ScopesStack.Pop();

            if (m_CurrentPhase != Phase.First)
            {
                if (m_CurrentPhase == Phase.Second)
                {
                    // Programs get no implicit en/eno variables, unlike FBs, functions and
                    // methods.
                    STLib.Program prog = new STLib.Program() { NameIdentifier = CasePreservingIdentifier.Create(node.Name) };
                    m_ProgVals.Add(node);
                    foreach (VarDeclGroupNode gr in node.VariableGroups)
                    {
                        foreach (STLib.Variable v in (List<STLib.Variable>)gr.Metadata)
                        {
                            if (!LinkElements(prog, v, false, false))
                                SemanticMessage.EmitError(gr, CompilerMessageCode.MemberCollision, GT._("there is already declared variable of name {0}"), v.NameIdentifier.Value);
                        }
                    }
                    // Programs have no return type.
                    prog.Prototype = STLib.FunctionPrototype.CreateFunctionPrototype(prog.Variables, null);

                    // Sub-blocks must carry a Method as metadata, as produced by
                    // OnVisited(MethodNode).
                    foreach (ExecutableBlockNode m in node.SubBlocks)
                    {
                        if (!LinkElements(prog, (STLib.Method)m.Metadata, false, false))
                            SemanticMessage.EmitError(m, CompilerMessageCode.MemberCollision, GT._("there is already declared method of name {0}"), m.Name);
                    }

                    // Linked into the enclosing namespace after all members are attached.
                    AddLibElementToNamespace(node, prog);
                }
            }
        }


        /// <summary>
        /// Pushed so that methods inside use the stricter interface-method variable rules.
        /// </summary>
        public bool OnVisiting(InterfaceLED node)
        {
            m_ScopesStack.Push(node);

            return true;
        }

        public void OnVisited(InterfaceLED node)
        {
            m_ScopesStack.Pop();

            // Interfaces exist from phase one on so that FBs and other interfaces can reference
            // them in phase two.
            if (m_CurrentPhase == Phase.First)
            {
                STLib.InterfaceType interf = new STLib.InterfaceType() { NameIdentifier = CasePreservingIdentifier.Create(node.Name) };
                AddLibElementToNamespace(node, interf);
            }
            else if (m_CurrentPhase == Phase.Second)
            {
                // Recorded for the phase-three method-hiding check.
                m_IntsVals.Add(node);
                STLib.InterfaceType interf = (STLib.InterfaceType)node.Metadata;
                foreach (string[] i in node.Extends)
                {
                    var ext = FindInScope(i);
                    if (ext is RALROVO.SharkPLC.Compiler.STLib.InterfaceType)
                    {
                        // The edge interface-to-parent refuses extension cycles. For example, I1
                        // extends I2 and I2 extends I1 is rejected on the second edge.
                        if (TCDependencies.AddEdge(interf, (STLib.Type)ext))
                            interf.Extends.Add((RALROVO.SharkPLC.Compiler.STLib.InterfaceType)ext);
                        else
                            SemanticMessage.EmitError(node, CompilerMessageCode.TypeDependencyCycle, GT._("definition of {0:p} creates a dependency circle among types. Check how {1:p} refers to {0:p}"), interf, ext);

                    }
                    else
                        this.ReportMissingElement(node, "cannot find interface {0:p}", "super has to be an interface, but found {0:p} instead of interface", i, ext);
                }

                // Interface methods were built by OnVisited(MethodNode) as children; here they are
                // attached.
                foreach (MethodNode m in node.Methods)
                {
                    if (!LinkElements(interf, (STLib.Method)m.Metadata, false, false))
                        SemanticMessage.EmitError(m, CompilerMessageCode.MemberCollision, GT._("there is already declared method of the name {0}"), m.Name);
                }
            }
        }

        /// <summary>
        /// Checks a variable group's flags against its context before its declarations are visited.
        /// On any error the group is excluded, and OnVisited then produces an empty list or skips
        /// its globals.
        /// </summary>
        public bool OnVisiting(VarDeclGroupNode node)
        {
            bool error = false;
            if (m_CurrentPhase != Phase.First)
            {
                if (m_CurrentPhase == Phase.Second)
                {
                    VariableFlags validkinds = VariableFlags.None;
                    VariableFlags validmodifiers = VariableFlags.None;
                    VariableFlags ignoredmodifiers = VariableFlags.None;
                    // The context is the innermost scope node. If it matches none of the branches,
                    // validkinds stays None and any kind bit is reported.
                    if (m_ScopesStack.Peek() is FunctionBlockLED)
                    {
                        validkinds = m_ValidFBVariableKinds;
                        validmodifiers = m_ValidFBVariableFlags;
                        ignoredmodifiers = m_WarningFBVariableFlags;
                    }
                    else if (m_ScopesStack.Peek() is ProgramLED)
                    {
                        validkinds = m_ValidProgVariableKinds;
                        validmodifiers = m_ValidProgVariableFlags;
                        ignoredmodifiers = m_WarningProgVariableFlags;
                    }
                    else if (m_ScopesStack.Peek() is FunctionLED)
                    {
                        validkinds = m_ValidFunVariableKinds;
                        validmodifiers = m_ValidFunVariableFlags;
                        ignoredmodifiers = m_WarningFunVariableFlags;
                    }
                    else if (m_ScopesStack.Peek() is MethodNode)
                    {
                        // A method inside an interface allows only input, output or in-out groups,
                        // and no modifiers.
                        if (IsInScope<InterfaceLED>())
                        {
                            validkinds = m_ValidIntrmethVariableKinds;
                            validmodifiers = m_ValidIntrmethVariableFlags;
                            ignoredmodifiers = m_WarningIntrmethVariableFlags;
                        }
                        else
                        {
                            validkinds = m_ValidMethVariableKinds;
                            validmodifiers = m_ValidMethVariableFlags;
                            ignoredmodifiers = m_WarningMethVariableFlags;
                        }
                    }
                    else if (m_ScopesStack.Peek() is NamespaceNode)
                    {
                        validkinds = m_ValidGlobVariableKinds;
                        validmodifiers = m_ValidGlobVariableFlags;
                        ignoredmodifiers = m_WarningGlobVariableFlags;
                        // At namespace level the group must carry GLOBAL. For example, a plain VAR
                        // block there is reported here, and the check below then reports it again
                        // against the valid set.
                        if ((node.Flags & m_ValidGlobVariableKinds) == 0)
                        {
                            this.ReportVariableKindUnallowed(node, node.Flags & m_KindsMask, m_ValidGlobVariableKinds);
                            error = true;
                        }
                    }

                    // Reports kind bits outside the valid set. For example, in an FB a group with
                    // In and Global gives In|Global on the left but only In on the right, so it
                    // mismatches.
                    if ((node.Flags & m_KindsMask) != (node.Flags & validkinds))
                    {
                        this.ReportVariableKindUnallowed(node, node.Flags & m_KindsMask, validkinds);
                        error = true;
                    }

                    // Same check for modifiers: any modifier bit outside the context's valid set
                    // is an error.
                    if ((node.Flags & m_ModifiersMask) != (node.Flags & validmodifiers))
                    {
                        this.ReportVariableModifiersUnallowed(node, validmodifiers);
                        error = true;
                    }

                    // Accepted but superfluous modifiers are only warned about and do not set
                    // error.
                    if ((node.Flags & ignoredmodifiers) != 0)
                        SemanticMessage.EmitWarning(node, CompilerMessageCode.VariableModifiersSuperfluous, "given modifiers '{0}' are not necessary in the context.", (node.Flags & ignoredmodifiers).ToString());


                    VariableFlags validKindsLocation = VariableFlags.None;
                    // Picks the per-kind modifier set from the exact kind combination. Other
                    // combinations, such as In|Temp, leave None, so any modifier on them fails the
                    // next check.
                    switch (node.Flags & m_KindsMask)
                    {
                        case VariableFlags.None:
                            validKindsLocation = m_LocalAllowed;
                            break;
                        case VariableFlags.In:
                            validKindsLocation = m_InAllowed;
                            break;
                        case VariableFlags.Out:
                            validKindsLocation = m_OutAllowed;
                            break;
                        case VariableFlags.Out | VariableFlags.In:
                            validKindsLocation = m_InOutAllowed;
                            break;
                        case VariableFlags.Temp:
                            validKindsLocation = m_TempAllowed;
                            break;
                        case VariableFlags.External:
                            validKindsLocation = m_ExternalAllowed;
                            break;
                        case VariableFlags.Global:
                            validKindsLocation = m_GlobalAllowed;
                            break;
                    }

                    // For example, VAR_INPUT CONSTANT fails here because Const is not in
                    // m_InAllowed, even though FB context allows Const in general.
                    if ((node.Flags & m_ModifiersMask) != (node.Flags & validKindsLocation))
                    {
                        this.ReportVariableModifiersUnallowed(node, validKindsLocation);
                        error = true;
                    }

                    if (error)
                        node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                }
            }

            return true;
        }

        /// <summary>
        /// Runs after the declarations, so each VarDeclNode already holds its variable list.
        /// </summary>
        public void OnVisited(VarDeclGroupNode node)
        {
            if (m_CurrentPhase != Phase.First)
            {
                if (m_CurrentPhase == Phase.Second)
                {
                    // Globals are linked straight into the namespace. An excluded group adds
                    // nothing.
                    if (m_ScopesStack.Peek() is NamespaceNode)
                    {
                        if (node.IsIgnored(CompilationPhases.Analysis))
                            return;

                        foreach (VarDeclNode decl in node.Variables)
                        {
                            if (decl.Metadata != null)
                                foreach (STLib.Variable v in (List<STLib.Variable>)decl.Metadata)
                                    AddLibElementToNamespace(decl, v);

                        }
                    }
                    else
                    {
                        // For blocks, the variables are gathered into one list that the enclosing
                        // block's OnVisited links. An excluded group yields an empty list rather
                        // than none, so those loops still find a list.
                        List<STLib.Variable> varlist = new List<STLib.Variable>();
                        if (!node.IsIgnored(CompilationPhases.Analysis))
                        {
                            foreach (VarDeclNode decl in node.Variables)
                            {
                                if(decl.Metadata != null)
                                    varlist.AddRange((List<STLib.Variable>)decl.Metadata);
                            }
                        }
                        node.Metadata = varlist;
                    }

                }
            }
        }

        /// <summary>
        /// Builds one Variable per declared name, all sharing the declaration's resolved type.
        /// Kind, constness, persistency and edge modifier are taken from the group's flags.
        /// </summary>
        public void OnVisited(VarDeclNode node)
        {
            if (m_CurrentPhase != Phase.First)
            {
                if (m_CurrentPhase == Phase.Second)
                {
                    bool error = false;
                    // Without a type spec there is no type to use, so the declaration is excluded
                    // and gets no metadata. The group's OnVisited skips it because of the null
                    // check.
                    if (node.TypeSpec == null)
                    {
                        node.SetIgnoreIn(CompilationPhases.FromAnalysis);
                        return;
                    }
                    List<STLib.Variable> vars = new List<STLib.Variable>();
                    // Set before the loop so that the group collects a list even when every name
                    // fails.
                    node.Metadata = vars;

                    // The type spec was resolved as a child in this same phase, so its metadata is
                    // already the final or merged type.
                    var type = (STLib.Type)node.TypeSpec.Metadata;
                    foreach (string v in node.VarNames)

                    {
                        STLib.Variable.AccessModifiers access = STLib.Variable.AccessModifiers.None;
                        STLib.Variable.Kind kind = STLib.Variable.Kind.Local;
                        STLib.Variable.Modifiers mods = STLib.Variable.Modifiers.None;
                        STLib.Variable.Persistency persist = STLib.Variable.Persistency.Auto;
                        // Maps the kind bits to a variable kind. Unlisted combinations keep Local.
                        switch (node.Flags & m_KindsMask)
                        {
                            case VariableFlags.Global:
                                kind = STLib.Variable.Kind.Global;
                                break;
                            case VariableFlags.In | VariableFlags.Out:
                                kind = STLib.Variable.Kind.Inout;
                                break;
                            case VariableFlags.In:
                                kind = STLib.Variable.Kind.In;
                                break;
                            case VariableFlags.Out:
                                kind = STLib.Variable.Kind.Out;
                                // An FB cannot be an output variable.
                                if (type is STLib.FunctionBlockType)
                                {
                                    SemanticMessage.EmitError(node, CompilerMessageCode.CallableStructureError, GT._("function block is not allowed type for output variable"));
                                    error = true;
                                }
                                break;
                            case VariableFlags.External:
                                kind = STLib.Variable.Kind.External;
                                break;
                            case VariableFlags.Temp:
                                kind = STLib.Variable.Kind.Temp;
                                break;
                            default:
                                break;
                        }

                        // CONST is recorded as an access modifier. For an FB-typed variable it is
                        // an error; otherwise only a warning says constness is not enforced.
                        if ((node.Flags & VariableFlags.Const) == VariableFlags.Const)
                        {
                            access = STLib.Variable.AccessModifiers.Constant;
                            if (type is STLib.FunctionBlockType)
                            {
                                ReportVariableModifiersUnallowed(node, "a function block type is not allowed as variable type when CONST modifier is used", VariableFlags.None);
                                error = true;
                            }
                            else
                                SemanticMessage.EmitWarning(node, CompilerMessageCode.VariableModifiersNotImplemented, "CONST variable modifier is not fully supported at the moment and variable is treated as a normal variable");
                        }

                        // If both RETAIN and NON_RETAIN are set, neither case matches and
                        // persistency stays Auto.
                        switch (node.Flags & (VariableFlags.NonRetain | VariableFlags.Retain))
                        {
                            case VariableFlags.NonRetain:
                                persist = STLib.Variable.Persistency.NonRetain;
                                break;
                            case VariableFlags.Retain:
                                persist = STLib.Variable.Persistency.Retain;
                                break;

                            default:
                                break;
                        }

                        // If both edge flags are set, neither case matches and no edge modifier is
                        // applied.
                        switch (node.Flags & (VariableFlags.REdge | VariableFlags.FEdge))
                        {
                            case VariableFlags.FEdge:
                                {
                                    var par = node.Parent;
                                    bool found = false;
                                    // Walks up the tree to see whether the declaration sits
                                    // anywhere inside an FB.
                                    while (par != null)
                                    {
                                        if (par is FunctionBlockLED)
                                        {
                                            found = true;
                                            break;
                                        }

                                        par = par.Parent;
                                    }

                                    if (found)
                                    {
                                        // Edge detection needs a plain BOOL; any other type,
                                        // including an alias, is reported.
                                        if (!(type is STLib.ElementaryType) || ((STLib.ElementaryType)type).Type != STLib.ElementaryType.Kind.BOOL)
                                        {
                                            SemanticMessage.EmitError(node, CompilerMessageCode.VariableModifiersInvalid, GT._("F_EDGE variable modifier is not allowed for type {0:p}"), type);
                                            error = true;
                                        }
                                        else
                                            SemanticMessage.EmitWarning(node, CompilerMessageCode.VariableModifiersNotImplemented, "F_EDGE variable modifier is not fully supported at the moment and variable is treated as a normal variable");

                                    }
                                    else
                                    {
                                        SemanticMessage.EmitError(node, CompilerMessageCode.VariableModifiersInvalid, GT._("F_EDGE variable modifier is only allowed for function block inputs"), type);
                                        error = true;
                                    }

                                    // The modifier is recorded even when an error was raised, but
                                    // an erroneous variable is not created.
                                    mods = STLib.Variable.Modifiers.FEdge;
                                }
                                break;
                            case VariableFlags.REdge:
                                {
                                    var par = node.Parent;
                                    bool found = false;
                                    while (par != null)
                                    {
                                        if (par is FunctionBlockLED)
                                        {
                                            found = true;
                                            break;
                                        }
                                        par = par.Parent;
                                    }

                                    if (found)
                                    {
                                        if (!(type is STLib.ElementaryType) || ((STLib.ElementaryType)type).Type != STLib.ElementaryType.Kind.BOOL)
                                        {
                                            SemanticMessage.EmitError(node, CompilerMessageCode.VariableModifiersInvalid, GT._("R_EDGE variable modifier is not allowed for type {0:p}"), type);
                                            error = true;
                                        }
                                        else
                                            SemanticMessage.EmitWarning(node, CompilerMessageCode.VariableModifiersNotImplemented, "R_EDGE variable modifier is not fully supported at the moment and variable is treated as a normal variable");
                                    }
                                    else
                                    {
                                        SemanticMessage.EmitError(node, CompilerMessageCode.VariableModifiersInvalid, GT._("R_EDGE variable modifier is only allowed for function block inputs"), type);
                                        error = true;
                                    }


                                    mods = STLib.Variable.Modifiers.REdge;

                                }
                                break;
                            default:
                                break;
                        }

                        // Interfaces are usable only through references or pointers.
                        if (type is STLib.InterfaceType)
                        {
                            SemanticMessage.EmitError(node, CompilerMessageCode.VariableTypeInvalid, GT._("interface is not allowed to be directly used. Use reference instead"));
                        }

                        // error is declared outside the loop, so once set it also suppresses later
                        // names of the same declaration; the checks are identical for each name
                        // anyway.
                        if (!error)
                        {
                            RALROVO.SharkPLC.Compiler.STLib.Variable var = new RALROVO.SharkPLC.Compiler.STLib.Variable()
                            {
                                NameIdentifier = CasePreservingIdentifier.Create(v),
                                Type = type,
                                VarAccessModifiers = access,
                                VarKind = kind,
                                VarModifiers = mods,
                                VarPersistency = persist,
                            };

                            vars.Add(var);

                        }



                    }



                }
            }
        }

        /// <summary>
        /// Attaches an evaluated initializer based on the grandparent node. node.Parent is the type
        /// spec, and its parent decides the target: a TypeLED sets the type's default, a
        /// VarDeclNode sets each declared variable, and a field spec sets that field. A nested
        /// initializer keeps the value in its own metadata for the enclosing initializer to
        /// collect.
        /// </summary>
        private void AssignInitialValue(InitialValueNode node, RALROVO.SharkPLC.Compiler.STLib.InitialValue val, STLib.Type type)
        {
            ITree parent = node.Parent.Parent;

            if (parent is TypeLED)
            {
                // The value becomes the named type's default initial value.
                type.InitialValue = val;
            }
            else if (parent is VarDeclNode)
            {
                // Every variable of the declaration shares the same value object, and its type is
                // unwrapped to the base type.
                foreach (RALROVO.SharkPLC.Compiler.STLib.Variable v in (parent as VarDeclNode).Metadata as IEnumerable<RALROVO.SharkPLC.Compiler.STLib.Variable>)
                {
                    v.InitialValue = val;
                    v.Type = BackendHelpers.GetTypeBaseType(v.Type);
                }
            }

            else if (parent is StructureFieldSpecNode)
            {
                StructureFieldSpecNode fieldspec = (parent as StructureFieldSpecNode);

                // The StructureField stored by OnVisited(StructureTypeSpecNode) in phase two.
                RALROVO.SharkPLC.Compiler.STLib.StructureField field = fieldspec.TryGetMetadata<RALROVO.SharkPLC.Compiler.STLib.StructureField>();
                field.InitialValue = val;
                field.Type = BackendHelpers.GetTypeBaseType(field.Type);

            }
            else
                node.Metadata = val;
        }

        /// <summary>
        /// Evaluates a constant initializer in phase three against its expected type. That type is
        /// the parent spec's type when written explicitly, otherwise the element or field type
        /// pushed by the enclosing array or structure initializer.
        /// </summary>
        public bool OnVisiting(SimpleInitialValueNode node)
        {
            if (m_CurrentPhase == Phase.Third)
            {
                RALROVO.SharkPLC.Compiler.STLib.Type ty;
                if (node.Parent is TypeSpecNode) // there was an explicit type-spec
                    ty = (RALROVO.SharkPLC.Compiler.STLib.Type)((TypeSpecNode)(node.Parent)).Metadata;
                else
                    ty = m_TypesStack.Peek();

                // Constant evaluation also resolves names through ScopesStack, so enumeration
                // literals and constants from imports can be used.
                RALROVO.SharkPLC.Compiler.STLib.SimpleInitialvalue val = node.Value.ConstantGetInitval_(ty, m_Results, this.SearchTable, this.ScopesStack());
                // A null result leaves no metadata, which makes the enclosing structure or array
                // initializer give up.
                if (val != null)
                {
                    val.Type = BackendHelpers.GetTypeBaseType(ty);
                    AssignInitialValue(node, val, ty);
                }

            }
            // Constant initializers have no children to walk.
            return false;
        }

        /// <summary>
        /// Looks up the initialized field in the structure or FB on top of the type stack and
        /// pushes its type for the value below it. The push happens even on failure, so that
        /// OnVisited's pop stays paired with it.
        /// </summary>
        public bool OnVisiting(StructureFieldInitialValueNode node)
        {
            if (m_CurrentPhase == Phase.Third)
            {

                bool fail = true;
                CanonicalIdentifier name = CanonicalIdentifier.Create(node.FieldName);
                // Structures are searched by field; anything else on the stack is treated as an FB
                // and cast accordingly.
                if (m_TypesStack.Peek() is STLib.StructureType)
                {
                    STLib.StructureType definition = (STLib.StructureType)m_TypesStack.Peek();

                    RALROVO.SharkPLC.Compiler.STLib.Type type = null;
                    foreach (STLib.StructureField i in definition.Fields)
                    {
                        if (i.NameIdentifier.Equals(name))
                        {
                            type = i.Type;
                            fail = false;
                            break;
                        }
                    }
                    m_TypesStack.Push(type);

                    if (fail)
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.InitializerFieldNotFound, GT._("cannot find given field in {0:p}"), definition);
                        return false;
                    }
                    else
                        return true;
                }
                else
                {
                    STLib.FunctionBlockType blockType = (STLib.FunctionBlockType)m_TypesStack.Peek();
                    RALROVO.SharkPLC.Compiler.STLib.Type type = null;
                    // FB variables are searched through the whole super chain, so inherited inputs
                    // can be initialized.
                    foreach (STLib.Variable i in blockType.GetSelfAndSuperVariables())
                    {
                        if (i.NameIdentifier.Equals(name))
                        {
                            type = i.Type;
                            fail = false;
                            break;
                        }
                    }
                    m_TypesStack.Push(type);

                    if (fail)
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.InitializerFieldNotFound, GT._("cannot find given variable name in function block {0:p}"), blockType);
                        return false;
                    }
                    else
                        return true;
                }
            }
            // Outside phase three the field initializer is not walked.
            return false;
        }
        public void OnVisited(StructureFieldInitialValueNode node)
        {
            if (m_CurrentPhase == Phase.Third)
            {
                m_TypesStack.Pop();
            }
        }

        /// <summary>
        /// Pushes the expected type for a structure initializer so that its field initializers can
        /// look up their fields. An alias is unwrapped until a structure or FB is reached. Anything
        /// else is pushed and not walked, and OnVisited reports it.
        /// </summary>
        public bool OnVisiting(StructureInitialValueNode node)
        {
            if (m_CurrentPhase == Phase.Third)
            {
                RALROVO.SharkPLC.Compiler.STLib.Type ty;
                if (node.Parent is TypeSpecNode) // there was a explicit type-spec
                    ty = (RALROVO.SharkPLC.Compiler.STLib.Type)((TypeSpecNode)(node.Parent)).Metadata;
                else
                    ty = m_TypesStack.Peek();

                // A direct structure is used as it is. Otherwise the base type is taken.
                if (!(ty is STLib.StructureType))
                {
                    var bt = BackendHelpers.GetTypeBaseType(ty);
                    ty = bt;

                    // there may be ALIAS
                    if (!(bt is STLib.StructureType) && !(ty is STLib.FunctionBlockType))
                    {
                        // The base is unwrapped once more; if it is still not an FB, the walk
                        // stops here.
                        ty = BackendHelpers.GetTypeBaseType(ty);
                        if (!(ty is STLib.FunctionBlockType))
                        {
                            // Pushed despite the failure so that OnVisited's pop finds a matching
                            // entry.
                            m_TypesStack.Push(ty);
                            return false;
                        }
                    }
                }

                m_TypesStack.Push(ty);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Pops its own entry first, so Peek then shows the type expected by the enclosing context,
        /// which is recomputed exactly as in OnVisiting.
        /// </summary>
        public void OnVisited(StructureInitialValueNode node)
        {
            if (m_CurrentPhase == Phase.Third)
            {
                m_TypesStack.Pop();
                RALROVO.SharkPLC.Compiler.STLib.Type ty;
                if (node.Parent is TypeSpecNode) // there was a explicit type-spec
                    ty = (RALROVO.SharkPLC.Compiler.STLib.Type)((TypeSpecNode)(node.Parent)).Metadata;
                else
                    ty = m_TypesStack.Peek();

                // Accepts structures and FBs, directly or through an alias. For any other type the
                // initializer is reported as invalid.
                if (ty is STLib.StructureType || BackendHelpers.GetTypeBaseType(ty) is STLib.StructureType ||
                    ty is STLib.FunctionBlockType || BackendHelpers.GetTypeBaseType(ty) is STLib.FunctionBlockType)
                {
                    STLib.StructInitialvalue val = new STLib.StructInitialvalue();
                    val.Type = BackendHelpers.GetTypeBaseType(ty);

                    bool error = false;
                    // Collects each field's evaluated value. The first field whose value failed
                    // aborts the whole initializer without assigning it.
                    foreach (StructureFieldInitialValueNode i in node.FieldsInit)
                    {
                        if (i.Value.Metadata != null)
                            val.Values.Add(new STLib.StructInitialvalue.Initializator() { FieldName = CanonicalIdentifier.Create(i.FieldName), Value = (STLib.InitialValue)i.Value.Metadata });
                        else
                        {
                            error = true;
                            break;
                        }
                    }

                    if (!error)
                        AssignInitialValue(node, val, ty);
                }
                else
                    SemanticMessage.EmitError(node, CompilerMessageCode.InitializerInvalid, GT._("invalid initializer for type {0:p}"), ty);
            }
        }

        /// <summary>
        /// For an array initializer, the element type is pushed so nested values evaluate against
        /// it. For ARRAY[1..3] OF INT the stack gets INT. A non-array type is pushed unchanged and
        /// not walked, and OnVisited reports it.
        /// </summary>
        public bool OnVisiting(ArrayInitalValueNode node)
        {
            if (m_CurrentPhase == Phase.Third)
            {
                STLib.Type ty;
                if (node.Parent is TypeSpecNode) // there was a explicit type-spec
                    ty = (STLib.Type)((TypeSpecNode)(node.Parent)).Metadata;
                else
                    ty = m_TypesStack.Peek();

                // The assignment inside the condition replaces ty with its base type when ty is
                // not an array itself, so an alias of an array also works.
                if (ty is STLib.ArrayType ||
                    (ty = BackendHelpers.GetTypeBaseType(ty)) is STLib.ArrayType)
                {
                    m_TypesStack.Push(((STLib.ArrayType)ty).ElementType);
                    return true;
                }
                else
                {
                    // Pushed only to keep OnVisited's pop paired.
                    m_TypesStack.Push(ty);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Pops the element type and recomputes the expected array type from the parent spec or the
        /// stack.
        /// </summary>
        public void OnVisited(ArrayInitalValueNode node)
        {
            if (m_CurrentPhase == Phase.Third)
            {
                m_TypesStack.Pop();
                STLib.Type ty;
                if (node.Parent is TypeSpecNode) // there was a explicit type-spec
                    ty = (STLib.Type)((TypeSpecNode)(node.Parent)).Metadata;
                else
                    ty = m_TypesStack.Peek();

                if (ty is STLib.ArrayType ||
                    BackendHelpers.GetTypeBaseType(ty) is STLib.ArrayType)
                {
                    STLib.ArrayInitialvalue val = new STLib.ArrayInitialvalue();
                    val.Type = BackendHelpers.GetTypeBaseType(ty);

                    bool error = false;
                    foreach (ArrayFieldInitalValueNode i in node.FieldsInit)
                    {
                        if (i.Value.Metadata != null)
                        {
                            // Arity is the repeat count. For example, 3(0) adds one entry with
                            // Arity 3. Counts of 1048576 or more are rejected, and the loop goes
                            // on so that later entries are still checked.
                            if (i.Arity < 1048576)
                                val.Values.Add(new STLib.ArrayInitialvalue.Initializator() { Arity = (int)i.Arity, Value = (STLib.InitialValue)i.Value.Metadata });
                            else
                            {
                                SemanticMessage.EmitError(node, CompilerMessageCode.InitializerInvalid, GT._("arity exceeded maximal allowed array extent {0}"), 1048576);
                                error = true;
                            }
                        }
                        else
                            error = true;
                    }

                    // Assigned only when every entry produced a value and no arity limit was hit.
                    if (!error)
                        AssignInitialValue(node, val, ty);
                }
                else
                    SemanticMessage.EmitError(node, CompilerMessageCode.InitializerInvalid, GT._("invalid initializer for type {0:p}"), ty);

            }
        }

        
        #region Spec. blocks checking
        /// <summary>
        /// Records which FBs and programs have already had implicit init/finish handling, so each
        /// is processed once. Only the presence of a key matters.
        /// </summary>
        private Dictionary<RALROVO.SharkPLC.Compiler.STLib.LibraryElement, bool> m_SpecBlockDeclCache = new Dictionary<STLib.LibraryElement, bool>();

        /// <summary>
        /// An FB whose variables hold an FB that has init (or finish) receives its own virtual init
        /// (or finish) method if it has none. Member FB types are filled first so their flags are
        /// settled, then the super block. For example, if FB A contains B and B has init while A
        /// has none, A gets a generated init with en/eno.
        /// </summary>
        private void FillFBSpecBlock(RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType type)
        {
            if (m_SpecBlockDeclCache.ContainsKey(type))
                return;

            foreach (RALROVO.SharkPLC.Compiler.STLib.Variable v in type.Variables)
            {
                STLib.FunctionBlockType fb;
                if ((fb = BackendHelpers.GetTypeBaseType(v.Type) as STLib.FunctionBlockType) != null)
                {
                    this.FillFBSpecBlock(fb);
                    // Skipped when this FB already has an init, so a user-written init is not
                    // duplicated.
                    if (fb.HasInit && !type.HasInit)
                    {
                        STLib.Method m = new STLib.Method() { NameIdentifier = CasePreservingIdentifier.Create("init"), MethodType = STLib.MethodType.Init, Virtual = true };
                        this.LinkElements(m, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("eno"), Type = STLib.ElementaryType.Bool, VarKind = STLib.Variable.Kind.Out, IsEnEno = true }, false, false);
                        this.LinkElements(m, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("en"), Type = STLib.CustomElementaryTypes.EnBool, VarKind = STLib.Variable.Kind.In, IsEnEno = true }, false, false);
                        m.Prototype = STLib.FunctionPrototype.CreateFunctionPrototype(m.Variables, null);
                        this.LinkElements(type, m, false, false);
                    }
                    if (fb.HasFinish && !type.HasFinish)
                    {
                        STLib.Method m = new STLib.Method() { NameIdentifier = CasePreservingIdentifier.Create("finish"), MethodType = STLib.MethodType.Finish, Virtual = true };
                        this.LinkElements(m, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("eno"), Type = STLib.ElementaryType.Bool, VarKind = STLib.Variable.Kind.Out, IsEnEno = true }, false, false);
                        this.LinkElements(m, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("en"), Type = STLib.CustomElementaryTypes.EnBool, VarKind = STLib.Variable.Kind.In, IsEnEno = true }, false, false);
                        m.Prototype = RALROVO.SharkPLC.Compiler.STLib.FunctionPrototype.CreateFunctionPrototype(m.Variables, null);
                        this.LinkElements(type, m, false, false);
                    }
                }
            }
            // The super chain is processed too, though inherited variables are not scanned for
            // this type.
            if (type.SuperBlock != null)
                this.FillFBSpecBlock(type.SuperBlock);

            // Marked as done only after its members and super are handled.
            m_SpecBlockDeclCache.Add(type, false);
        }

        /// <summary>
        /// Same rule as FillFBSpecBlock applied to a program's FB-typed variables. Programs have no
        /// super block.
        /// </summary>
        private void FillProgSpecBlock(RALROVO.SharkPLC.Compiler.STLib.Program prog)
        {
            if (m_SpecBlockDeclCache.ContainsKey(prog))
                return;
            foreach (RALROVO.SharkPLC.Compiler.STLib.Variable v in prog.Variables)
            {
                STLib.FunctionBlockType fb;
                if ((fb = BackendHelpers.GetTypeBaseType(v.Type) as STLib.FunctionBlockType) != null)
                {
                    this.FillFBSpecBlock(fb);
                    if (fb.HasInit && !prog.HasInit)
                    {
                        STLib.Method m = new STLib.Method() { NameIdentifier = CasePreservingIdentifier.Create("init"), MethodType = STLib.MethodType.Init, Virtual = true };
                        this.LinkElements(m, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("eno"), Type = STLib.ElementaryType.Bool, VarKind = STLib.Variable.Kind.Out, IsEnEno = true }, false, false);
                        this.LinkElements(m, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("en"), Type = STLib.CustomElementaryTypes.EnBool, VarKind = STLib.Variable.Kind.In, IsEnEno = true }, false, false);
                        m.Prototype = STLib.FunctionPrototype.CreateFunctionPrototype(m.Variables, null);
                        this.LinkElements(prog, m, false, false);
                    }
                    if (fb.HasFinish && !prog.HasFinish)
                    {
                        STLib.Method m = new STLib.Method() { NameIdentifier = CasePreservingIdentifier.Create("finish"), MethodType = STLib.MethodType.Finish, Virtual = true };
                        this.LinkElements(m, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("eno"), Type = STLib.ElementaryType.Bool, VarKind = STLib.Variable.Kind.Out, IsEnEno = true }, false, false);
                        this.LinkElements(m, new STLib.Variable() { NameIdentifier = CasePreservingIdentifier.Create("en"), Type = STLib.CustomElementaryTypes.EnBool, VarKind = STLib.Variable.Kind.In, IsEnEno = true }, false, false);
                        m.Prototype = STLib.FunctionPrototype.CreateFunctionPrototype(m.Variables, null);
                        this.LinkElements(prog, m, false, false);
                    }
                }
            }
            m_SpecBlockDeclCache.Add(prog, false);
        }

        /// <summary>
        /// Adds implicit init/finish methods to every FB and program gathered in phase two. It runs
        /// after CheckFBs, so the generated methods are not part of the method override checks.
        /// </summary>
        private void FinalizeDecls()
        {
            foreach (FunctionBlockLED i in m_FbsVals)
            {
                RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType fb = i.Metadata as RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType;
                this.FillFBSpecBlock(fb);
            }
            foreach (ProgramLED i in m_ProgVals)
            {
                RALROVO.SharkPLC.Compiler.STLib.Program prog = i.Metadata as RALROVO.SharkPLC.Compiler.STLib.Program;
                this.FillProgSpecBlock(prog);
            }
        }

        /// <summary>
        /// Builds each FB's prototype from its own and inherited variables, then checks the main
        /// body, variable hiding, method overrides and interface implementation.
        /// </summary>
        private void CheckFBs()
        {

            foreach (FunctionBlockLED i in m_FbsVals)
            {
                STLib.FunctionBlockType fb = i.Metadata as STLib.FunctionBlockType;
                fb.Prototype = STLib.FunctionPrototype.CreateFunctionPrototype(fb.GetSelfAndSuperVariables(), null);
                CheckFBMain(i, fb);
                CheckFBFields(i, fb);
                CheckFBMethods(i, fb);
                CheckFBInterfaceBinding(i, fb);
            }
        }

        /// <summary>
        /// A method whose name already exists in a super block must override it. Both methods must
        /// be virtual and their prototypes must match exactly; otherwise it is reported as hiding.
        /// </summary>
        private void CheckFBMethods(FunctionBlockLED node, STLib.FunctionBlockType type)
        {
            foreach (MethodNode i in node.Methods)
            {
                STLib.Method m = i.Metadata as STLib.Method;
                var result = SearchTable.FindAny<STLib.Method>(this.GetFBSuperScopes(type), m.NameIdentifier);
                if (result != null)
                {
                    if (result.Virtual && m.Virtual)
                    {
                        // For example, a virtual M(x : INT) in the super and a virtual M(x : DINT)
                        // here fail this comparison.
                        if (!(result.Prototype.IsEqual(m.Prototype)))
                            SemanticMessage.EmitError(i, CompilerMessageCode.CallableStructureError, GT._("method override shall have exact match in number and type of parameters"));
                    }
                    else
                        SemanticMessage.EmitError(i, CompilerMessageCode.CallableStructureError, GT._("hiding of methods is not allowed. Either do an override of virtual method or rename method"));
                }
            }
        }

        /// <summary>
        /// Applies only to a derived FB with its own main body. A virtual flag that differs from
        /// the super's is reported as hiding. A non-virtual super may not have its main body
        /// replaced.
        /// </summary>
        private void CheckFBMain(FunctionBlockLED node, STLib.FunctionBlockType type)
        {
            STLib.FunctionBlockType sb = type.SuperBlock;
            if (sb != null)
                if (type.LocalMain != null)
                {
                    if (sb.Virtual != type.Virtual)
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.CallableStructureError, GT._("main method is not allowed to hide main method of the super"));
                        return;
                    }
                    else if (!sb.Virtual)
                    {
                        SemanticMessage.EmitError(node, CompilerMessageCode.CallableStructureError, GT._("main method of super FB is not virtual. Derived blocks shall have empty body"));
                    }
                }

        }

        /// <summary>
        /// Any variable of this FB whose name already exists in the super chain is reported;
        /// inherited variables may not be redeclared.
        /// </summary>
        private void CheckFBFields(RALROVO.SharkPLC.Compiler.Ast.STNode node, STLib.FunctionBlockType type)
        {
            foreach (STLib.Variable i in type.Variables)
            {
                var result = SearchTable.FindAny<STLib.Variable>(this.GetFBSuperScopes(type), i.NameIdentifier);
                if (result != null)
                    SemanticMessage.EmitError(node, CompilerMessageCode.CallableStructureError, GT._("hiding of FB variables is not allowed"));
            }
        }

        /// <summary>
        /// Checks each interface listed in IMPLEMENTS, including the ones it extends.
        /// </summary>
        private void CheckFBInterfaceBinding(RALROVO.SharkPLC.Compiler.Ast.STNode node, STLib.FunctionBlockType type)
        {
            foreach (STLib.InterfaceType i in type.Implements)
                CheckFBInterfaceBinding(node, type, i);
        }

        /// <summary>
        /// Each interface method must exist in this FB or a super block with an exactly matching
        /// prototype. The check recurses through extended interfaces, so inherited interface
        /// methods are covered as well.
        /// </summary>
        private void CheckFBInterfaceBinding(RALROVO.SharkPLC.Compiler.Ast.STNode node, RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType type, RALROVO.SharkPLC.Compiler.STLib.InterfaceType intType)
        {
            foreach (RALROVO.SharkPLC.Compiler.STLib.Method m in intType.Methods)
            {
                var fbm = SearchTable.FindAny<STLib.Method>(this.GetFBSelfAndSuperScopes(type), m.NameIdentifier);
                if (fbm == null)
                    SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("interface method {0:p} is not implemented"), m);
                else if (!fbm.Prototype.IsEqual(m.Prototype))
                    SemanticMessage.EmitError(node, CompilerMessageCode.TypeStructureConstraintBreach, GT._("interface method {0:p} cannot be mapped to {1:p} due to parameter mismatch"), m, fbm);
            }

            foreach (RALROVO.SharkPLC.Compiler.STLib.InterfaceType i in intType.Extends)
                this.CheckFBInterfaceBinding(node, type, i);
        }

        /// <summary>
        /// Super chain of the FB, excluding the FB itself. Used to detect hiding.
        /// </summary>
        private IEnumerable<RALROVO.SharkPLC.Compiler.STLib.LibraryElement> GetFBSuperScopes(RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType type)
        {
            foreach (RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType fb in type.GetSuperChain())
                yield return fb;
            yield break;
        }

        /// <summary>
        /// The FB and its super chain, used where inherited implementations count.
        /// </summary>
        private IEnumerable<RALROVO.SharkPLC.Compiler.STLib.LibraryElement> GetFBSelfAndSuperScopes(RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType type)
        {
            foreach (RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType fb in type.GetSelfAndSuperChain())
                yield return fb;
            yield break;
        }

        /// <summary>
        /// Runs the interface method checks for every interface gathered in phase two.
        /// </summary>
        private void CheckIntss()
        {
            foreach (InterfaceLED i in m_IntsVals)
            {
                STLib.InterfaceType intr = i.Metadata as STLib.InterfaceType;

                CheckIntMethods(i, intr);
            }
        }

        /// <summary>
        /// An interface method may not repeat a name already defined by any interface it extends,
        /// directly or indirectly.
        /// </summary>
        private void CheckIntMethods(RALROVO.SharkPLC.Compiler.Ast.InterfaceLED node, RALROVO.SharkPLC.Compiler.STLib.InterfaceType type)
        {
            foreach (RALROVO.SharkPLC.Compiler.Ast.MethodNode i in node.Methods)
            {
                RALROVO.SharkPLC.Compiler.STLib.Method m = i.Metadata as RALROVO.SharkPLC.Compiler.STLib.Method;
                if (SearchTable.FindAny<STLib.Method>(this.GetInterfaceSuperScopes(type), m.NameIdentifier) != null)
                    SemanticMessage.EmitError(i, CompilerMessageCode.TypeStructureConstraintBreach, GT._("hiding of methods is not allowed. There is already such method defined in set of super interfaces"));
            }
        }

        /// <summary>
        /// All interfaces this one extends, as search scopes.
        /// </summary>
        private IEnumerable<RALROVO.SharkPLC.Compiler.STLib.LibraryElement> GetInterfaceSuperScopes(RALROVO.SharkPLC.Compiler.STLib.InterfaceType type)
        {
            foreach (RALROVO.SharkPLC.Compiler.STLib.InterfaceType intf in type.GetSuperSet())
                yield return intf;
            yield break;
        }
        #endregion
        #endregion
    }
}
