/*
 * Serializes one info graph series: the value, min and max pointers, the unit text, the graph and
 * text colors, a raw icon block, then the text. Each part is copied at the running block offset,
 * so the order in GetBytes must match the order summed in SizeInBlocks.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class InfoGraphData
    {
        public DataPointer Value { get; set; }
        public DataPointer Min { get; set; }
        public DataPointer Max { get; set; }
        public TextData Unit { get; set; }
        public ColorData GraphColor { get; set; }
        public ColorData TextColor { get; set; }
        public uint Icon { get; set; }
        public TextData Text { get; set; }

        /// <summary>
        /// Every referenced part must be non-null. Only Icon adds a fixed single block; each of the
        /// others reports its own size.
        /// </summary>
        public int SizeInBlocks =>
            Value.SizeInBlocks +
            Min.SizeInBlocks +
            Max.SizeInBlocks +
            Unit.SizeInBlocks +
            GraphColor.SizeInBlocks +
            TextColor.SizeInBlocks +
            1 +
            Text.SizeInBlocks;

        public ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();

            var index = 0;
            Value.GetBytes().CopyTo(byteSpan);
            index += Value.SizeInBlocks;
            Min.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += Min.SizeInBlocks;
            Max.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += Max.SizeInBlocks;
            Unit.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += Unit.SizeInBlocks;
            GraphColor.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += GraphColor.SizeInBlocks;
            TextColor.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += TextColor.SizeInBlocks;
            // Icon is written directly rather than copied from a nested GetBytes, placed after
            // both colors, and the offset then moves on by exactly one block.
            FastBitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), Icon);
            index++;
            Text.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += Text.SizeInBlocks;
            return byteSpan;
        }
    }
}
