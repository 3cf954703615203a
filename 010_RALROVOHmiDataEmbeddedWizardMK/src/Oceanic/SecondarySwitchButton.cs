/*
 * Serializes a switch button as the base gadget's blocks followed by its switch map's blocks; an
 * unset map contributes no bytes.
 */
using System;

namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class SecondarySwitchButton : ValueSizeGadget
{
    public SwitchButtonMapData? SwitchButtonMapData { get; set; }

    /// <summary>
    /// Hides the base size, so GetSizeInBlocks reports it. A map with one entry of 2-block data
    /// adds 1 + (1 + 2) = 4 blocks.
    /// </summary>
    public int SizeInBlocks => base.SizeInBlocks + (SwitchButtonMapData?.SizeInBlocks ?? 0);

    public SecondarySwitchButton() : base((int) GadgetId.SecondarySwitchButton)
    {
    }

    public override int GetSizeInBlocks() => SizeInBlocks;

    public override ReadOnlySpan<byte> GetBytes()
    {
        var bytes = new byte[4 * SizeInBlocks].AsSpan();
        var i = 0;
        base.GetBytes().CopyTo(bytes);
        i += base.SizeInBlocks;
        SwitchButtonMapData?.GetBytes().CopyTo(bytes.Slice(4 * i));
        i += SwitchButtonMapData?.SizeInBlocks ?? 0;
        return bytes;
    }
}
