/*
 * Encodes presets, each a float value and a color, as a count block followed by one float block
 * and the color's blocks for each preset.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class RealSchedulerPresets
    {
        public (float Value, ColorData Color)[] Data { get; set; }

        public uint Length => (uint)(Data == null ? 0 : Data.Length);

        /// <summary>
        /// Two presets with 1-block colors take 1 + 2×(1+1) = 5 blocks. A null Data gives a single
        /// block holding a zero count.
        /// </summary>
        public int SizeInBlocks => 1 + (Data == null ? 0 : Data.Sum(data => 1 + data.Color.SizeInBlocks));

        public ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();

            var index = 0;
            FastBitConverter.WriteHiLoUInt32(byteSpan, Length);
            index++;
            for (int i = 0; i < Data?.Length; i++)
            {
                FastBitConverter.WriteHiLoFloat32(byteSpan.Slice(4 * index), Data[i].Value);
                index++;
                Data[i].Color.GetBytes().CopyTo(byteSpan.Slice(4 * index));
                index += Data[i].Color.SizeInBlocks;
            }
            return byteSpan;
        }
    }
}
