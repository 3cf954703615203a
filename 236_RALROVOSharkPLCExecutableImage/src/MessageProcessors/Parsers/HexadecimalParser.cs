/*
 * Reads and writes a single hexadecimal number wrapped in the base class's prefix and suffix
 * strings. Its stored form adds a byte order and a flag byte to the base data, and the flag byte
 * is shared with FormatStringParser through CreateFlags and ParseFlags. Parsing yields an unsigned
 * value for OutType, and printing delegates to NumericParser.TryPrintHexadecimal.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.Buffers.Text;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers
{
    public class HexadecimalParser : NumericParser
    {
        public enum HexPrefix : byte
        {
            None, 
            LowerCase,
            UpperCase
        }

        public override ParserType Type => ParserType.Hexadecimal;
        public bool UpperCase { get; set; }
        public bool PadSpaces { get; set; }
        public HexPrefix PrefixMode { get; set; }
        public UInt32 ByteOrder {
            get;
            set;
        }

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.ReadContent(kind, br, partInfo);
            ByteOrder = GenericBitConverter.ReadUInt32(kind, br);
            ParseFlags(GenericBitConverter.ReadUInt8(kind, br), out bool padSpaces, out bool upperCase, out HexPrefix prefixMode);
            PadSpaces = padSpaces;
            UpperCase = upperCase;
            PrefixMode = prefixMode;
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.WriteContent(kind, bw, partInfo);
            GenericBitConverter.WriteUInt32(kind, ByteOrder, bw);
            GenericBitConverter.WriteUInt8(kind, CreateFlags(PadSpaces, UpperCase, PrefixMode), bw);
        }

        /// <summary>
        /// Bit 0 is pad-with-spaces, bit 1 is upper-case digits, and bits 2 and 3 hold the prefix
        /// mode. For example true, false and HexPrefix.UpperCase give 1 | 0 | 8 = 9.
        /// </summary>
        public static byte CreateFlags(bool padSpaces, bool upperCase, HexPrefix prefixMode)
        {
            return (byte)(
                (padSpaces ? 1 : 0) | 
                (upperCase ? 2 : 0) | 
                ((byte)prefixMode << 2));
        }

        public static void ParseFlags(byte flags, out bool padSpaces, out bool upperCase, out HexPrefix prefixMode)
        {
            padSpaces = (flags & 1) > 0;
            upperCase = (flags & 2) > 0;
            // The shift binds tighter than the AND, so this masks with 12 and then shifts down,
            // giving 9 → UpperCase.
            prefixMode = (HexPrefix)((flags & 3 << 2) >> 2);
        }

        /// <summary>
        /// Order: prefix, optional whitespace, an optional "0x" that needs at least one byte after
        /// it, hex digits parsed as ulong, then suffix. The value is always written as
        /// non-negative.
        /// </summary>
        public override bool ConsumeValue(ReadOnlySpan<byte> data, out int bytesConsumed, Span<byte> output, out int bytesWritten)
        {
            var suffix = Suffix.GetUTF8Span();
            var prefix = Prefix.GetUTF8Span();

            bytesWritten = 0;

            if (!UTF8Helpers.ConsumePrefixEscaped(data, prefix, out bytesConsumed))
                return false;

            SkipWhitespace(data, ref bytesConsumed);
            if (data.Length > bytesConsumed + 2
                 && data[bytesConsumed] == '0'
                 && (data[bytesConsumed + 1] | 32) == 'x')
            {
                bytesConsumed += 2;
            }

            if (!Utf8Parser.TryParse(data.Slice(bytesConsumed), out ulong ul64, out int usedChars, 'x'))
                return false;
            bytesConsumed += usedChars;

            if (!UTF8Helpers.ConsumePrefixEscaped(data.Slice(bytesConsumed), suffix, out usedChars))
                return false;
            bytesConsumed += usedChars;


            return IGenericParser.WriteValueFromSU64(OutType, false, ul64, output, out bytesWritten);
        }

        /// <summary>
        /// Succeeds only when the whole input is consumed, so trailing bytes after the suffix make
        /// it fail.
        /// </summary>
        public override bool UpdateValue(ReadOnlySpan<byte> data, Span<byte> output, out int bytesWritten)
        {

            bool result = ConsumeValue(data, out int usedBytes, output, out bytesWritten);
            return result && usedBytes == data.Length;
        }

        public override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            var prefix = Prefix.GetUTF8Span();
            var suffix = Suffix.GetUTF8Span();

            bytesWritten = 0;

            // Requires room for at least one byte beyond prefix and suffix before anything is
            // written, which also makes the prefix copy fit.
            if (output.Length <= prefix.Length + suffix.Length)
                return false;
            if (!IGenericParser.ReadValueAsSU64(OutType, out bool sign, out ulong ul64, value))
                return false;
            prefix.CopyTo(output.Slice(bytesWritten));
            bytesWritten += prefix.Length;

            if (!NumericParser.TryPrintHexadecimal(output.Slice(bytesWritten), out int usedOutputBytes, sign, ul64, ByteOrder, PrefixMode, UpperCase, PadSpaces, MinLength))
                return false;
            bytesWritten += usedOutputBytes;


            // The suffix copy fails instead of throwing when too little space is left after the
            // digits.
            if (!suffix.TryCopyTo(output.Slice(bytesWritten)))
                return false;
            bytesWritten += suffix.Length;
            return true;
        }

        public override int EstimateMaxWriteSize()
        {
            // Hex print bound plus the exact byte lengths of prefix and suffix.
            return NumericParser.EstimateMaxHexPrintSize(PrefixMode, MinLength) + Prefix.ByteLength + Suffix.ByteLength;
        }
    }
}
