/*
 * Serializes a list of threshold entries, each a data pointer paired with a color, as one count
 * block followed by the pairs in order. The buffer is sized from SizeInBlocks, so the count header
 * and the per-pair sizes must agree with what GetBytes writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class BarGraphLimits
    {
        public (DataPointer value, ColorData color)[] Data { get; set; }

        /// <summary>
        /// A null Data counts as zero entries, so an unset list still writes a single zero count
        /// block.
        /// </summary>
        public uint Length => (uint)(Data == null ? 0 : Data.Length);

        /// <summary>
        /// One block for Length, then 3+3 for each couple (value, color)
        /// </summary>
        public int SizeInBlocks => 1 + (Data == null ? 0 : Data.Sum(data => data.value.SizeInBlocks + data.color.SizeInBlocks));

        public ReadOnlySpan<byte> GetBytes()
        {
            Span<byte> result = new byte[4 * SizeInBlocks];
            var relOffset = 0;
            // Length first
            FastBitConverter.WriteHiLoUInt32(result, Length);
            relOffset++;

            // When Data is null the comparison with a null length is false and the loop is
            // skipped. Each pair takes 3+3 blocks, so for two pairs the buffer is 1+12 = 13
            // blocks, or 52 bytes.
            for (int i = 0; i < Data?.Length; i++)
            {
                // value
                Data[i].value.GetBytes().CopyTo(result.Slice(4 * relOffset));
                relOffset += Data[i].value.SizeInBlocks;
                // color
                Data[i].color.GetBytes().CopyTo(result.Slice(4 * relOffset));
                relOffset += Data[i].color.SizeInBlocks;
            }
            return result;
        }
    }
}
