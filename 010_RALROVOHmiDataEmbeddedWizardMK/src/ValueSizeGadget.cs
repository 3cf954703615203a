/*
 * Adds Width and then Height, one block each, after the value pointer, for 12 blocks in total.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class ValueSizeGadget : ValueGadget
    {
        public uint Width { get; set; }
        public uint Height { get; set; }

        public int SizeInBlocks => 
            base.SizeInBlocks + 
            1 + // width
            1;  // height

        public ValueSizeGadget(uint type) : base(type)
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
            // Width is written at byte 40 and Height at byte 44, directly after the 10 inherited
            // blocks.
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), Width);
            relOffset++;
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), Height);
            relOffset++; 
            return result;
        }
    }
}
