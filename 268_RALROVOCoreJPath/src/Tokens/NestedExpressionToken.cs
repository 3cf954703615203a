/*
 * Wraps a nested filter expression as a path token, passes matching to it, and formats it as
 * [?(...)]. The serialized form is the tagged attribute expression followed by the nested
 * expression's own remaining content. Reading and writing keep that order.
 */
using RALROVO.Core.JPath.Expressions;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.IO;

namespace RALROVO.Core.JPath.Tokens
{
    public class NestedExpressionToken : JPathTokenBase
    {
        public NestedPathExpression Expression;

        public override string DebugString => $"[?({Expression.DebugString})]";

        public NestedExpressionToken(NestedPathExpression expression)
        {
            Expression = expression;
        }

        [Obsolete("Deserialization only")]
        public NestedExpressionToken() { }

        /// <summary>
        /// Matching is handed entirely to the nested expression, and the token adds no checks of
        /// its own.
        /// </summary>
        public override bool Match(MatcherState state) => Expression.Match(state);

        public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext)
        {
            // On an unknown tag nothing more is read, Expression is left unassigned and false is
            // returned.
            if (AttributeExpressionBase.TryReadExpression(endian, br, out var expression))
            {
                var result = new NestedPathExpression { Expression = expression };
                Expression = result;
                // Both read and write pass null as the third argument, which keeps the two
                // symmetric.
                return result.ReadContent(endian, br, null, serializerContext);
            }
            return false;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext)
        {
            var obj = Expression;
            var expression = obj.Expression;
            // This is written first so ReadContent can rebuild the attribute expression before the
            // wrapper reads its remaining content.
            AttributeExpressionBase.WriteExpression(endian, bw, expression);
            obj.WriteContent(endian, bw, null, serializerContext);
        }

        /// <summary>
        /// The static object.Equals passes the comparison to the nested expression's Equals, and
        /// treats two unset expressions as equal.
        /// </summary>
        public override bool Equals(object obj) => ReferenceEquals(obj, this) || obj is NestedExpressionToken other && Equals(Expression, other.Expression);


        public override int GetHashCode()
        {
            return HashCode.Combine("nested_expression_token", Expression);
        }
    }
}
