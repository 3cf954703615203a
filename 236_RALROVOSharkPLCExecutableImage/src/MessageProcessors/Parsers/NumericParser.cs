using System;
using System.Buffers;
using System.Buffers.Text;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers
{
    /// <summary>
    /// Shared settings and printing helpers for textual numeric parsers.
    /// </summary>
    public abstract class NumericParser : IGenericParser
    {
        #region Implementation of IGenericParser

        public MappingType OutType { get; set; }
        public byte MinLength { get; set; }
        public ShortString Suffix { get; set; }
        public ShortString Prefix { get; set; }

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Field order here is the stored layout and must match WriteContent.
            OutType = (MappingType) GenericBitConverter.ReadUInt8(kind, br);
            Prefix = ReadShortText(kind, br);
            Suffix = ReadShortText(kind, br);
            MinLength = GenericBitConverter.ReadUInt8(kind, br);
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(kind, (byte) OutType, bw);
            WriteShortText(kind, Prefix, bw);
            WriteShortText(kind, Suffix, bw);
            GenericBitConverter.WriteUInt8(kind, MinLength, bw);
        }

        public static void SkipWhitespace(ReadOnlySpan<byte> data, ref int bytesConsumed)
        {
            while (bytesConsumed < data.Length && char.IsWhiteSpace((char)data[bytesConsumed]))bytesConsumed++;
        }
        /// <summary>
        /// Example: with minLength 3, the result is the 20-digit ulong maximum plus 1, so 21.
        /// </summary>
        public static int EstimateMaxIntPrintSize(byte minLength)
        {
            //Account for sign character by adding 1. Account for NUL character by adding 1
            return Math.Max(minLength + 1, UTF8Helpers.GetNumberLength(ulong.MaxValue) + 1);
        }

        /// <summary>
        /// Prints the given integer value in data source format
        /// </summary>
        /// <param name="buffer">Buffer to write output to</param>
        /// <param name="value">Value to encode</param>
        /// <param name="length">Required field length</param>
        /// <returns>Whether the value fit in the buffer.</returns>
        public static bool TryPrintInteger(Span<byte> buffer, out int bytesWritten, bool isNegative, ulong value, bool forceSign, bool padSpaces, int length)
        {
            bytesWritten = 0;
            //Empty buffer check
            if ((isNegative | forceSign ? 1 : 0) >= buffer.Length)return false;
            var signChars = isNegative | forceSign ? 1 : 0;

            // MinLength counts digits only; the sign is added on top of it.
            length += signChars;
            var localLength = UTF8Helpers.GetNumberLength(value) + signChars;
            var localMaxLength = length > localLength ? length : localLength;

            if (buffer.Length < localMaxLength) return false;

            //Place start at end of required field
            var start = localMaxLength;

            //no need to use idiv here, result should be unsigned
            do
            {
                var div = value / 10;
                buffer[--start] = (byte)('0' + (value - div * 10));
                value = div;
            } while (value != 0);

            // With space padding the sign sits next to the digits; with zero padding it leads, so
            // "-5" at length 3 becomes "-005".
            if (isNegative | forceSign)buffer[padSpaces ? --start : bytesWritten++] = isNegative ? (byte) '-' : (byte)'+';

            while (bytesWritten < start)
                buffer[bytesWritten++] = padSpaces ? (byte)' ' : (byte)'0';
            bytesWritten = localMaxLength;

            return true;
        }

        /// <summary>
        /// The form the text-parser net driver (290) calls: prints at bytesWritten, no sign forced,
        /// no padding, and moves bytesWritten past the text.
        /// </summary>
        public static bool TryPrintInteger(Span<byte> buffer, ref int bytesWritten, bool isNegative, ulong value)
        {
            if (!TryPrintInteger(buffer.Slice(bytesWritten), out var written, isNegative, value, false, false, 0)) return false;
            bytesWritten += written;
            return true;
        }

        /// <summary>
        /// The form the text-parser net driver (290) calls, with no field length or precision: the
        /// value is printed in its shortest round-trip form at bytesWritten, which moves past it.
        /// </summary>
        public static bool TryPrintFloat(Span<byte> buffer, ref int bytesWritten, double value, bool forceSign, bool padSpaces)
        {
            var start = bytesWritten;
            if (forceSign && !IsNegative(value))
            {
                if (start >= buffer.Length) return false;
                buffer[start++] = (byte)'+';
            }
            if (!Utf8Formatter.TryFormat(value, buffer.Slice(start), out var written)) return false;
            bytesWritten = start + written;
            return true;
        }

        private static readonly byte[] s_InfConstant = Encoding.UTF8.GetBytes("inf");
        private static readonly byte[] s_NaNConstant = Encoding.UTF8.GetBytes("nan");

        public static int EstimateMaxFloatPrintSize(byte minLength, byte writePrecision)
        {
            writePrecision = writePrecision == 0 ? (byte) 1 : writePrecision;
            // 309 digits fit the largest finite double; precision 0 is first raised to 1, so a
            // point is always counted.
            return 1 // Sign character
                + 309 // Digits before the decimal point of the largest double
                + writePrecision // After decimal point
                + (writePrecision == 0 ? 0 : 1); // Decimal point
                
        }
        public static bool TryPrintFloat(Span<byte> buffer, out int bytesWritten, double value, bool forceSign, bool padSpaces, byte length, byte precision)
        {
            if (double.IsNaN(value))
                return TryPrintFloatConstant(buffer, out bytesWritten, s_NaNConstant, IsNegative(value), forceSign, padSpaces, length);
            if (double.IsInfinity(value))
                return TryPrintFloatConstant(buffer, out bytesWritten, s_InfConstant, IsNegative(value), IsNegative(value) || forceSign, padSpaces, length);

            // The formatter needs at least one decimal, and values above 99 are capped at 99.
            var formatPrecision = (byte)(precision == 0 ? 1 : Math.Min((byte)99, precision));
            bytesWritten = 0;

            var isNegative = value;
            byte sign = (byte)'+';
            int local;
            // The sign bit is used rather than a less-than test, so negative zero prints as "-0".
            if (IsNegative(value))
            {
                sign = (byte) '-';
                local = 1;
                isNegative = -value;
            }
            else local = forceSign ? 1 : 0;

            var format = new StandardFormat('f', formatPrecision);

            // Digits go after a reserved sign slot; the sign byte itself is placed later.
            if (!Utf8Formatter.TryFormat(isNegative, buffer.Slice(local), out var written, format)) return false;

            //Index of decimal point, if any
            var decimalPoint = buffer.Slice(local, written).IndexOf((byte)'.');
            if (decimalPoint < 0) decimalPoint = written;

            //trim excess precision (also trims deliminator when precision is zero)
            if (precision == 0 && decimalPoint < written) written = decimalPoint;

            //Pad before decimal point to meet length
            if (decimalPoint < length)
            {
                var prePad = length - decimalPoint;
                // The digits are shifted right by prePad to free the front for padding.
                if (!buffer.Slice(local, written).TryCopyTo(buffer.Slice(local + prePad))) return false;
                //Shift negative to front if spaces are the fill character
                if (padSpaces && local == 1)
                {
                    // With space padding the sign moves next to the digits, as in "  -5.0".
                    buffer[prePad] = sign;
                    written += 1;
                    local = 0;
                }

                var padChar = padSpaces ? (byte)' ' : (byte)'0';
                for (var i = 0; i < prePad; i++)
                    buffer[i] = padChar;
                //still need a zero worth of precision if we are not using spaces
                if (local == 1)
                    buffer[prePad] = padChar;

                written += prePad;
            }

            //add negative if needed
            if (local == 1) buffer[0] = sign;

            // Now the count of characters from the point onward, point included.
            decimalPoint = written - decimalPoint;
            //add a decimal point if we don't have digits after it yet, or else subtract the decimal point because it was already there.
            if (decimalPoint == 0)
            {
                if (precision > 0)
                {
                    if (buffer.Length < written + 1 + precision) return false;
                    buffer[written++] = (byte)'.';
                }
            }
            else decimalPoint--;

            //Account for precision, don't add trailing zeros
            bytesWritten = local + written;
            // Zeros are added when the formatter gave fewer decimals than requested, for example
            // precision 3 on "1.5" gives "1.500".
            if (decimalPoint < precision)
            {
                var missingPrecision = precision - decimalPoint;
                if (bytesWritten + missingPrecision > buffer.Length) return false;
                buffer.Slice(bytesWritten, missingPrecision).Fill((byte) '0');
                bytesWritten += missingPrecision;
            }

            
            return true;
        }
        /// <summary>
        /// Reads the IEEE sign bit so negative zero and negative NaN are detected.
        /// </summary>
        private static bool IsNegative(double value) => (Unsafe.As<double, ulong>(ref value) & 0x8000000000000000UL) != 0;

        private static bool TryPrintFloatConstant(Span<byte> buffer, out int bytesWritten, ReadOnlySpan<byte> constant, bool isNegative, bool printSign, bool padSpaces, byte minLength)
        {
            bytesWritten = 0;
            // Padding applies only with spaces; zero padding of "inf" or "nan" is never done.
            var pad = padSpaces ? Math.Max(constant.Length, (int)minLength) - constant.Length : 0;
            if (buffer.Length < constant.Length + pad + (printSign ? 1 : 0)) return false;
            buffer.Slice(0, pad).Fill((byte) ' ');
            bytesWritten += pad;

            if (printSign) buffer[bytesWritten++] = isNegative ? (byte) '-' : (byte) '+';

            constant.CopyTo(buffer.Slice(bytesWritten));
            bytesWritten += constant.Length;
            return true;
        }

        public static int EstimateMaxHexPrintSize(HexadecimalParser.HexPrefix hexPrefix, byte minLength)
        {
            return (hexPrefix == HexadecimalParser.HexPrefix.None ? 0 : 2) +
                   Math.Max((int)minLength, UTF8Helpers.GetHexLength(ulong.MaxValue));
        }
        public static bool TryPrintHexadecimal(Span<byte> buffer, out int bytesWritten, bool isNegative, ulong uValue, uint byteOrder, HexadecimalParser.HexPrefix hexPrefix, bool upperCase, bool padSpaces, byte minLength)
        {
            bytesWritten = 0;

            // The value is reordered by the packed byte order and masked to the byte count it
            // names before printing.
            var value = PackedOrder.SwapBytes(byteOrder, uValue);
            value &= PackedOrder.GetOutputMask(byteOrder);

            // Only the two prefix kinds print "0x" or "0X"; others print none.
            if (hexPrefix > HexadecimalParser.HexPrefix.None && hexPrefix <= HexadecimalParser.HexPrefix.LowerCase)
            {
                if (buffer.Length < 2)return false;
                buffer[0] = (byte) '0';
                buffer[1] = hexPrefix == HexadecimalParser.HexPrefix.UpperCase ? (byte) 'X' : (byte) 'x';
                bytesWritten = 2;
            }
            var localLen = UTF8Helpers.GetHexLength(value);
            var requiredLen = Math.Max(minLength, localLen);
            if (buffer.Length < bytesWritten + requiredLen)return false;
            var padChar = padSpaces ? (byte)' ' : (byte)'0';
            for (; requiredLen > localLen; requiredLen--)
                buffer[bytesWritten++] = padChar;
            if (!Utf8Formatter.TryFormat(value, buffer.Slice(bytesWritten), out var written, upperCase ? 'X' : 'x')) return false;
            bytesWritten += written;
            return true;
        }

        #endregion
    }
}
