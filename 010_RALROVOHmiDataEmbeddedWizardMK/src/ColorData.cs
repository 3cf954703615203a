/*
 * Holds a color as three uint channels and writes them as three 4-byte blocks in red, green, blue
 * order. Each channel is written whole, with no range check.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public struct ColorData
    {
        public uint Red { get; set; }
        public uint Green { get; set; }
        public uint Blue { get; set; }

        public int SizeInBlocks => 3;

        public ReadOnlySpan<byte> GetBytes()
        {
            Span<byte> result = new byte[4 * SizeInBlocks];
            FastBitConverter.WriteHiLoUInt32(result, Red);
            FastBitConverter.WriteHiLoUInt32(result.Slice(4), Green);
            FastBitConverter.WriteHiLoUInt32(result.Slice(8), Blue);
            return result;
        }
    }
}
