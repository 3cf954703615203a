/*
 * Extends the text, alignment, font, size, style and color gadget with one trailing Width block,
 * written after all base blocks.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class HorizontalText : TextAlignFontSizeBoldItalicColorGadget
    {
        public uint Width { get; set; }

        /// <summary>
        /// GetSizeInBlocks returns this total, so a Page that sums gadgets through the base type
        /// counts the extra block.
        /// </summary>
        public int SizeInBlocks => base.SizeInBlocks + 1;

        public HorizontalText() : base(21)
        {
        }

        public override int GetSizeInBlocks() => SizeInBlocks;

        public override ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();

            var index = 0;
            base.GetBytes().CopyTo(byteSpan);
            index += base.SizeInBlocks;
            FastBitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), Width);
            index++;
            return byteSpan;
        }
    }
}
