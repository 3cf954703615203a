/*
 * Tests a JSON string attribute for equality or inequality with a stored UTF-8 byte sequence, then
 * renders and serializes that test. Match compares against the reader's current string token, and
 * absent or non-string attributes satisfy only NotEqual. The payload is the attribute id, the
 * function byte, a one-byte length and that many value bytes, so values longer than 255 bytes are
 * cut when written.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace RALROVO.Core.JPath.Expressions
{
    public class AttributeStringCompareExpression : AttributeExpressionBase
    {
        /// <summary>
        /// These are the raw, unescaped UTF-8 bytes of the expected text. The memory passed in is
        /// kept as given, so later changes to the underlying buffer show through.
        /// </summary>
        public ReadOnlyMemory<byte> Value;
        public StringCompareFunction CompareFunction;

        public AttributeStringCompareExpression(
            byte attributeId,
            StringCompareFunction function,
            ReadOnlyMemory<byte> value)
        {
            AttributeId = attributeId;
            CompareFunction = function;
            Value = value;
        }

        [Obsolete("Deserilization only")]
        public AttributeStringCompareExpression() { }

        public override bool Match(bool exists, Utf8JsonReader reader)
        {
            if (exists &&
                reader.TokenType == JsonTokenType.String)
            {
                switch (CompareFunction)
                {
                    case StringCompareFunction.Equal:
                        return reader.ValueTextEquals(Value.Span);
                    case StringCompareFunction.NotEqual:
                        return !reader.ValueTextEquals(Value.Span);
                }
            }
            else if (CompareFunction == StringCompareFunction.NotEqual) return true;
            // A present string with an undefined function byte reaches this line, as does Equal on
            // a missing or non-string attribute. Both return false.
            return false;
        }

        static string Format(string attributeName, StringCompareFunction function, ReadOnlySpan<byte> value)
        {
            // The value bytes are decoded as UTF-8 with no quoting, so Equal with value abc prints
            // "@.attr1 == abc".
            switch (function)
            {
                case StringCompareFunction.NotEqual:
                    return "@." + attributeName + " != " + Encoding.UTF8.GetString(value);
                case StringCompareFunction.Equal:
                    return "@." + attributeName + " == " + Encoding.UTF8.GetString(value);
                default:
                    throw new NotImplementedException(function.ToString());
            }
        }

        public override string GetDebugString(ReadOnlyMemory<byte> attributeName)
        {
            return Format(Encoding.UTF8.GetString(attributeName.Span), CompareFunction, Value.Span);
        }

        public override bool ReadContent(Endianness endian, BinaryReader br)
        {
            AttributeId = GenericBitConverter.ReadUInt8(endian, br);
            CompareFunction = (StringCompareFunction)GenericBitConverter.ReadUInt8(endian, br);
            // The length is a single byte, so at most 255 value bytes are read back.
            var length = GenericBitConverter.ReadUInt8(endian, br);
            Value = GenericBitConverter.ReadBytes(br, length);
            return true;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw)
        {
            GenericBitConverter.WriteUInt8(endian, AttributeId, bw);
            GenericBitConverter.WriteUInt8(endian, (byte)CompareFunction, bw);
            // Ignore too long
            var span = Value;
            // A 300-byte value is written as length 255 followed by its first 255 bytes. Reading
            // it back gives a shorter value that no longer Equals the original.
            var length = (byte)Math.Min(255, span.Length);
            GenericBitConverter.WriteUInt8(endian, length, bw);
            GenericBitConverter.WriteBytes(span.Slice(0, length), bw);
        }

        public override string ToString()
        {
            return Format($"attr{AttributeId}", CompareFunction, Value.Span);
        }

        public override int GetHashCode()
        {
            // Only the value's length enters the hash. This stays consistent with Equals, since
            // equal byte sequences have equal lengths, but different values of the same length
            // share a hash.
            return HashCode.Combine(AttributeId, CompareFunction, Value.Length);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this)) return true;
            return obj is AttributeStringCompareExpression expr &&
                expr.AttributeId == AttributeId &&
                expr.CompareFunction == CompareFunction &&
                expr.Value.Span.SequenceEqual(Value.Span);
        }
    }
}
