/*
 * Evaluates a filter's boolean tree. Each node joins its entries with And or Or, and each entry is
 * an attribute expression, a nested path expression or a child EvaluationNode that is evaluated
 * recursively, with short-circuiting. The node also renders itself for debugging and gives value
 * equality and hashing over its type and entries, so two trees can be compared element by element.
 */
using System.Text;
using RALROVO.Core.JPath.Expressions;

namespace RALROVO.Core.JPath.Tokens {
    public struct EvaluationNode {
        public object[] NodesOrExpressions;
        public EvaluationNodeType Type;

        /// <summary>
        /// Dispatches one entry by its runtime type. An attribute expression gets the reader for
        /// its attribute plus a flag saying whether the attribute was found, so the expression
        /// itself decides how a missing attribute matches. A nested path matches against the shared
        /// matcher state, and a child node recurses. Any other type throws NotSupportedException
        /// naming that type.
        /// </summary>
        private bool EvaluatePart(EvaluationState state, int index) {
            var node = NodesOrExpressions[index];

            if (node is AttributeExpressionBase attrExpr) {
                bool ok = state.TryGetAttributeReader(attrExpr.AttributeId, out var reader);

                return attrExpr.Match(ok, reader);
            }

            if (node is NestedPathExpression)
                return ((NestedPathExpression) node).Match(state.MatcherState);

            if (node is EvaluationNode)
                return ((EvaluationNode) node).Evaluate(state);

            // The helper always throws, so the return below is never reached and only satisfies
            // the compiler.
            ThrowUnsupportedNodeOrExpression(NodesOrExpressions, index);
            return false;
        }

        static void ThrowUnsupportedNodeOrExpression(object[] nodesOrExpressions, int index) {
            throw new System.NotSupportedException(nodesOrExpressions[index].GetType().FullName);
        }

        /// <summary>
        /// The base evaluator
        /// </summary>
        public bool Evaluate(EvaluationState state) {
            // Evaluate the first part to seed the result

            var index = 0;
            // The first entry is evaluated with no length check, so NodesOrExpressions must hold
            // at least one entry. The loops stop as soon as the result is settled: for And over
            // [true, false, true] the third entry is never evaluated, and for Or the loop ends at
            // the first true.
            var result = EvaluatePart(state, index++);

            if (Type == EvaluationNodeType.Or)
                for (; !result && index < NodesOrExpressions.Length; result |= EvaluatePart(state, index++));
            else
                for (; result && index < NodesOrExpressions.Length; result &= EvaluatePart(state, index++));

            return result;
        }

        public string GetDebugString(System.ReadOnlyMemory<byte>[] attributeNames) {
            var debugStringBuilder = new StringBuilder();

            for (var i = 0; i < NodesOrExpressions.Length; ++i) {
                if (i > 0) debugStringBuilder.Append(Type == EvaluationNodeType.And ? " && " : " || ");

                if (NodesOrExpressions[i] is AttributeExpressionBase expr)
                    debugStringBuilder.Append(expr.GetDebugString(attributeNames[expr.AttributeId]));
                else if (NodesOrExpressions[i] is NestedPathExpression pathExpr)
                    debugStringBuilder.Append(pathExpr.DebugString);
            }

            return debugStringBuilder.ToString();
        }

        public override int GetHashCode() {
            var hashCode = new System.HashCode();
            hashCode.Add(Type);

            for (var i = 0; i < NodesOrExpressions.Length; ++i)
                hashCode.Add(NodesOrExpressions[i]);

            hashCode.Add(NodesOrExpressions.Length);

            return hashCode.ToHashCode();
        }

        public override bool Equals(object obj) {
            if (obj is EvaluationNode other) {
                if (other.Type == Type) {
                    var nodes = NodesOrExpressions;
                    var otherN = other.NodesOrExpressions;

                    if (nodes.Length == otherN.Length) {
                        int i = 0;
                        for (; i < nodes.Length && nodes[i].Equals(otherN[i]); ++i);
                        return i == nodes.Length;
                    }
                }
            }

            return false;
        }
    }
}
