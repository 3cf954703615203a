/*
 * Parses a floating-point number from text and writes one back out, with a configurable prefix,
 * suffix, precision, forced sign and padding. Its settings follow the base parser's content as a
 * precision byte and then a flag byte. ConsumeValue and UpdateValue turn text into a double and
 * store it in the output buffer in the OutType format. WriteToOutput reads that stored value back
 * and prints it between the prefix and suffix.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.Buffers.Text;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers
{
    public class FloatParser : NumericParser
    {
        public override ParserType Type => ParserType.FloatingPoint;

        public byte WritePrecision { get; set; }    // this is the precision we write with 
        public bool ForceSign { get; set; }     // if we should force a sign for the written buffer
        public bool PadSpaces { get; set; }


        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.ReadContent(kind, br, partInfo);
            WritePrecision = GenericBitConverter.ReadUInt8(kind, br);

            ParseFlags(GenericBitConverter.ReadUInt8(kind, br), out bool ps, out bool fs);
            PadSpaces = ps; ForceSign = fs;
        }
        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.WriteContent(kind, bw, partInfo);
            GenericBitConverter.WriteUInt8(kind, WritePrecision, bw);
            GenericBitConverter.WriteUInt8(kind, CreateFlags(PadSpaces, ForceSign), bw);

        }



        /// <summary>
        /// Bit 0 is padding and bit 1 is forced sign, e.g. both set gives 3; ParseFlags reads the
        /// same bits and ignores the rest.
        /// </summary>
        public static byte CreateFlags(bool padSpaces, bool forceSign)
        {
            return (byte)((padSpaces ? 0x1 : 0x0) | (forceSign ? 0x02 : 0x00));
        }
        public static void ParseFlags(byte flags, out bool padSpaces, out bool forceSign)
        {
            padSpaces = (flags & 0x01) > 0;
            forceSign = (flags & 0x02) > 0;
        }

        public override bool ConsumeValue(ReadOnlySpan<byte> data, out int bytesConsumed, Span<byte> output, out int bytesWritten)
        {
            var prefix = Prefix.GetUTF8Span();
            var suffix = Suffix.GetUTF8Span();
            bytesWritten = 0;
            if (!UTF8Helpers.ConsumePrefixEscaped(data, prefix, out bytesConsumed))
                return false;


            SkipWhitespace(data, ref bytesConsumed);

            // The sign is checked on the raw text, so a non-negative parsed value that follows '-'
            // is negated.
            bool isNeg = data.Length > bytesConsumed && data[bytesConsumed] == '-';


            if (!Utf8Parser.TryParse(data.Slice(bytesConsumed), out double bv, out int amntc))
                return false;
            if (isNeg && bv >= 0)
                bv = -bv;
            bytesConsumed += amntc;
            if (!UTF8Helpers.ConsumePrefixEscaped(data.Slice(bytesConsumed), suffix, out amntc))
                return false;
            bytesConsumed += amntc;

            return WriteValueFromF64(OutType, bv, output, out bytesWritten);
        }

        public override bool UpdateValue(ReadOnlySpan<byte> data, Span<byte> output, out int bytesWritten)
        {
            // The value text must be used in full, so bytes after the suffix make it fail.
            return ConsumeValue(data, out int bytesConsumed, output, out bytesWritten) && bytesConsumed == data.Length;
        }

        public override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            var prefix = Prefix.GetUTF8Span();
            var suffix = Suffix.GetUTF8Span();
            bytesWritten = 0;
            // Needs room for at least one number byte beyond prefix and suffix; e.g. a 2-byte
            // prefix and 1-byte suffix require at least 4 bytes.
            if (output.Length <= prefix.Length + suffix.Length)
                return false;

            // value holds the stored number in OutType format, not text.
            if (!ReadValueAsF64(OutType, out double val, value))
                return false;

            prefix.CopyTo(output.Slice(bytesWritten));
            bytesWritten += prefix.Length;

            if (!TryPrintFloat(output.Slice(bytesWritten), out int wv, val, ForceSign, PadSpaces, MinLength, WritePrecision))
                return false;
            bytesWritten += wv;

            if (!suffix.TryCopyTo(output.Slice(bytesWritten)))
                return false;
            bytesWritten += suffix.Length;


            return true;
        }
        public override int EstimateMaxWriteSize()
        {
            // Upper bound for sizing buffers: the number's largest printed width for MinLength and
            // WritePrecision, plus the prefix and suffix bytes.
            return EstimateMaxFloatPrintSize(MinLength, WritePrecision) + Prefix.ByteLength + Suffix.ByteLength;
        }
    }
}
