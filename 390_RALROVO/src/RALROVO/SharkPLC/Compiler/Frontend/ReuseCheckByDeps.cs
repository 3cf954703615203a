/*
 * Propagates loss of reuse through the dependency graph that ReuseCheckDependencies stores in the
 * compilation results. Check walks the graph in the order returned by GetOrdering. A node keeps
 * reuse only when every adjacent node still has its Reuse flag set. Every library element in its
 * metadata must also resolve to a definition node or have a parent element. A node that fails is
 * marked not reusable and is no longer ignored in the ReuseCheck phase, and unless it is a using
 * directive its metadata and reuse information are discarded. Because each node reads its
 * neighbours' flags, a node only sees losses made earlier in that ordering.
 */
using Antlr.Runtime.Tree;

using RALROVO.Core.Aop;
using RALROVO.Core.DataStructures;
using RALROVO.Core.Extensions;
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;

using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
    public class ReuseCheckByDeps : VisitorBase
    {
        private CompilationUnitNode  m_RootNode;
        private CompilationResults   m_Results;
        private DependencyGraph2<STNode> m_Dependencies;

        private Dictionary<LibraryElement, STNode> m_DefinitionMap;
        private Dictionary<LibraryElement, List<STNode>> m_PendingDependencies;

        /// <summary>
        /// Memoizes IsValid per library element for the life of this instance, so an element shared
        /// by many nodes is evaluated once per Check call.
        /// </summary>
        private Dictionary<LibraryElement, bool> m_IsValidCache;

        public CompilationResults Results
        {
            get { return m_Results; }
            private set { m_Results = value; }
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

        protected ReuseCheckByDeps(CompilationResults results) : base(true)
        {
            this.Results = results;
            // The same keys are read by ReuseCheckDependencies, so this pass works on the graph,
            // definition map and pending lists built there; the factories give empty ones when
            // nothing is stored under a key.
            this.Dependencies = results.GetPassMetadata<DependencyGraph2<STNode>>("reusecheck.dependencies", () => new DependencyGraph2<STNode>());
            this.DefinitionMap = results.GetPassMetadata<Dictionary<LibraryElement, STNode>>("reusecheck.defmap", () => new Dictionary<LibraryElement, STNode>());
            this.PendingDependencies = results.GetPassMetadata<Dictionary<LibraryElement, List<STNode>>>("reusecheck.pendingdependencies", () => new Dictionary<LibraryElement, List<STNode>>());
            m_IsValidCache = new Dictionary<LibraryElement, bool>(10000);
        }

        /// <summary>
        /// Returns true for every node, so this visitor filters nothing itself.
        /// </summary>
        public override bool OnVisiting(object o)
        {
            return true;
        }
        public override void OnVisited(object o)
        {
            switch (o)
            {
                case ExpressionNode a: OnVisited(a); break;
                case STNode a:         OnVisited(a); break;
            }
        }
        public static void Check(CompilationResults results)
        {
            ReuseCheckByDeps rc = new ReuseCheckByDeps(results);

            // The runtime type is tested explicitly because overloads are chosen at compile time:
            // without the pattern an ExpressionNode would reach the STNode overload and skip its
            // expression metadata checks.
            foreach(STNode node in rc.Dependencies.GetOrdering())
            {
                if (node is ExpressionNode exprn)
                {
                    rc.OnVisited(exprn);
                }
                else
                {
                    rc.OnVisited(node);
                }
            }
        }

        /// <summary>
        /// A non-expression node fails as soon as one adjacent node has lost reuse. Otherwise it
        /// fails if any library element in its metadata, single or in a sequence, fails IsValid.
        /// </summary>
        public void OnVisited(STNode node)
        {
            List<DependencyGraph2<STNode>.Node> dnodes  = Dependencies.GetAdjacentNodes(node);
            ReuseInfo info  = node.GetReuseInfo();
            bool valid = true;
            for(int i = 0; i < dnodes.Count; ++i)
            {
                valid &= dnodes[i].Payload.GetReuseInfo().Reuse;
                // Stops at the first adjacent node without reuse, since the result cannot turn
                // true again.
                if (!valid) break;
            }

            if (valid)
            {
                switch (node.Metadata)
                {
                    case LibraryElement el:                                          valid &= IsValid(el); break;
                    case IEnumerable<LibraryElement> els: foreach (var e in els) valid &= IsValid(e); break;
                }
            }

            // Only nodes that still claim reuse are changed, so visiting a node again has no
            // further effect; namespace nodes never lose reuse here.
            if (!valid && info.Reuse && !(node is NamespaceNode))
            {
                // A using directive is reset but, unlike other nodes, keeps its metadata and reuse
                // information.
                if (node is UsingNode)
                {
                    info.Reuse = false;
                    // Clearing the ReuseCheck bit from IgnoreIn stops the node from being ignored
                    // in that phase.
                    node.IgnoreIn &= ~CompilationPhases.ReuseCheck;
                    return;
                }

                // Loses reuse
                info.Reuse = false;
                node.IgnoreIn &= ~CompilationPhases.ReuseCheck;
                ReuseCheck.DiscardMetadataAndReuseInfo(node);
            }
        }
        /// <summary>
        /// Same test as for other nodes, but the checked elements come from the ExpressionMetadata:
        /// the expression object, its type, its original type and the call scope. A null field
        /// passes because IsValid accepts null.
        /// </summary>
        public void OnVisited(ExpressionNode node)
        {
            List<DependencyGraph2<STNode>.Node> dnodes  = Dependencies.GetAdjacentNodes(node);
            ReuseInfo info  = node.GetReuseInfo();
            bool valid = true;
            for(int i = 0; i < dnodes.Count; ++i)
            {
                valid &= dnodes[i].Payload.GetReuseInfo().Reuse;
                if (!valid) break;
            }

            ExpressionMetadata metadata = node.TryGetMetadata<ExpressionMetadata>();
            if (valid && metadata != null)
            {
                valid &= IsValid(metadata.ExpressionObject);
                valid &= IsValid(metadata.ExpressionType);
                valid &= IsValid(metadata.OriginalExpressionType);
                valid &= IsValid((LibraryElement)metadata.CallScope);
            }

            if (!valid && info.Reuse)
            {
                // Loses reuse
                info.Reuse = false;
                node.IgnoreIn &= ~CompilationPhases.ReuseCheck;
                ReuseCheck.DiscardMetadataAndReuseInfo(node);
                return;
            }
        }

        /// <summary>
        /// Recursively decides whether a library element still resolves. It needs a definition node
        /// in DefinitionMap or a parent other than NullElement. Its component type (variable type,
        /// array element type, pointer or reference target, base type or integral type) must be
        /// valid, as must all its children. Null counts as valid.
        /// </summary>
        private bool IsValid(LibraryElement el)
        {
            if (el == null) return true;
            bool valid = true;
            if (m_IsValidCache.TryGetValue(el, out valid))
            {
                return valid;
            }
            // Caches true provisionally before recursing, so a cycle, such as an element whose
            // child refers back to it, ends with the inner lookup returning true instead of
            // recursing forever.
            m_IsValidCache[el] = true;
            switch (el)
            {
                // Example: a Variable listed in DefinitionMap whose Type has no definition node
                // and a NullElement parent gets false from IsValid(e.Type), so the variable is
                // invalid as well.
                case Variable        e:valid = ((DefinitionMap.ContainsKey(e) || e.ParentElement != LibraryElement.NullElement) && IsValid(e.Type)); break;
                case ArrayType        e:valid = ((DefinitionMap.ContainsKey(e) || e.ParentElement != LibraryElement.NullElement) && IsValid(e.ElementType)); break;
                case PointerType      e:valid = ((DefinitionMap.ContainsKey(e) || e.ParentElement != LibraryElement.NullElement) && IsValid(e.TargetType)); break;
                case ReferenceType    e:valid = ((DefinitionMap.ContainsKey(e) || e.ParentElement != LibraryElement.NullElement) && IsValid(e.TargetType)); break;
                case DerivedType      e:valid = ((DefinitionMap.ContainsKey(e) || e.ParentElement != LibraryElement.NullElement) && IsValid(e.BaseType)); break;
                case SubrangeType     e:valid = ((DefinitionMap.ContainsKey(e) || e.ParentElement != LibraryElement.NullElement) && IsValid(e.IntegralType)); break;
                default:              valid = DefinitionMap.ContainsKey(el) || el.ParentElement != LibraryElement.NullElement; break;
            }

            // Children are checked only when the element itself passed, and the loop stops at the
            // first invalid child.
            if (valid)
            {
                var children = el.Children;
                for(int i = 0; i < children.Count; ++i)
                {
                    valid &= IsValid(children[i]);
                    if (!valid) break;
                }
            }

            // Replaces the provisional true with the final result.
            m_IsValidCache[el] = valid;
            return valid;
        }
    }
}
