/*
 * Serializes vertical text as its base gadget's blocks plus one trailing block holding Height.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic;

public class VerticalText : TextAlignFontSizeBoldItalicColorGadget
{
    public uint Height { get; set; }

    /// <summary>
    /// Hides the base size; GetSizeInBlocks returns this value so the Height block is counted
    /// through base references.
    /// </summary>
    public int SizeInBlocks => base.SizeInBlocks + 1;

    public VerticalText() : base((int) GadgetId.VerticalText)
    {
    }

    public override int GetSizeInBlocks() => SizeInBlocks;

    public override ReadOnlySpan<byte> GetBytes()
    {
        var bytes = new byte[4 * SizeInBlocks].AsSpan();
        var i = 0;
        base.GetBytes().CopyTo(bytes);
        i += base.SizeInBlocks;
        FastBitConverter.WriteHiLoUInt32(bytes.Slice(4 * i), Height);
        ++i;
        return bytes;
    }
}
