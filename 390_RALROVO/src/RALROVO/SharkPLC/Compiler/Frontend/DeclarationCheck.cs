/*
 * Walks a compilation unit's syntax tree and removes declarations whose types are unusable. Check
 * builds this visitor and runs it from the root through a SimpleTraverser. On the way in, each
 * type spec is flagged when its metadata is null, an InvalidType or an UnresolvedType, and its
 * subtree is not entered. On the way out, type definitions and variable declarations take over
 * that flag from their type spec. Namespaces and declaration groups then delete any child whose
 * IgnoreNode is set.
 */
using Antlr.Runtime;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
    public class DeclarationCheck
        : RALROVO.Core.VisitorPattern.VisitorBase
    {
        #region ~ Properties ~

        CompilationResults m_Results = null;
        public CompilationResults Results
        {
            get { return m_Results; }
            private set { m_Results = value; }
        }

        CompilationUnitNode m_RootNode = null;
        public CompilationUnitNode RootNode
        {
            get {return m_RootNode;}
            private set {m_RootNode = value;}
        }

        #endregion

        /// <summary>
        /// Protected, so the only way in is Check, which pairs the visitor with a traverser.
        /// </summary>
        protected DeclarationCheck(CompilationResults results, CompilationUnitNode root)
            : base(true)
        {
            this.Results = results;
            this.RootNode = root;
        }

        #region ~ Implementation : VisitorBase ~

        /// <summary>
        /// Only type specs get their own handling; returning true for every other node lets the
        /// traversal descend into it.
        /// </summary>
        public override bool OnVisiting(object o)
        {
            if (o is TypeSpecNode typeSpec)
                return this.OnVisiting(typeSpec);

            return true;
        }

        public override void OnVisited(object o)
        {
            if (o is NamespaceNode nsNode)
                this.OnVisited(nsNode);

            else if (o is TypeLED typeLED)
                this.OnVisited(typeLED);

            else if (o is VarDeclNode varDecl)
                this.OnVisited(varDecl);

            else if (o is VarDeclGroupNode varDeclGroup)
                this.OnVisited(varDeclGroup);
        }

        #endregion

        public static void Check(CompilationResults results, CompilationUnitNode root)
        {
            var traverser = new SimpleTraverser(new DeclarationCheck(results, root), CompilationPhases.None);
            traverser.RunVisitorOn(root);
        }

        private void PruneChildren(STNode node)
        {
            // Stepping i back after a delete rechecks the slot that the next child shifted into.
            // With children [A ignored, B], A is removed, i drops to -1, and the loop then tests B
            // at index 0.
            for (int i = 0; i < node.ChildCount; ++i) {
                STNode child = node.GetChild(i) as STNode;
                if (child != null && child.IgnoreNode) {
                    node.DeleteChild(i);
                    --i;
                }
            }
        }

        #region ~ Node processing ~

        public void OnVisited(NamespaceNode node)
        {
            this.PruneChildren(node);
        }

        public void OnVisited(TypeLED node)
        {
            // A missing type spec counts as ignored, as does one already ignored in the Analysis
            // phase.
            bool ignore = (node.TypeSpec == null) || node.TypeSpec.IgnoreNode || node.TypeSpec.IsIgnored(CompilationPhases.Analysis);
            node.SetIgnoreInIf(ignore, CompilationPhases.FromAnalysis);
        }

        public void OnVisited(VarDeclNode node)
        {
            bool ignore = (node.TypeSpec == null) || node.TypeSpec.IgnoreNode || node.TypeSpec.IsIgnored(CompilationPhases.Analysis);
            node.SetIgnoreInIf(ignore, CompilationPhases.FromAnalysis);
        }

        public void OnVisited(VarDeclGroupNode node)
        {
            this.PruneChildren(node);
        }

        public bool OnVisiting(TypeSpecNode node)
        {
            bool ignore = (node.Metadata == null) || (node.Metadata is InvalidType) || (node.Metadata is UnresolvedType);
            node.SetIgnoreInIf(ignore, CompilationPhases.FromAnalysis);
            return false;   // Don't want to walk down the TypeSpec subtree any longer.
        }

        #endregion
    }
}
