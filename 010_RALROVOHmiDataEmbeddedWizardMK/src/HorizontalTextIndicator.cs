/*
 * Extends the value, alignment, font, size, style and color gadget with one Width block appended
 * after the base layout.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class HorizontalTextIndicator : ValueAlignFontSizeBoldItalicColorGadget
    {
        public uint Width { get; set; }

        /// <summary>
        /// GetSizeInBlocks reports this total, so code that holds the object as a base type, such
        /// as Page, leaves room for Width.
        /// </summary>
        public int SizeInBlocks => base.SizeInBlocks + 1;

        public HorizontalTextIndicator() : base(23)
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
