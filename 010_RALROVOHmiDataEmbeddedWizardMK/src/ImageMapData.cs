/*
 * Encodes value-to-image-path pairs as a count block, then one value block and the path's text
 * blocks for each pair.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class ImageMapData
    {
        public (int Value, TextData Image)[] Map { get; set; }

        public uint Length => (uint)(Map == null ? 0 : Map.Length);

        /// <summary>
        /// Paths vary in length, so offsets are running sums. Two entries with 2-block and 3-block
        /// paths give 1 + (1+2) + (1+3) = 8 blocks, and the second value starts at block 4.
        /// </summary>
        public int SizeInBlocks =>
            1 + 
            (Map == null ? 0 : Map.Sum(item => 1 + item.Image.SizeInBlocks));

        public ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();

            var index = 0;
            FastBitConverter.WriteHiLoUInt32(byteSpan, Length);
            index++;
            for (int i = 0; i < Map?.Length; i++)
            {
                FastBitConverter.WriteHiLoInt32(byteSpan.Slice(4 * index), Map[i].Value);
                index++;
                Map[i].Image.GetBytes().CopyTo(byteSpan.Slice(4 * index));
                index += Map[i].Image.SizeInBlocks;
            }
            return byteSpan;
        }
    }
}
