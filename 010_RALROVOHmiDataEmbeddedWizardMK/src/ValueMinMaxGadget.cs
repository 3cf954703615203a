/*
 * Appends Min and then Max pointers after the value layout, for 16 blocks. The bar graph and gauge
 * gadgets extend this class.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class ValueMinMaxGadget : ValueGadget
    {
        public DataPointer Min { get; set; }
        public DataPointer Max { get; set; }

        public int SizeInBlocks => base.SizeInBlocks + Min.SizeInBlocks + Max.SizeInBlocks;

        public ValueMinMaxGadget(uint type) : base(type)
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
            base.GetBytes().CopyTo(result);
            Min.GetBytes().CopyTo(result.Slice(4 * base.SizeInBlocks));
            // Min starts at block 10 and Max at block 13, which is byte 52.
            Max.GetBytes().CopyTo(result.Slice(4 * (base.SizeInBlocks + Min.SizeInBlocks)));
            return result;
        }
    }
}
