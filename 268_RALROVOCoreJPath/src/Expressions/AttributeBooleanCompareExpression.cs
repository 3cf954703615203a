/*
 * Checks a JSON attribute against a fixed boolean using one of the shared numeric comparison
 * functions, then renders and serializes that check. Match reads only the reader's current token,
 * so the caller must place the reader on the attribute's value and report whether the attribute
 * exists. ReadContent and WriteContent use one field order: attribute id, comparison function
 * byte, then value.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace RALROVO.Core.JPath.Expressions
{
    public class AttributeBooleanCompareExpression : AttributeExpressionBase
    {
        /// <summary>
        /// This reuses the numeric comparison enum, but on booleans only Equal and NotEqual can
        /// ever return true. Match rejects every ordering function.
        /// </summary>
        public NumberCompareFunction CompareFunction;
        public bool Value;

        public AttributeBooleanCompareExpression(byte attributeId, NumberCompareFunction compareFunction, bool value)
        {
            AttributeId = attributeId;
            CompareFunction = compareFunction;
            Value = value;
        }

        [Obsolete("Deserilization only")]
        public AttributeBooleanCompareExpression() { }

        public override bool Match(bool exists, Utf8JsonReader reader)
        {
            // Only a present attribute whose token is true or false gets compared. Strings,
            // numbers, null and missing attributes fall through to the tail below.
            if (exists &&
                (reader.TokenType == JsonTokenType.True ||
                 reader.TokenType == JsonTokenType.False))
            {
                var readerValue = reader.TokenType == JsonTokenType.True;
                switch (CompareFunction)
                {
                    case NumberCompareFunction.Equal:
                        return readerValue == Value;
                    case NumberCompareFunction.NotEqual:
                        return readerValue != Value;
                    case NumberCompareFunction.Greater:
                    case NumberCompareFunction.Lower:
                    case NumberCompareFunction.GreaterOrEqual:
                    case NumberCompareFunction.LowerOrEqual:
                        // Booleans have no order, so a check such as true > false returns false
                        // here.
                        return false;
                }
            }
            // A missing or non-boolean attribute counts as unequal to any boolean. With NotEqual
            // and Value true, both a missing attribute and the string "true" match, while every
            // other function fails. An undefined function byte also ends up here.
            if (CompareFunction == NumberCompareFunction.NotEqual) return true;
            return false;
        }

        static string Format(string attributeName, NumberCompareFunction function, bool value)
        {
            // The bool prints through its default ToString, so attribute 3 with Equal and true
            // formats as "@.attr3 == True".
            switch (function)
            {
                case NumberCompareFunction.NotEqual:
                    return $"@.{attributeName} != {value}";
                case NumberCompareFunction.Equal:
                    return $"@.{attributeName} == {value}";
                case NumberCompareFunction.Greater:
                    return $"@.{attributeName} > {value}";
                case NumberCompareFunction.GreaterOrEqual:
                    return $"@.{attributeName} >= {value}";
                case NumberCompareFunction.Lower:
                    return $"@.{attributeName} < {value}";
                case NumberCompareFunction.LowerOrEqual:
                    return $"@.{attributeName} <= {value}";
                default:
                    // This is reached only when the function byte is not a defined value, for
                    // example a byte loaded by ReadContent.
                    throw new NotImplementedException(function.ToString());
            }
        }

        public override string GetDebugString(ReadOnlyMemory<byte> attributeName)
        {
            return Format(Encoding.UTF8.GetString(attributeName.Span), CompareFunction, Value);
        }

        public override string ToString()
        {
            return Format($"attr{AttributeId}", CompareFunction, Value);
        }

        public override bool ReadContent(Endianness endian, BinaryReader br)
        {
            AttributeId = GenericBitConverter.ReadUInt8(endian, br);
            // The byte is cast with no range check. An undefined value sends Match to its tail and
            // makes Format throw.
            CompareFunction = (NumberCompareFunction)GenericBitConverter.ReadUInt8(endian, br);
            Value = GenericBitConverter.ReadBool(endian, br);
            return true;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw)
        {
            // The order must match ReadContent exactly, because the stream carries no field
            // markers.
            GenericBitConverter.WriteUInt8(endian, AttributeId, bw);
            GenericBitConverter.WriteUInt8(endian, (byte)CompareFunction, bw);
            GenericBitConverter.WriteBool(endian, Value, bw);
        }

        public override int GetHashCode()
        {
            // The hash uses the same three fields that Equals compares, so equal expressions hash
            // alike.
            return HashCode.Combine(AttributeId, CompareFunction, Value);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this)) return true;
            return obj is AttributeBooleanCompareExpression expr &&
                expr.AttributeId == AttributeId &&
                expr.CompareFunction == CompareFunction &&
                expr.Value == Value;
        }
    }
}
