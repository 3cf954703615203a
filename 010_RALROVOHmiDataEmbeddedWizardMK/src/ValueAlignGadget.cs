/*
 * Adds one Align block after the value pointer, for 11 blocks in total. Align lands at byte 40,
 * right after the 40 bytes written by ValueGadget.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class ValueAlignGadget : ValueGadget
    {
        public uint Align { get; set; }

        public int SizeInBlocks =>
            base.SizeInBlocks +
            1; // Align

        public ValueAlignGadget(uint type) : base(type)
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
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * base.SizeInBlocks), Align);
            return result;
        }
    }
}
