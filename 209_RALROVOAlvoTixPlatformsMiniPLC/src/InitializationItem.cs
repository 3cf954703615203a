/*
 * Holds one function-block node as an initialization entry, set once by the constructor and
 * readable only through Node.
 */
namespace RALROVO.AlvoTix.Platforms.MiniPLC {
    public class InitializationItem {
        private RALROVO.EvaluationEngine.FBD.FunctionNode m_node;
        public RALROVO.EvaluationEngine.FBD.FunctionNode
            Node { get { return m_node; } }

        public InitializationItem(
            RALROVO.EvaluationEngine.FBD.FunctionNode node) {
            m_node = node;
        }
    }
}
