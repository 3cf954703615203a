/*
 * Matches a filter with one condition on one attribute of the current object, and reads and writes
 * that condition as a name followed by an expression.
 */
using System;
using System.IO;
using RALROVO.Core.JPath.Expressions;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;

namespace RALROVO.Core.JPath.Tokens {
    public class ExpressionToken : JPathTokenBase {
        public AttributeExpressionBase Expression;
        public ReadOnlyMemory<byte> AttributeName;

        public override string DebugString => "[?(" + Expression.GetDebugString(AttributeName) + ")]";

        public ExpressionToken(AttributeExpressionBase expression, ReadOnlyMemory<byte> attributeName) {
            Expression = expression;
            AttributeName = attributeName;
        }

        [Obsolete("Deserialization only")]
        public ExpressionToken() {
        }

        /// <summary>
        /// The attribute is looked up from the start of the object at the current depth. When it is
        /// absent, the expression still runs, with found set to false and a default reader, so the
        /// expression decides how a missing attribute matches.
        /// </summary>
        public override bool Match(MatcherState state) {
            var current = state.Stack[state.Depth];
            if (state.Document.TryGetJsonAttribute(current.StartIndex, AttributeName.Span, out var reader))
                return Expression.Match(true, reader);

            return Expression.Match(false, default);
        }

        /// <summary>
        /// Uses the name's length rather than its bytes; equal names have equal lengths, so this
        /// agrees with Equals.
        /// </summary>
        public override int GetHashCode() =>
            System.HashCode.Combine(Expression, AttributeName.Length);

        public override bool Equals(object obj) {
            if (obj == this)
                return true;

            if (obj is ExpressionToken other && other.Expression.Equals(Expression)) {
                var bytes = other.AttributeName.Span;
                return AttributeName.Span.SequenceEqual(bytes);
            }

            return false;
        }

        public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext) {
            var nameLength = GenericBitConverter.ReadUInt8(endian, br);
            AttributeName = GenericBitConverter.ReadBytes(br, nameLength);

            if (!AttributeExpressionBase.TryReadExpression(endian, br, out var expression))
                return false;

            Expression = expression;

            return true;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext) {
            ReadOnlyMemory<byte> name = AttributeName;
            // The name is clamped to 255 bytes so that its length fits the single length byte that
            // ReadContent reads back.
            byte nameLength = (byte) Math.Min(byte.MaxValue, AttributeName.Length);
            GenericBitConverter.WriteUInt8(endian, nameLength, bw);
            GenericBitConverter.WriteBytes(name.Slice(0, nameLength), bw);

            var expr = Expression;
            AttributeExpressionBase.WriteExpression(endian, bw, expr);
        }
    }
}
