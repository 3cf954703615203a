/*
 * Describes a message as a sequence of segments, each one literal UTF-8 text optionally followed
 * by a value field named by a nonzero identifier. Read checks each literal byte for byte, then
 * lets the adapter's target parsers for that identifier consume the value after it. Write emits
 * each literal and then the text from the adapter's source parsers, and GetMaxContentSize adds up
 * literal lengths and parser estimates. ReadContent and WriteContent store the segments as one
 * block of content bytes and 2-byte identifiers, followed by the size list's 2-byte length and
 * each content length as a variable-length integer.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors
{
    public partial class TemplatedBlobProcessor : IMessageProcessor
    {
        public Segment[] Segments { get; set; } 

        public override void ReadContent(Endianness kind, BinaryReader br)
        {
            // Block length, then the block holding every segment's content followed by its 2-byte
            // identifier.
            int lb = GenericBitConverter.ReadVarLength32IntLSB(kind, br);
            byte[] block = GenericBitConverter.ReadBytes(br, lb);
            // Byte length of the size list that follows; sizes are read until that many bytes are
            // used up.
            ushort recsegsize = GenericBitConverter.ReadUInt16(kind, br);
            List<int> segments = new List<int>();
            long recstart = br.BaseStream.Position + recsegsize;

            int msize = 0;
            while (br.BaseStream.Position < recstart)
            {
                int ss = GenericBitConverter.ReadVarLength32IntMSB(kind, br);
                msize += ss;
                msize += 2; // For ushort.
                segments.Add(ss);
            }
            int sctr = 0;
            Segment[] final = new Segment[segments.Count];
            // Walks the block with sctr: content of the recorded size, then the identifier right
            // after it; e.g. sizes 2 and 0 give content at 0 to 1, id at 2, empty content, then id
            // at 4.
            for (int i = 0; i < final.Length; i++)
            {
                // Contents are views into the block array, and zero-length segments get
                // Memory.Empty.
                var cont = segments[i] > 0 ? block.AsMemory(sctr, segments[i]) : Memory<byte>.Empty;
                sctr += segments[i];
                ushort id = GenericBitConverter.ReadUInt16(kind, block, sctr);
                final[i] = new Segment(cont, id);
                sctr += 2;
            }

            Segments = final;
        }
        public override void WriteContent(Endianness kind, BinaryWriter bw)
        {
            Segment[] segs = Segments ?? Array.Empty<Segment>();
            int[] sizes = new int[segs.Length];

            int cs = 0;
            int segCountExpand = 0;
            int maxSize = 0;
            for (int i = 0; i < sizes.Length; i++)
            {
                // cs totals content plus 2 per identifier, which is the block length ReadContent
                // reads back.
                int cl = sizes[i] = segs[i].GetUtf8ContentLength();
                cs += cl;
                cs += 2; // two bytes so that we can read it as an int 16                
                if (cl > maxSize)
                    maxSize = cl;
                // segCountExpand becomes the 2-byte size-list length that ReadContent uses to find
                // where the sizes end.
                segCountExpand += GenericBitConverter.Get7BitSegmentCount((uint)cl); // Necessary so that we can advance to the next segment
            }

            GenericBitConverter.WriteVarLength32IntLSB(kind, bw, cs);


            // One rented buffer sized for the largest segment is reused; the ArraySegment limits
            // each write to that segment's length, because a rented array may be larger.
            var poolArray = ArrayPool<byte>.Shared.Rent(maxSize);
            try
            {
                for (int i = 0; i < sizes.Length; i++)
                {
                    var span = new ArraySegment<byte>(poolArray, 0, sizes[i]);
                    segs[i].TryWriteUtf8Content(span, out _);
                    GenericBitConverter.WriteBytes(span, bw);
                    GenericBitConverter.WriteUInt16(kind, segs[i].Identifier, bw);
                }
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(poolArray);
            }

            GenericBitConverter.WriteUInt16(kind, (ushort)segCountExpand, bw);
            for (int i = 0; i < sizes.Length; i++)
                GenericBitConverter.WriteVarLength32IntMSB(kind, bw, sizes[i]);
        }
        public override int GetMaxContentSize<TAdapter>(TAdapter adapter = default)
        {
            Segment[] segs = Segments ?? Array.Empty<Segment>();
            int maxSize = 0;
            for (int i = 0; i < segs.Length; i++)
            {
                var cont = segs[i];
                maxSize += cont.GetUtf8ContentLength();
                // Identifier 0 marks a pure literal with no value field.
                if (cont.Identifier != 0)
                {
                    int cid = 0;
                    // Each source parser the adapter returns for the identifier adds its
                    // worst-case output size.
                    while (cid >= 0 && adapter.TryGetSource(cont.Identifier, cid, out IGenericParser parser, out var value, out cid))
                    {
                        maxSize += parser.EstimateMaxWriteSize();
                    }
                }
            }
            return maxSize;
        }

        public override bool Read<TAdapter>(ReadOnlySpan<byte> message, out int bytesConsumed, TAdapter adapter)
        {
            bytesConsumed = 0;
            Segment[] segs = Segments ?? Array.Empty<Segment>();
            for (int i = 0; i < segs.Length; i++)
            {
                var data = segs[i].Utf8Content;
                // The literal must appear exactly at the current position; a short message or any
                // differing byte fails.
                if (bytesConsumed + data.Length > message.Length || !message.Slice(bytesConsumed, data.Length).SequenceEqual(data))
                    return false;
                bytesConsumed += data.Length;

                ushort id = segs[i].Identifier;
                if (id != 0)
                {
                    var base_msg_region = message.Slice(bytesConsumed);
                    if (!adapter.TryGetTarget(id, 0, out var parser, out var output, out int cid))
                        return false;
                    // Every chained target parses the same region, and the cursor moves by the
                    // longest consumption; e.g. parsers using 3 and 5 bytes move it by 5.
                    if (parser.ConsumeValue(base_msg_region, out int bc, output, out _))
                    {
                        while (cid > 0 && adapter.TryGetTarget(id, cid, out parser, out output, out cid))
                        {
                            if (!parser.ConsumeValue(base_msg_region, out int bc2, output, out _))
                                return false;
                            bc = bc2 > bc ? bc2 : bc;
                        }
                        bytesConsumed += bc;
                    }
                    else
                    {
                        return false;
                    }
                }

            }


            // Bytes after the last segment are not checked; bytesConsumed shows how far the
            // template reached.
            return true;
        }
        public override bool Write<TAdapter>(Span<byte> destination, out int bytesWritten, bool doLogicalOr, TAdapter adapter)
        {
            bytesWritten = 0;
            Segment[] segs = Segments ?? Array.Empty<Segment>();
            for (int i = 0; i < segs.Length; i++)
            {
                // The literal comes first, then the values, each written into the remaining
                // destination; any failed write fails the call.
                if (!segs[i].TryWriteUtf8Content(destination.Slice(bytesWritten), out int wc1))
                    return false;
                bytesWritten += wc1;

                ushort id = segs[i].Identifier;
                if (id != 0)
                {
                    if (!adapter.TryGetSource(id, 0, out var parser, out var output, out int cid))
                        return false;
                    if (!parser.WriteToOutput(output, destination.Slice(bytesWritten), out int wc2, doLogicalOr))
                        return false;
                    bytesWritten += wc2;
                    // Further sources chain through cid until it is 0, and doLogicalOr is passed
                    // to every parser.
                    while (cid > 0 && adapter.TryGetSource(id, cid, out parser, out output, out cid))
                    {
                        if (!parser.WriteToOutput(output, destination.Slice(bytesWritten), out int wc3, doLogicalOr))
                            return false;
                        bytesWritten += wc3;

                    }
                }
            }
            return true;
        }

        public partial struct Segment
        {
            /// <summary>
            /// Only one of the two content forms is set, depending on which constructor built the
            /// segment.
            /// </summary>
            private readonly ReadOnlyMemory<byte> m_Utf8Content;
            private readonly string m_StringContent;
            public readonly ushort Identifier;

            public Segment(string content, ushort identifier)
            {
                m_StringContent = content;
                m_Utf8Content = default;
                Identifier = identifier;
            }

            public Segment(ReadOnlyMemory<byte> utf8Content, ushort identifier)
            {
                m_Utf8Content = utf8Content;
                m_StringContent = null;
                Identifier = identifier;
            }
        }
    }
}
