/*
 * Adds a Value pointer after the common header, making 10 blocks. Most concrete gadgets build on
 * it, and their GetBytes methods rely on its bytes filling exactly the first 40.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class ValueGadget : GadgetBase
    {
        public DataPointer Value { get; set; }

        public int SizeInBlocks => base.SizeInBlocks + Value.SizeInBlocks;

        public ValueGadget(uint type) : base(type)
        {
            Value = new DataPointer();
        }

        public override int GetSizeInBlocks()
        {
            return SizeInBlocks;
        }

        public override ReadOnlySpan<byte> GetBytes()
        {
            Span<byte> result = new byte[4 * SizeInBlocks];
            base.GetBytes().CopyTo(result);
            Value.GetBytes().CopyTo(result.Slice(4 * base.SizeInBlocks));
            return result;
        }
    }
}
