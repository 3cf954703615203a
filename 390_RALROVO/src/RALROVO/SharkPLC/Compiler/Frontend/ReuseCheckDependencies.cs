/*
 * Builds the dependency graph between syntax tree nodes that ReuseCheckByDeps later uses to spread
 * loss of reuse. Check runs this visitor over one compilation unit for the ReuseCheck phase. Each
 * node gets edges to its non-ignored children and to the nodes defining the library elements it
 * refers to. A node whose metadata is a library element, or a sequence of them, is recorded in
 * DefinitionMap as that element's definition. References seen before their definition are queued
 * in PendingDependencies and become edges once the definition node is visited, so definition and
 * use may appear in either order.
 */
using Antlr.Runtime.Tree;

using RALROVO.Core.Aop;
using RALROVO.Core.DataStructures;
using RALROVO.Core.Extensions;
using RALROVO.Core.VisitorPattern;
using SimpleTraverser = RALROVO.SharkPLC.Compiler.Ast.SimpleTraverser;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;

using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
    public class ReuseCheckDependencies : VisitorBase
    {
        private CompilationUnitNode  m_RootNode;
        private CompilationResults   m_Results;
        private DependencyGraph2<STNode> m_Dependencies;

        /// <summary>
        /// Maps each library element to the one node that defines it; Dictionary.Add throws if the
        /// same element is defined a second time.
        /// </summary>
        private Dictionary<LibraryElement, STNode> m_DefinitionMap;
        /// <summary>
        /// Nodes that referred to an element before its definition was seen. Lists are created on
        /// demand and are not emptied after their edges are added.
        /// </summary>
        private Dictionary<LibraryElement, List<STNode>> m_PendingDependencies;

        public CompilationResults Results
        {
            get { return m_Results; }
            private set { m_Results = value; }
        }
        public CompilationUnitNode RootNode
        {
            get { return m_RootNode; }
            private set { m_RootNode = value; }
        }

        public DependencyGraph2<STNode> Dependencies
        {
            get { return m_Dependencies; }
            private set { m_Dependencies = value; }
        }

        public Dictionary<LibraryElement, STNode> DefinitionMap
        {
            get { return m_DefinitionMap; }
            private set { m_DefinitionMap = value; }
        }

        public Dictionary<LibraryElement, List<STNode>> PendingDependencies
        {
            get { return m_PendingDependencies; }
            private set { m_PendingDependencies = value; }
        }

        protected ReuseCheckDependencies(CompilationResults results, CompilationUnitNode root) : base(true)
        {
            this.Results = results;
            RootNode = root;
            this.Dependencies = results.GetPassMetadata<DependencyGraph2<STNode>>("reusecheck.dependencies", () => new DependencyGraph2<STNode>());
            this.DefinitionMap = results.GetPassMetadata<Dictionary<LibraryElement, STNode>>("reusecheck.defmap", () => new Dictionary<LibraryElement, STNode>(10000));
            this.PendingDependencies = results.GetPassMetadata<Dictionary<LibraryElement, List<STNode>>>("reusecheck.pendingdependencies", () => new Dictionary<LibraryElement, List<STNode>>(10000));
        }

        public override bool OnVisiting(object o)
        {
            return true;
        }
        /// <summary>
        /// The first matching case wins, so the specific type-spec nodes precede TypeSpecNode and
        /// every specific node precedes the STNode catch-all; objects that are not STNodes are
        /// ignored.
        /// </summary>
        public override void OnVisited(object o)
        {
            switch (o)
            {
                case DerivedTypeSpecNode   a: OnVisited(a); break;
                case ReferenceTypeSpecNode a: OnVisited(a); break;
                case PointerTypeSpecNode   a: OnVisited(a); break;
                case ArrayTypeSpecNode     a: OnVisited(a); break;
                case SubrangeTypeSpecNode  a: OnVisited(a); break;
                case UsingNode             a: OnVisited(a); break;
                case NamespaceNode         a: OnVisited(a); break;
                case VarDeclGroupNode      a: OnVisited(a); break;
                case TypeSpecNode          a: OnVisited(a); break;
                case ExecutableBlockNode   a: OnVisited(a); break;
                case ExpressionNode        a: OnVisited(a); break;
                case STNode                a: OnVisited(a); break;
            }
        }

        public static void Check(CompilationResults results, CompilationUnitNode root)
        {
            SimpleTraverser tr = new SimpleTraverser(new ReuseCheckDependencies(results, root), CompilationPhases.ReuseCheck);
            tr.RunVisitorOn(root);
        }




        /// <summary>
        /// Generic handler: registers the node as the definition of each library element in its
        /// metadata and links every node waiting for that element to it. It then adds edges from
        /// the node to its children not ignored in the ReuseCheck phase.
        /// </summary>
        public void OnVisited(STNode node)
        {
            switch(node.Metadata)
            {
                case LibraryElement le:
                    DefinitionMap.Add(le, node);
                    // GetCreate yields an empty list when nothing was pending, in which case no
                    // edge is added.
                    RegisterNodeDependency(PendingDependencies.GetCreate(le), node);
                    break;
                case IEnumerable<LibraryElement> lel:
                    foreach(var le in lel)
                    {
                        DefinitionMap.Add(le, node);
                        RegisterNodeDependency(PendingDependencies.GetCreate(le), node);
                    }
                    break;
            }

            RegisterNodeDependency(node, node.Children.Where(c => !c.IsIgnored(CompilationPhases.ReuseCheck)));
        }
        /// <summary>
        /// A using directive depends only on the node defining the namespace it names, not on its
        /// children; any other metadata adds no edge.
        /// </summary>
        public void OnVisited(UsingNode node)
        {
            switch(node.Metadata)
            {
                case Namespace ns:
                    RegisterNodeDependency(node, ns);
                    break;
            }
        }
        /// <summary>
        /// Namespaces get no DefinitionMap entry here; they only link to their non-ignored
        /// children.
        /// </summary>
        public void OnVisited(NamespaceNode node)
        {
            RegisterNodeDependency(node, node.Children.Where(c => !c.IsIgnored(CompilationPhases.ReuseCheck)));
        }
        /// <summary>
        /// Same for variable declaration groups: no DefinitionMap entry, only child edges.
        /// </summary>
        public void OnVisited(VarDeclGroupNode node)
        {
            RegisterNodeDependency(node, node.Children.Where(c => !c.IsIgnored(CompilationPhases.ReuseCheck)));
        }
        /// <summary>
        /// A type spec that emits a type is handled as a definition by the generic handler; one
        /// that does not only links to its children.
        /// </summary>
        public void OnVisited(TypeSpecNode node)
        {
            if (node.EmitsType())
            {
                OnVisited((STNode)node);
                return;
            }

            RegisterNodeDependency(node, node.Children.Where(c => !c.IsIgnored(CompilationPhases.ReuseCheck)));
        }
        /// <summary>
        /// Like the generic handler, but statement children get no edge, so in ReuseCheckByDeps the
        /// block's reuse does not depend on the reuse of its statements.
        /// </summary>
        public void OnVisited(ExecutableBlockNode node)
        {
            switch(node.Metadata)
            {
                case LibraryElement le:
                    DefinitionMap.Add(le, node);
                    RegisterNodeDependency(PendingDependencies.GetCreate(le), node);
                    break;
                case IEnumerable<LibraryElement> lel:
                    foreach(var le in lel)
                    {
                        DefinitionMap.Add(le, node);
                        RegisterNodeDependency(PendingDependencies.GetCreate(le), node);
                    }
                    break;
            }

            RegisterNodeDependency(node, node.Children.Where(c => !(c is StatementNode) && !c.IsIgnored(CompilationPhases.ReuseCheck)));
        }
        /// <summary>
        /// Under a TypeLED with library-element metadata the node defines a DerivedType and depends
        /// on the definition of its base type. Elsewhere it names a type and depends on that type's
        /// definition node.
        /// </summary>
        public void OnVisited(DerivedTypeSpecNode node)
        {
            OnVisited((TypeSpecNode)node);
            if (node.Parent is TypeLED && node.Metadata is LibraryElement)
            {
                DerivedType dt = node.Metadata as DerivedType;
                RegisterNodeDependency(node, dt.BaseType);
            }
            else 
            {
                switch (node.Metadata)
                {
                    case LibraryElement el:
                        RegisterNodeDependency(node, el);
                        break;
                }
            }
        }

        /// <summary>
        /// The reference, pointer, array and subrange handlers share one pattern: treat the node as
        /// a type spec first, then depend on the definition of the type it is built from.
        /// </summary>
        public void OnVisited(ReferenceTypeSpecNode node)
        {
            OnVisited((TypeSpecNode)node);
            switch (node.Metadata)
            {
                case ReferenceType dt:
                    RegisterNodeDependency(node, dt.TargetType);
                    break;
            }
        }
        public void OnVisited(PointerTypeSpecNode node)
        {
            OnVisited((TypeSpecNode)node);
            switch (node.Metadata)
            {
                case PointerType dt:
                    RegisterNodeDependency(node, dt.TargetType);
                    break;
            }
        }
        public void OnVisited(ArrayTypeSpecNode node)
        {
            OnVisited((TypeSpecNode)node);
            switch (node.Metadata)
            {
                case ArrayType at:
                    RegisterNodeDependency(node, at.ElementType);
                    break;
            }
        }
        public void OnVisited(SubrangeTypeSpecNode node)
        {
            OnVisited((TypeSpecNode)node);
            switch (node.Metadata)
            {
                case SubrangeType st:
                    RegisterNodeDependency(node, st.IntegralType);
                    break;
            }
        }
        /// <summary>
        /// Links an expression to the definitions of the elements its ExpressionMetadata names,
        /// then applies the generic handler for its own metadata and children.
        /// </summary>
        public void OnVisited(ExpressionNode node)
        {
            ExpressionMetadata em = node.TryGetMetadata<ExpressionMetadata>();
            if (em != null)
            {
                RegisterNodeDependency(node, em.ExpressionObject);
                RegisterNodeDependency(node, em.ExpressionType);
                RegisterNodeDependency(node, em.OriginalExpressionType);
                RegisterNodeDependency(node, (LibraryElement)em.CallScope);
            }

            node.TryGetMetadata<FunctionInvocationDesc>();
            OnVisited((STNode)node);
        }


        /// <summary>
        /// Adds the edge at once when the element's definition node is already known; otherwise
        /// node is queued under element and linked when the definition is visited. If no definition
        /// is ever visited, the entry stays pending and no edge exists. Null elements are skipped.
        /// </summary>
        private void RegisterNodeDependency(STNode node, LibraryElement element)
        {
            if (element == null) return;
            STNode def = null;
            if (DefinitionMap.TryGetValue(element, out def))
            {
                Dependencies.AddEdge(node, def);
            }
            else
            {
                PendingDependencies.GetCreate(element).Add(node);
            }
        }
        /// <summary>
        /// Passes the single node and the sequence to AddEdge in that order, the same shape used
        /// for parent-to-child links.
        /// </summary>
        private void RegisterNodeDependency(STNode dependsOn, IEnumerable<STNode> nodes)
        {
            Dependencies.AddEdge(dependsOn, nodes);
        }
        /// <summary>
        /// The opposite shape: each node in the sequence is paired with the single node, used to
        /// link pending references to a newly registered definition.
        /// </summary>
        private void RegisterNodeDependency(IEnumerable<STNode> dependsOn, STNode node)
        {
            Dependencies.AddEdge(dependsOn, node);
        }

        private void Test(bool b)
        {

        }
    }
}
