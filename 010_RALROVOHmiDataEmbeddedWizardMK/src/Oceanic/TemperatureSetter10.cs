/*
 * Serializes a temperature setter as the base gadget's blocks followed by one 4-byte block holding
 * DisplayLimits.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class TemperatureSetter10 : ValueMinMaxGadget
{
    public uint DisplayLimits { get; set; }

    /// <summary>
    /// Hides the base size and adds the DisplayLimits block. Base 5 gives 6 blocks, with
    /// DisplayLimits written at byte 20.
    /// </summary>
    public int SizeInBlocks => base.SizeInBlocks + 1;

    public TemperatureSetter10() : base((int) GadgetId.TemperatureSetter10)
    {
    }

    public override int GetSizeInBlocks() => SizeInBlocks;

    public override ReadOnlySpan<byte> GetBytes()
    {
        var bytes = new byte[4 * SizeInBlocks].AsSpan();
        var i = 0;
        base.GetBytes().CopyTo(bytes);
        i += base.SizeInBlocks;
        FastBitConverter.WriteHiLoUInt32(bytes.Slice(4 * i), DisplayLimits);
        ++i;
        return bytes;
    }
}
