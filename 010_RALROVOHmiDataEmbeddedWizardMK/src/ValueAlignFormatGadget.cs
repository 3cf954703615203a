/*
 * Appends a Format text after the value pointer and the Align block, starting at block 11, which
 * is byte 44.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class ValueAlignFormatGadget : ValueAlignGadget 
    {
        public TextData Format { get; set; }

        public int SizeInBlocks => 
            base.SizeInBlocks +
            Format.SizeInBlocks;

        public ValueAlignFormatGadget(uint type) : base(type)
        {
        }

        public override int GetSizeInBlocks()
        {
            return SizeInBlocks;
        }

        public override ReadOnlySpan<byte> GetBytes()
        {
            Span<byte> result = new byte[4 * SizeInBlocks];
            base.GetBytes().CopyTo(result);
            Format.GetBytes().CopyTo(result.Slice(4 * base.SizeInBlocks));
            return result;
        }
    }
}
