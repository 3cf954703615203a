/*
 * Serializes a gauge gadget with type code 36. After the value, min and max pointers from
 * ValueMinMaxGadget, it appends an optional segment list, a background color, and DisplayValue and
 * DisplayLimits as one block each. GetBytes writes in the same order that SizeInBlocks sums.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class Gauge12 : ValueMinMaxGadget
    {
        public GaugeSegments Segments { get; set; }
        public ColorData BackgroundColor { get; set; }
        public uint DisplayValue { get; set; }
        public uint DisplayLimits { get; set; }

        public int SizeInBlocks =>
            base.SizeInBlocks +
            (Segments == null ? 0 : Segments.SizeInBlocks) +
            BackgroundColor.SizeInBlocks +
            1 + // DisplayValue
            1; // DisplayLimits

        public Gauge12() : base(type: 36)
        {
        }

        /// <summary>
        /// Returns the full total so that GadgetBase writes the right Size. With no segments the
        /// total is 16+3+2 = 21 blocks, which gives a header Size of 19.
        /// </summary>
        public override int GetSizeInBlocks()
        {
            return SizeInBlocks;
        }

        public override ReadOnlySpan<byte> GetBytes()
        {
            Span<byte> result = new byte[4 * SizeInBlocks];
            var relOffset = 0;
            base.GetBytes().CopyTo(result);
            relOffset += base.SizeInBlocks;
            // A null Segments writes nothing and moves the background color up, so the block
            // layout depends on whether segments are set.
            Segments?.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += Segments == null ? 0 : Segments.SizeInBlocks;
            BackgroundColor.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += BackgroundColor.SizeInBlocks;
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), DisplayValue);
            relOffset++;
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), DisplayLimits);
            relOffset++;
            return result;
        }
    }
}
