/*
 * Extends the value-and-align layout with font size, bold and italic blocks and a three-block
 * color. This gives 7+3+1+3+3 = 17 blocks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class ValueAlignFontSizeBoldItalicColorGadget : ValueAlignGadget
    {
        public FontSize FontSize { get; set; }
        public uint Bold { get; set; }
        public uint Italic { get; set; }
        public ColorData Color { get; set; }

        public int SizeInBlocks =>
            base.SizeInBlocks +
            1 + // FontSize
            1 + // Bold
            1 + // Italic
            Color.SizeInBlocks;

        public ValueAlignFontSizeBoldItalicColorGadget(uint type) : base(type)
        {
        }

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
            // FontSize is written as its underlying numeric enum value, at block 11, which is byte
            // 44.
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), (uint)FontSize);
            relOffset++;
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), Bold);
            relOffset++;
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), Italic);
            relOffset++;
            Color.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += Color.SizeInBlocks;
            return result;
        }
    }
}
