/*
 * Null-object parser: one shared instance, reached through Instance because the constructor is
 * private, which IGenericParser.Read returns for the None tag and for unknown tags. Every
 * operation reports failure with zero counts, the size estimate is 0, and no content is stored or
 * read, matching Write, which emits only the None tag for it.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors
{
    public class NoneParser : IGenericParser
    {
        public static readonly NoneParser Instance = new NoneParser();

        private NoneParser()
        {
        }

        public override ParserType Type => ParserType.None;

        public override bool ConsumeValue(ReadOnlySpan<byte> data, out int bytesConsumed, Span<byte> output,
            out int bytesWritten)
        {
            bytesConsumed = 0;
            bytesWritten = 0;
            return false;
        }

        public override int EstimateMaxWriteSize() => 0;

        public override bool UpdateValue(ReadOnlySpan<byte> data, Span<byte> output, out int bytesWritten)
        {
            bytesWritten = 0;
            return false;
        }

        public override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten,
            bool doLogicalOr)
        {
            bytesWritten = 0;
            return false;
        }

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
        }
    }
}
