/*
 * Serializes a bipolar bar graph in 4-byte blocks. The base gadget's blocks come first, then the
 * under and over limit sets when they are set, then the color.
 */
using System;

namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class BipolarDynamicBarGraph : ValueBaseMinMaxGadget
{
    public BarGraphLimits? UnderLimits { get; set; }
    public BarGraphLimits? OverLimits { get; set; }
    public ColorData Color { get; set; }

    /// <summary>
    /// Hides the base property, so base-typed callers must use GetSizeInBlocks. For example, base
    /// 5, under 3, no over and color 1 give 9 blocks, with the color at byte 32.
    /// </summary>
    public int SizeInBlocks => base.SizeInBlocks + (UnderLimits?.SizeInBlocks ?? 0) + (OverLimits?.SizeInBlocks ?? 0) +
                               Color.SizeInBlocks;

    public BipolarDynamicBarGraph() : base((int) GadgetId.BipolarDynamicBarGraph)
    {
    }

    public override int GetSizeInBlocks() => SizeInBlocks;

    public override ReadOnlySpan<byte> GetBytes()
    {
        var bytes = new byte[4 * SizeInBlocks].AsSpan();
        var i = 0;
        base.GetBytes().CopyTo(bytes);
        i += base.SizeInBlocks;
        UnderLimits?.GetBytes().CopyTo(bytes.Slice(4 * i));
        i += UnderLimits?.SizeInBlocks ?? 0;
        OverLimits?.GetBytes().CopyTo(bytes.Slice(4 * i));
        i += OverLimits?.SizeInBlocks ?? 0;
        Color.GetBytes().CopyTo(bytes.Slice(4 * i));
        i += Color.SizeInBlocks;
        return bytes;
    }
}
