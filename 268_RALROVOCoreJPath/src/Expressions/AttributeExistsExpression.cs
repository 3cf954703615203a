/*
 * Checks only whether an attribute is present, ignoring its value, and serializes that check as
 * the attribute id followed by the expected flag.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace RALROVO.Core.JPath.Expressions
{
    public class AttributeExistsExpression : AttributeExpressionBase
    {
        /// <summary>
        /// When false, the expression matches absent attributes, and ToString marks this case with
        /// a leading '!'.
        /// </summary>
        public bool Exists; // true if exists

        public AttributeExistsExpression(byte attributeId, bool exists)
        {
            AttributeId = attributeId;
            Exists = exists;
        }

        [Obsolete("Deserilization only")]
        public AttributeExistsExpression() { }

        public override bool Match(bool exists, Utf8JsonReader reader)
        {
            // The reader's token is never looked at. Any value, null included, satisfies Exists
            // true as long as the caller reports the attribute as present.
            return exists == Exists;
        }
        public override string GetDebugString(ReadOnlyMemory<byte> attributeName)
        {
            var name = Encoding.UTF8.GetString(attributeName.Span);
            return Exists ? $"@.{name}" : $"!@.{name}";
        }

        public override string ToString()
        {
            return Exists ? $"@.attr{AttributeId}" : $"!@.attr{AttributeId}";
        }

        public override bool ReadContent(Endianness endian, BinaryReader br)
        {
            // Reads the fields in the order WriteContent writes them. TryReadExpression consumes
            // the type tag that comes before them.
            AttributeId = GenericBitConverter.ReadUInt8(endian, br);
            Exists = GenericBitConverter.ReadBool(endian, br);
            return true;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw)
        {
            GenericBitConverter.WriteUInt8(endian, AttributeId, bw);
            GenericBitConverter.WriteBool(endian, Exists, bw);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(AttributeId, Exists);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this)) return true;
            return obj is AttributeExistsExpression expr &&
                expr.AttributeId == AttributeId &&
                expr.Exists == Exists;
        }
    }
}
