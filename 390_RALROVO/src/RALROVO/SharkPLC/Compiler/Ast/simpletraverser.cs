/*
 * Walks an STNode tree depth-first, calling the visitor's OnVisiting before a node's children and
 * OnVisited after them. Ignored or null nodes are skipped, and OnVisiting can return false to skip
 * a subtree.
 */
using RALROVO.Core.VisitorPattern;

namespace RALROVO.SharkPLC.Compiler.Ast
{
    public class SimpleTraverser
    {
        VisitorBase m_Visitor;
        CompilationPhases m_IgnoreMask;
        public SimpleTraverser(VisitorBase visitor, CompilationPhases ignoreMask = CompilationPhases.None) { m_IgnoreMask = ignoreMask; m_Visitor = visitor; }
        public void RunVisitorOn(STNode ast) { CastAndRecurse(ast); }
        void CastAndRecurse(STNode ast)
        {
            if (ast == null || ast.IgnoreNode || ast.IsIgnored(m_IgnoreMask)) return;
            if (m_Visitor.OnVisiting(ast))
            {
                // If a child throws, each enclosing node still gets OnVisited while the exception
                // is rethrown upward.
                try { foreach (STNode child in ast.Children) CastAndRecurse(child); }
                catch { m_Visitor.OnVisited(ast); throw; }
            }
            // Runs even when OnVisiting returned false, so every OnVisiting has a matching
            // OnVisited.
            m_Visitor.OnVisited(ast);
        }
    }
}
