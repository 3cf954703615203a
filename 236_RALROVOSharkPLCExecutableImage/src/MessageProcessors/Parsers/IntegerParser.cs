/*
 * Reads and writes signed decimal integers framed by a fixed prefix and suffix. ConsumeValue
 * matches the prefix, skips whitespace, takes an optional '+' or '-', and parses the digits as an
 * unsigned 64-bit magnitude. It then matches the suffix and hands sign and magnitude to
 * WriteValueFromSU64 for the configured OutType. WriteToOutput runs the reverse path:
 * ReadValueAsSU64 splits the stored value into sign and magnitude, and TryPrintInteger prints it
 * between prefix and suffix using the sign and padding flags.
 */
using System;
using System.Buffers;
using System.Buffers.Text;
using System.IO;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using static RALROVO.SharkPLC.ExecutableImage.MessageProcessors.IGenericParser;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers
{
    public class IntegerParser : NumericParser
    {
        public override ParserType Type => ParserType.Integer;
        public bool ForceSign { get; set; }
        public bool PadSpaces { get; set; }

        public override bool ConsumeValue(ReadOnlySpan<byte> data, out int bytesConsumed, Span<byte> output,
            out int bytesWritten)
        {
            var suffix = Suffix.GetUTF8Span();
            var prefix = Prefix.GetUTF8Span();
            bytesWritten = 0;

            //Parse the prefix
            if (!UTF8Helpers.ConsumePrefixEscaped(data, prefix, out bytesConsumed)) return false;

            //Skip whitespace
            SkipWhitespace(data, ref bytesConsumed);

            //Read any sign character
            var isNegative = false;
            // Whitespace is skipped only before the sign, so "- 5" fails at the digit parse.
            if (data.Length > bytesConsumed)
                switch (data[bytesConsumed])
                {
                    case (byte) '+':
                        bytesConsumed++;
                        break;
                    case (byte) '-':
                        isNegative = true;
                        bytesConsumed++;
                        break;
                }

            //Read the value
            if (!Utf8Parser.TryParse(data.Slice(bytesConsumed), out ulong value, out var consumed)) return false;
            // Utf8Parser fails on a missing digit or a magnitude above ulong.MaxValue; "-0" keeps
            // isNegative set with value 0.
            bytesConsumed += consumed;

            //Parse the suffix
            if (!UTF8Helpers.ConsumePrefixEscaped(data.Slice(bytesConsumed), suffix, out var suffixConsumed))
                return false;
            bytesConsumed += suffixConsumed;

            //Formulate the output
            return WriteValueFromSU64(OutType, isNegative, value, output, out bytesWritten);
        }

        public override int EstimateMaxWriteSize()
        {
            // Leaves room for the longest 64-bit number or MinLength, plus a sign, then adds the
            // prefix and suffix bytes.
            return EstimateMaxIntPrintSize(MinLength) + Prefix.ByteLength + Suffix.ByteLength;
        }

        public override bool UpdateValue(ReadOnlySpan<byte> data, Span<byte> output, out int bytesWritten)
        {
            // An update only succeeds when the text is exactly one value with nothing left after
            // the suffix.
            return ConsumeValue(data, out var consumed, output, out bytesWritten) && consumed == data.Length;
        }

        public override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten,
            bool doLogicalOr)
        {
            var prefix = Prefix.GetUTF8Span();
            var postfix = Suffix.GetUTF8Span();
            bytesWritten = 0;

            //Check length for oob
            if (output.Length <= prefix.Length + postfix.Length) return false;

            //Read the input
            if (!ReadValueAsSU64(OutType, out var isNegative, out var number, value)) return false;

            //Write prefix
            prefix.CopyTo(output.Slice(bytesWritten));
            bytesWritten += prefix.Length;

            //Write value
            if (!TryPrintInteger(output.Slice(bytesWritten), out var writeLen, isNegative, number, ForceSign,
                PadSpaces, MinLength)) return false;
            bytesWritten += writeLen;

            //Write postfix
            if (!postfix.TryCopyTo(output.Slice(bytesWritten))) return false;
            bytesWritten += postfix.Length;

            return true;
        }

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.ReadContent(kind, br, partInfo);
            // The pad and sign flags share one byte in the layout FloatParser also uses, and
            // WriteContent writes that byte in the same place after the base fields.
            FloatParser.ParseFlags(GenericBitConverter.ReadUInt8(kind, br), out var padSpaces, out var forceSign);
            PadSpaces = padSpaces;
            ForceSign = forceSign;
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.WriteContent(kind, bw, partInfo);
            GenericBitConverter.WriteUInt8(kind, FloatParser.CreateFlags(PadSpaces, ForceSign), bw);
        }
    }
}
