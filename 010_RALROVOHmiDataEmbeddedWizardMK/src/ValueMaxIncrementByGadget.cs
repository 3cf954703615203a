/*
 * Appends a Max pointer and one IncrementBy block after the value gadget layout, for 14 blocks in
 * total.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class ValueMaxIncrementByGadget : ValueGadget
    {
        public DataPointer Max { get; set; }
        public uint IncrementBy { get; set; }

        public int SizeInBlocks => base.SizeInBlocks + Max.SizeInBlocks + 1;

        public ValueMaxIncrementByGadget(uint type) : base(type)
        {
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
            Max.GetBytes().CopyTo(result.Slice(4 * base.SizeInBlocks));
            // IncrementBy lands at block 13, byte 52, after the 10 inherited blocks and the three
            // blocks of Max.
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * (base.SizeInBlocks + Max.SizeInBlocks)), IncrementBy);
            return result;
        }
    }
}
