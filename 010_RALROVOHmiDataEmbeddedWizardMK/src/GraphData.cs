/*
 * Serializes one graph data series as a fixed run of parts: the value, min and max pointers, the
 * label text and the color, each placed where the previous part ended.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;
using RALROVO.HmiData.EmbeddedWizard.MK;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class GraphData
    {
        public DataPointer Value { get; set; }
        public DataPointer Min { get; set; }
        public DataPointer Max { get; set; }
        public TextData Label { get; set; }
        public ColorData Color { get; set; }
        /// <summary>
        /// Every part must be non-null here. The size is the sum of the parts' own block counts,
        /// and GetBytes writes the parts in this same order.
        /// </summary>
        public int SizeInBlocks =>
            Value.SizeInBlocks +
            Min.SizeInBlocks +
            Max.SizeInBlocks +
            Label.SizeInBlocks +
            Color.SizeInBlocks;
            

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
            Label.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += Label.SizeInBlocks;
            Color.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += Color.SizeInBlocks;
            return byteSpan;
        }
    }
}
