/*
 * Extends the value/min/max gadget with one trailing DisplayLimits block, written after the base
 * layout.
 */
using RALROVO.Core.Platforms;
using System;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class TemperatureSetter : ValueMinMaxGadget
    {
        public uint DisplayLimits { get; set; }

        /// <summary>
        /// GetSizeInBlocks returns this total, so callers that use the base type allocate the extra
        /// block. A 5-block base gives 6.
        /// </summary>
        public int SizeInBlocks => base.SizeInBlocks + 1;

        public TemperatureSetter() : base(16)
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
            FastBitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), DisplayLimits);
            index++;
            return byteSpan;
        }
    }
}
