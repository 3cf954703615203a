/*
 * Extends the text, alignment, font, size, style and color gadget with one trailing Height block,
 * placed after all base blocks.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class VerticalText : TextAlignFontSizeBoldItalicColorGadget
    { 
        public uint Height { get; set; }

        /// <summary>
        /// GetSizeInBlocks reports this total, so a Page that sums gadgets through the base type
        /// reserves the Height block.
        /// </summary>
        public int SizeInBlocks => base.SizeInBlocks + 1;

        public VerticalText() : base(20)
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
            FastBitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), Height);
            index++;
            return byteSpan;
        }
    }
}
