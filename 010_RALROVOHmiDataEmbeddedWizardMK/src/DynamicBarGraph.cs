/*
 * Serializes a bar graph gadget with type code 37. After the value, min and max pointers written
 * by ValueMinMaxGadget, it appends under and over limit lists, a bar color, a background color and
 * a label. GetBytes writes the fields in the same order that SizeInBlocks sums them, counted in
 * 4-byte blocks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class DynamicBarGraph : ValueMinMaxGadget
    {
        public BarGraphLimits UnderLimits { get; set; }
        public BarGraphLimits OverLimits { get; set; }
        public ColorData Color { get; set; }
        public ColorData BackgroundColor { get; set; }
        public TextData Label { get; set; }

        /// <summary>
        /// This hides the inherited SizeInBlocks. A null limit list adds nothing, while an empty
        /// one still adds its count block. With both lists null the total is 16+3+3 plus the
        /// label's blocks.
        /// </summary>
        public int SizeInBlocks =>
            base.SizeInBlocks +
            (UnderLimits == null ? 0 : UnderLimits.SizeInBlocks) +
            (OverLimits == null ? 0 : OverLimits.SizeInBlocks) +
            Color.SizeInBlocks +
            BackgroundColor.SizeInBlocks +
            Label.SizeInBlocks;

        public DynamicBarGraph() : base(37)
        {
        }

        /// <summary>
        /// Returning the full total lets GadgetBase write a header Size that covers every field
        /// appended here.
        /// </summary>
        public override int GetSizeInBlocks()
        {
            return SizeInBlocks;
        }

        public override ReadOnlySpan<byte> GetBytes()
        {
            Span<byte> result=  new byte[4 * SizeInBlocks];
            var relOffset = 0;
            // The inherited bytes occupy exactly base.SizeInBlocks blocks, so appending starts at
            // that block index.
            base.GetBytes().CopyTo(result);
            relOffset += base.SizeInBlocks;

            // A null list is skipped in both the copy and the offset advance, so the colors shift
            // up and the layout depends on which lists are set.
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
