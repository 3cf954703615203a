/*
 * Compares a JSON number attribute with a double constant using one of six comparison functions,
 * then renders and serializes that check. Match parses the current token's raw UTF-8 bytes into a
 * double before comparing. An absent attribute or a non-number token satisfies only NotEqual. The
 * binary payload is the attribute id, the function byte and the double, in that order.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.Buffers.Text;
using System.IO;
using System.Text;
using System.Text.Json;

namespace RALROVO.Core.JPath.Expressions
{
    public class AttributeNumberCompareExpression : AttributeExpressionBase
    {
        public NumberCompareFunction CompareFunction;
        /// <summary>
        /// Both sides are held as doubles, so integers beyond 2^53 are rounded before comparison.
        /// For example, 9007199254740993 in the JSON parses to 9007199254740992 and would Equal a
        /// Value of 9007199254740992.
        /// </summary>
        public double Value;

        public AttributeNumberCompareExpression(byte attributeId, NumberCompareFunction compareFunction, double value)
        {
            AttributeId = attributeId;
            CompareFunction = compareFunction;
            Value = value;
        }

        [Obsolete("Deserilization only")]
        public AttributeNumberCompareExpression() { }

        public override bool Match(bool exists, Utf8JsonReader reader)
        {
            if (exists &&
                reader.TokenType == JsonTokenType.Number)
            {
                // ValueSpan is the token's raw bytes. If parsing fails, the method returns false
                // at once, even for NotEqual, and skips the fallback below.
                if (!Utf8Parser.TryParse(reader.ValueSpan, out double readerValue, out var bytesConsumed)) return false;
                switch (CompareFunction)
                {
                    case NumberCompareFunction.Equal:
                        // This is exact double equality with no tolerance.
                        return readerValue == Value;
                    case NumberCompareFunction.NotEqual:
                        return readerValue != Value;
                    case NumberCompareFunction.Greater:
                        return readerValue > Value;
                    case NumberCompareFunction.GreaterOrEqual:
                        return readerValue >= Value;
                    case NumberCompareFunction.Lower:
                        return readerValue < Value;
                    case NumberCompareFunction.LowerOrEqual:
                        return readerValue <= Value;
                }
            }
            // Missing attributes, non-number tokens (strings, booleans, null) and undefined
            // function bytes all land here. Only NotEqual matches them, so NotEqual 5 matches
            // {"a": "5"}.
            if (CompareFunction == NumberCompareFunction.NotEqual) return true;
            return false;
        }

        static string Format(string attributeName, NumberCompareFunction function, double value)
        {
            // Interpolation formats the double with the current culture, so 1.5 may print as "1,5"
            // where the decimal separator is a comma.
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
                    // This is thrown for function bytes outside the six defined values.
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
            // The byte is cast with no range check. An undefined value falls to the tail of Match
            // and throws in Format.
            CompareFunction = (NumberCompareFunction)GenericBitConverter.ReadUInt8(endian, br);
            Value = GenericBitConverter.ReadFloat64(endian, br);
            return true;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw)
        {
            GenericBitConverter.WriteUInt8(endian, AttributeId, bw);
            GenericBitConverter.WriteUInt8(endian, (byte)CompareFunction, bw);
            // The write and read helpers have different names (WriteDouble, ReadFloat64) but must
            // agree on the encoding for the payload to round-trip.
            GenericBitConverter.WriteDouble(endian, Value, bw);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(AttributeId, CompareFunction, Value);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this)) return true;
            // Because the reference check comes first, an instance holding NaN still equals
            // itself. Two separate NaN instances compare unequal, because NaN != NaN.
            return obj is AttributeNumberCompareExpression expr &&
                expr.AttributeId == AttributeId &&
                expr.CompareFunction == CompareFunction &&
                expr.Value == Value;
        }
    }
}
