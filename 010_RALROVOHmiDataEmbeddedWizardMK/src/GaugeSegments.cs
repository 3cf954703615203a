/*
 * Serializes a list of gauge segments, each a From and To data pointer plus a color, into 4-byte
 * blocks: one count block, then each segment's three parts in order. GetBytes sizes its buffer
 * from SizeInBlocks, so both must walk the parts the same way.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class GaugeSegments
    {
        public (DataPointer From, DataPointer To, ColorData Color)[] Data { get; set; }

        public uint Length => (uint)(Data == null ? 0 : Data.Length);

        /// <summary>
        /// A null Data gives 1 block, the count alone; two segments whose three parts took one
        /// block each would give 1 + 2×3 = 7.
        /// </summary>
        public int SizeInBlocks => 1 + (Data == null ? 0 : Data.Sum(data => data.From.SizeInBlocks + data.To.SizeInBlocks + data.Color.SizeInBlocks));

        public ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();
            var index = 0;
            FastBitConverter.WriteHiLoUInt32(byteSpan, Length);
            index++;
            // When Data is null the comparison with null is false, so the loop does not run and
            // only a count of 0 is written.
            for (int i = 0; i < Data?.Length; i++)
            {
                Data[i].From.GetBytes().CopyTo(byteSpan.Slice(4 * index));
                index += Data[i].From.SizeInBlocks;
                Data[i].To.GetBytes().CopyTo(byteSpan.Slice(4 * index));
                index += Data[i].To.SizeInBlocks;
                Data[i].Color.GetBytes().CopyTo(byteSpan.Slice(4 * index));
                index += Data[i].Color.SizeInBlocks;
            }
            return byteSpan;
        }
    }
}
