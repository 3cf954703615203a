/*
 * Writes the value gadget layout followed by Base, Min and Max pointers in that order, for 10+9 =
 * 19 blocks. Offsets are computed cumulatively from the earlier pointers' sizes rather than with a
 * running counter.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class ValueBaseMinMaxGadget : ValueGadget
    {
        public DataPointer Base { get; set; }
        public DataPointer Min { get; set; }
        public DataPointer Max { get; set; }

        public int SizeInBlocks => base.SizeInBlocks + Base.SizeInBlocks + Min.SizeInBlocks + Max.SizeInBlocks;

        public ValueBaseMinMaxGadget(uint type) : base(type)
        {
            Base = new DataPointer();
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
            // Base starts at block 10, Min at block 13 and Max at block 16, which are byte offsets
            // 40, 52 and 64.
            Base.GetBytes().CopyTo(result.Slice(4 * base.SizeInBlocks));
            Min.GetBytes().CopyTo(result.Slice(4 * (base.SizeInBlocks + Base.SizeInBlocks)));
            Max.GetBytes().CopyTo(result.Slice(4 * (base.SizeInBlocks + Base.SizeInBlocks + Min.SizeInBlocks)));
            return result;
        }
    }
}
