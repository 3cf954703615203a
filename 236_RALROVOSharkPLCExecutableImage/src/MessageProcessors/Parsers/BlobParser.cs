/*
 * Captures a byte run from incoming data and replays it later. ConsumeValue copies up to MaxLength
 * bytes into a store shared by every BlobParser, and WriteToOutput ignores its value argument and
 * emits whatever is stored under Key. Parsers with the same Key therefore read and overwrite one
 * entry, and ClearBlobs empties the store for all of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;
using static RALROVO.SharkPLC.ExecutableImage.MessageProcessors.IGenericParser;
namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers
{
    public class BlobParser : IGenericParser
    {
        public override ParserType Type => ParserType.LocalBlob;
        public MappingType OutType { get; set; }
        public int Key { get; set; }
        public ushort MaxLength { get; set; }

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Field order must match WriteContent: one byte of mapping type, a 32-bit key, then a
            // 16-bit length cap.
            OutType = (MappingType)GenericBitConverter.ReadUInt8(kind, br);
            Key = GenericBitConverter.ReadInt32(kind, br);
            MaxLength = GenericBitConverter.ReadUInt16(kind, br);
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(kind, (byte) OutType, bw);
            GenericBitConverter.WriteInt32(kind, Key, bw);
            GenericBitConverter.WriteUInt16(kind, MaxLength, bw);
        }

        public override bool ConsumeValue(ReadOnlySpan<byte> data, out int bytesConsumed, Span<byte> output,
            out int bytesWritten)
        {
            // The output value is the count taken, not the bytes: with MaxLength 4 and 10 input
            // bytes, 4 bytes are stored and 4 is written.
            bytesConsumed = Math.Min((int) MaxLength, data.Length);
            m_Blobs[Key] = data.Slice(0, bytesConsumed).ToArray();

            return WriteValueFromSU64(OutType, false, (ulong) bytesConsumed, output, out bytesWritten);
        }

        public override int EstimateMaxWriteSize()
        {
            m_Blobs.TryGetValue(Key, out var blob);
            // Nothing is stored under Key yet, so there is nothing to reserve room for.
            if (blob == null) return 0;
            return blob.Length;
        }

        public override bool UpdateValue(ReadOnlySpan<byte> data, Span<byte> output, out int bytesWritten)
        {
            return ConsumeValue(data, out var bytesConsumed, output, out bytesWritten) && bytesConsumed == data.Length;
        }

        public override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten,
            bool doLogicalOr)
        {
            m_Blobs.TryGetValue(Key, out var blob);
            // With no entry, blob is null and AsSpan gives an empty span, so the call succeeds
            // having written 0 bytes.
            var rel = blob.AsSpan();
            if (!rel.TryCopyTo(output))
            {
                bytesWritten = 0;
                return false;
            }

            bytesWritten = rel.Length;
            return true;
        }

        public static void ClearBlobs()
        {
            m_Blobs = new Dictionary<int, byte[]>();
        }
        private static Dictionary<int, byte[]> m_Blobs = new Dictionary<int, byte[]>();
    }
}
