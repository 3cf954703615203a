/*
 * Checks whether an attribute is null, treating a missing attribute the same as an explicit null,
 * and serializes the check as the attribute id plus the expected flag.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace RALROVO.Core.JPath.Expressions
{
    public class AttributeNullCompareExpression : AttributeExpressionBase
    {
        /// <summary>
        /// True means the check is == null, and false means != null.
        /// </summary>
        public bool EqualsNull;

        public AttributeNullCompareExpression(byte attributeId, bool equalsNull)
        {
            AttributeId = attributeId;
            EqualsNull = equalsNull;
        }

        [Obsolete("Deserilization only")]
        public AttributeNullCompareExpression() { }

        public override bool Match(bool exists, Utf8JsonReader reader)
        {
            // A missing attribute short-circuits before the token is read. With EqualsNull true, a
            // missing attribute matches, {"a": null} matches and {"a": 0} does not. With
            // EqualsNull false the outcomes are reversed.
            if (!exists || reader.TokenType == JsonTokenType.Null) return EqualsNull;
            return !EqualsNull;
        }

        public override string GetDebugString(ReadOnlyMemory<byte> attributeName)
        {
            var name = Encoding.UTF8.GetString(attributeName.Span);
            return EqualsNull ? $"@.{name} == null" : $"@.{name} != null";
        }

        public override string ToString()
        {
            return EqualsNull ? $"@.attr{AttributeId} == null" : $"@.attr{AttributeId} != null";
        }

        public override bool ReadContent(Endianness endian, BinaryReader br)
        {
            AttributeId = GenericBitConverter.ReadUInt8(endian, br);
            // The order matches WriteContent. The type tag before these fields belongs to
            // TryReadExpression.
            EqualsNull = GenericBitConverter.ReadBool(endian, br);
            return true;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw)
        {
            GenericBitConverter.WriteUInt8(endian, AttributeId, bw);
            GenericBitConverter.WriteBool(endian, EqualsNull, bw);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(AttributeId, EqualsNull);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this)) return true;
            return obj is AttributeNullCompareExpression expr &&
                expr.AttributeId == AttributeId &&
                expr.EqualsNull == EqualsNull;
        }
    }
}
