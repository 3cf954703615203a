/*
 * Serializes a bar graph gadget with type code 38. After the value, base, min and max pointers
 * written by ValueBaseMinMaxGadget, it appends under and over limit lists, a bar color, a
 * background color and a label. Sizes and offsets are counted in 4-byte blocks, and GetBytes
 * writes the fields in the same order that SizeInBlocks adds them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class BipolarDynamicBarGraph : ValueBaseMinMaxGadget
    {
        public BarGraphLimits UnderLimits { get; set; }
        public BarGraphLimits OverLimits { get; set; }
        public ColorData Color { get; set; }
        public ColorData BackgroundColor { get; set; }
        public TextData Label { get; set; }

        /// <summary>
        /// This hides the inherited SizeInBlocks. A null limit list adds no blocks and writes no
        /// bytes, while an empty list still writes its single zero count block. With both lists
        /// null the total is 19+3+3 plus the label's blocks.
        /// </summary>
        public int SizeInBlocks => 
            base.SizeInBlocks + 
            (UnderLimits == null ? 0 : UnderLimits.SizeInBlocks) +
            (OverLimits == null ? 0 : OverLimits.SizeInBlocks) +
            Color.SizeInBlocks +
            BackgroundColor.SizeInBlocks +
            Label.SizeInBlocks;

        public BipolarDynamicBarGraph() : base(type: 38)
        {
        }

        /// <summary>
        /// Overriding this lets GadgetBase compute the header Size from the whole gadget rather
        /// than from its own seven blocks.
        /// </summary>
        public override int GetSizeInBlocks()
        {
            return SizeInBlocks;
        }

        public override ReadOnlySpan<byte> GetBytes()
        {
            Span<byte> result = new byte[4 * SizeInBlocks];
            var relOffset = 0;
            // base.GetBytes fills the first base.SizeInBlocks blocks. relOffset counts blocks and
            // is multiplied by 4 only when slicing.
            base.GetBytes().CopyTo(result);
            relOffset += base.SizeInBlocks;
            UnderLimits?.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += UnderLimits == null ? 0 : UnderLimits.SizeInBlocks;
            OverLimits?.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += OverLimits == null ? 0 : OverLimits.SizeInBlocks;
            Color.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += Color.SizeInBlocks;
            BackgroundColor.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += BackgroundColor.SizeInBlocks;
            Label.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += Label.SizeInBlocks;
            return result;
        }
    }
}
