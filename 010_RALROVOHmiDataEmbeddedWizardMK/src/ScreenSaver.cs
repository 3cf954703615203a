/*
 * Serializes a screen saver page: the base gadget's blocks, then Brightness, TimeInterval and the
 * gadget count, then each child gadget's bytes back to back. Gadgets is enumerated for the count,
 * for the size sum and in the copy loop, so it must yield the same items each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK;

public class ScreenSaver : GadgetBase, IPage
{
    public uint Id { get; set; }
    public uint Brightness { get; set; }
    public uint TimeInterval { get; set; }

    public uint ItemsCount => (uint) (Gadgets?.Count() ?? 0);

    public IEnumerable<GadgetBase>? Gadgets { get; set; }

    public int SizeInBlocks =>
        base.SizeInBlocks + 1 + 1 + 1 + (Gadgets?.Sum(gadget => gadget.GetSizeInBlocks()) ?? 0);

    public ScreenSaver() : base((int) GadgetId.ScreenSaver)
    {
    }

    public override int GetSizeInBlocks() => SizeInBlocks;

    public override ReadOnlySpan<byte> GetBytes()
    {
        var bytes = new byte[4 * SizeInBlocks].AsSpan();
        base.GetBytes().CopyTo(bytes);
        FastBitConverter.WriteHiLoUInt32(bytes.Slice(4 * base.SizeInBlocks), Brightness);
        FastBitConverter.WriteHiLoUInt32(bytes.Slice(4 * (base.SizeInBlocks + 1)), TimeInterval);
        FastBitConverter.WriteHiLoUInt32(bytes.Slice(4 * (base.SizeInBlocks + 1 + 1)), ItemsCount);
        // Here i is a byte offset, not a block index. Base 2 with gadgets of 3 and 4 blocks gives
        // 12 blocks, with the children starting at byte 20.
        var i = 4 * (base.SizeInBlocks + 1 + 1 + 1);
        if (Gadgets is not null)
            foreach (var gadget in Gadgets)
            {
                gadget.GetBytes().CopyTo(bytes.Slice(i));
                i += 4 * gadget.GetSizeInBlocks();
            }

        return bytes;
    }
}
