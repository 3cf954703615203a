/*
 * Serializes a horizontal text indicator as its base gadget's blocks plus one trailing 4-byte
 * block holding Width.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class HorizontalTextIndicator : ValueAlignFontSizeBoldItalicColorGadget
{
    public uint Width { get; set; }

    /// <summary>
    /// Hides the base size; GetSizeInBlocks returns this value so the extra Width block is counted
    /// through base references.
    /// </summary>
    public int SizeInBlocks => base.SizeInBlocks + 1;

    public HorizontalTextIndicator() : base((int) GadgetId.HorizontalTextIndicator)
    {
    }

    public override int GetSizeInBlocks() => SizeInBlocks;

    public override ReadOnlySpan<byte> GetBytes()
    {
        var bytes = new byte[4 * SizeInBlocks].AsSpan();
        var i = 0;
        base.GetBytes().CopyTo(bytes);
        i += base.SizeInBlocks;
        FastBitConverter.WriteHiLoUInt32(bytes.Slice(4 * i), Width);
        ++i;
        return bytes;
    }
}
