/*
 * Extends the value, alignment, font, size, style and color gadget by one Height block appended
 * after the base layout.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class VerticalTextIndicator : ValueAlignFontSizeBoldItalicColorGadget
    {
        public uint Height { get; set; }

        /// <summary>
        /// GetSizeInBlocks returns this total, so code that holds the object as a base type, such
        /// as Page, makes room for Height.
        /// </summary>
        public int SizeInBlocks => base.SizeInBlocks + 1;
        public VerticalTextIndicator() : base(22)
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
