/*
 * Appends Min and Max pointers and one DisplayIcons block after the value layout, for 17 blocks in
 * all. The fields are placed with a running block counter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class ValueMinMaxDisplayIconsGadget : ValueGadget
    { 
        public DataPointer Min { get; set; }
        public DataPointer Max { get; set; }
        public uint DisplayIcons { get; set; }

        public int SizeInBlocks => base.SizeInBlocks + Min.SizeInBlocks + Max.SizeInBlocks + 1;

        public ValueMinMaxDisplayIconsGadget(uint type) : base(type)
        {
            Min = new DataPointer();
            Max = new DataPointer();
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
            Min.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += Min.SizeInBlocks;
            Max.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += Max.SizeInBlocks;
            // DisplayIcons is the last block, at block 16, which is byte offset 64.
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), DisplayIcons);
            relOffset++;

            return result;
        }
    }
}
