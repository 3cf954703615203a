/*
 * Serializes a gauge as the base gadget's blocks and the optional segments, followed by
 * DisplayValue and DisplayLimits in one 4-byte block each.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class Gauge10 : ValueMinMaxGadget
{
    public GaugeSegments? Segments { get; set; }
    public uint DisplayValue { get; set; }
    public uint DisplayLimits { get; set; }

    /// <summary>
    /// Two fixed blocks follow the segments. Base 6 and segments 4 give 12 blocks (48 bytes), with
    /// DisplayValue at byte 40 and DisplayLimits at byte 44.
    /// </summary>
    public int SizeInBlocks => base.SizeInBlocks + (Segments?.SizeInBlocks ?? 0) + 1 + 1;

    public Gauge10() : base((int) GadgetId.Gauge10)
    {
    }

    public override int GetSizeInBlocks() => SizeInBlocks;

    public override ReadOnlySpan<byte> GetBytes()
    {
        var bytes = new byte[4 * SizeInBlocks].AsSpan();
        var i = 0;
        base.GetBytes().CopyTo(bytes);
        i += base.SizeInBlocks;
        Segments?.GetBytes().CopyTo(bytes.Slice(4 * i));
        i += Segments?.SizeInBlocks ?? 0;
        FastBitConverter.WriteHiLoUInt32(bytes.Slice(4 * i), DisplayValue);
        ++i;
        FastBitConverter.WriteHiLoUInt32(bytes.Slice(4 * i), DisplayLimits);
        ++i;
        return bytes;
    }
}
