/*
 * Stores a message template as byte segments, each tagged with a 16-bit identifier. The writer
 * emits one blob holding every segment's content followed by its identifier, then a size map
 * listing each content length. The reader uses that map to slice the blob back into segments.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
    public class TemplatedBlobProcessor : IMessageProcessor
    {
        public struct Segment
        {
            public ReadOnlyMemory<byte> Content;
            public ushort Identifier;
        }

        public Segment[] Segments { get; set; }

        public override void ReadContent(Endianness kind, BinaryReader br)
        {
            // The blob length is an LSB variable-length integer, while the lengths inside the size
            // map use MSB order.
            int blobLength = GenericBitConverter.ReadVarLength32IntLSB(kind, br);
            byte[] blobContent = GenericBitConverter.ReadBytes(br, blobLength);
            ushort sizeMap = GenericBitConverter.ReadUInt16(kind, br);
            long mapOffset = br.BaseStream.Position;

            List<int> sizeList = new List<int>();
            int encodedLength = 0;
            long mapEnd = mapOffset + sizeMap;
            // Lengths are read until the map's byte size is used up, so the number of segments
            // comes from the map.
            while (br.BaseStream.Position < mapEnd)
            {
                int segmentSize = GenericBitConverter.ReadVarLength32IntMSB(kind, br);

                encodedLength += segmentSize;
                encodedLength += sizeof(ushort);
                sizeList.Add(segmentSize);
            }

            int pos = 0;
            Segment[] segments = new Segment[sizeList.Count];
            for (int i = 0; i < segments.Length; i++)
            {
                // Content slices share the single blob array instead of copying it. Example:
                // lengths 3 and 0 in a 7-byte blob give content at 0..2 with its identifier at 3,
                // then empty content with its identifier at 5.
                segments[i].Content = (sizeList[i] > 0) ? blobContent.AsMemory(pos, sizeList[i]) : ReadOnlyMemory<byte>.Empty;
                pos += sizeList[i];

                segments[i].Identifier = GenericBitConverter.ReadUInt16(kind, blobContent, pos);
                pos += sizeof(ushort);
            }

            Segments = segments;
        }

        public override void WriteContent(Endianness kind, BinaryWriter bw)
        {
            Segment[] segments = Segments ?? new Segment[0];
            ReadOnlyMemory<byte>[] blobContents = new ReadOnlyMemory<byte>[segments.Length];

            int encodedLength = 0, sizeMap = 0;
            for (int i = 0; i < blobContents.Length; i++)
            {
                blobContents[i] = segments[i].Content;
                encodedLength += blobContents[i].Length;
                encodedLength += sizeof(ushort);

                // sizeMap adds up the byte count of each length's variable-length encoding, which
                // is the number of bytes Read walks through in the map.
                sizeMap += GenericBitConverter.Get7BitSegmentCount((uint)blobContents[i].Length);
            }

            GenericBitConverter.WriteVarLength32IntLSB(kind, bw, encodedLength);
            for (int i = 0; i < blobContents.Length; i++)
            {
                GenericBitConverter.WriteBytes(blobContents[i], bw);
                GenericBitConverter.WriteUInt16(kind, segments[i].Identifier, bw);
            }

            // The map size is stored in 16 bits.
            GenericBitConverter.WriteUInt16(kind, (ushort)sizeMap, bw);
            for (int i = 0; i < blobContents.Length; i++)
            {
                GenericBitConverter.WriteVarLength32IntMSB(kind, bw, blobContents[i].Length);
            }
        }
    }
}
