/*
 * Writes a text gadget: the header, then the Text data, then Align, FontSize, Bold and Italic as
 * one block each, then a three-block color. The class is concrete and takes its type code from the
 * caller's constructor argument.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class TextAlignFontSizeBoldItalicColorGadget : GadgetBase
    {
        public TextData Text { get; set; }
        public uint Align { get; set; }
        public FontSize FontSize { get; set; }
        public uint Bold { get; set; }
        public uint Italic { get; set; }
        public ColorData Color { get; set; }

        /// <summary>
        /// The total is 7 header blocks, plus Text's blocks, plus 4 single blocks, plus 3 for the
        /// color.
        /// </summary>
        public int SizeInBlocks =>
            base.SizeInBlocks +
            Text.SizeInBlocks +
            1 + // Align
            1 + // Size
            1 + // Bold
            1 + // Italic
            Color.SizeInBlocks;

        public TextAlignFontSizeBoldItalicColorGadget(uint type) : base(type)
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
            Text.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += Text.SizeInBlocks;
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), Align);
            relOffset++;
            // FontSize is an enum cast to uint, so its numeric value, not its name, is what gets
            // written.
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
