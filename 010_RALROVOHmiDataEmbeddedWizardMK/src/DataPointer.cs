/*
 * Describes a variable reference by UId, Length and Offset and writes it as three 4-byte blocks in
 * that order. Every gadget field of this type takes exactly three blocks.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public struct DataPointer
    {
        public uint UId { get; set; }
        public uint Length { get; set; }
        public uint Offset { get; set; }

        public int SizeInBlocks => 3;

        public ReadOnlySpan<byte> GetBytes()
        {
            Span<byte> result = new byte[4 * SizeInBlocks];
            FastBitConverter.WriteHiLoUInt32(result, UId);
            FastBitConverter.WriteHiLoUInt32(result.Slice(4), Length);
            FastBitConverter.WriteHiLoUInt32(result.Slice(8), Offset);
            return result;
        }
    }
}
