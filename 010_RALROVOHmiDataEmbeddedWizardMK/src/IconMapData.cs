/*
 * Encodes a table of integer values and icon numbers as a count block followed by two blocks per
 * entry.
 */
using RALROVO.Core.Platforms;
using System;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class IconMapData
    {
        public (int Value, uint Icon)[] Map { get; set; }
        public uint Length => (uint)(Map == null ? 0 : Map.Length);

        /// <summary>
        /// Entry i sits at blocks 1+2i and 2+2i, so three entries take 1 + 3×2 = 7 blocks. A null
        /// Map writes only the count 0.
        /// </summary>
        public int SizeInBlocks => 1 + (Map == null ? 0 : Map.Length * 2);

        public ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();

            FastBitConverter.WriteHiLoUInt32(byteSpan, Length);
            for (int i = 0; i < Map?.Length; i++)
            {
                FastBitConverter.WriteHiLoInt32(byteSpan.Slice(4 * (1 + 2 * i)), Map[i].Value);
                FastBitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * (1 + 2 * i + 1)), Map[i].Icon);
            }
            return byteSpan;
        }
    }
}
