/*
 * Base for gadgets bound to two time variables. It writes the common header, then an Hours pointer
 * and a Minutes pointer of three blocks each, for 13 blocks in total. Unlike ValueGadget, it
 * carries no Value pointer.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class HoursMinutesGadget : GadgetBase
    {
        public DataPointer Hours { get; set; }
        public DataPointer Minutes { get; set; }

        public int SizeInBlocks => base.SizeInBlocks + Hours.SizeInBlocks + Minutes.SizeInBlocks;

        public HoursMinutesGadget(uint type) : base(type)
        {
            // DataPointer is a struct, so these assignments only set zeroed pointers; the fields
            // are never null.
            Hours = new DataPointer();
            Minutes = new DataPointer();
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
            Hours.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += Hours.SizeInBlocks;
            Minutes.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += Minutes.SizeInBlocks;
            return result;
        }
    }
}
