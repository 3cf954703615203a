/*
 * Holds one function-block node as an evaluation entry; the node is set once and then only read.
 */
namespace RALROVO.AlvoTix.Platforms.MiniPLC {
    #region EvaluationItem
    public class EvaluationItem {
        private RALROVO.EvaluationEngine.FBD.FunctionNode m_node;
        public RALROVO.EvaluationEngine.FBD.FunctionNode
            Node { get { return m_node; } }

        public EvaluationItem(
            RALROVO.EvaluationEngine.FBD.FunctionNode node) {
            // Stores the node as given, including null.
            m_node = node;
        }
    }
    #endregion
}
