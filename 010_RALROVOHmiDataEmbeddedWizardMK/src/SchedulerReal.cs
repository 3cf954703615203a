/*
 * Serializes a value/min/max gadget, then a Format text, then the real-valued presets, each
 * starting where the previous one ended.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class SchedulerReal : ValueMinMaxGadget
    {
        public TextData Format { get; set; }
        public RealSchedulerPresets RealSchedulerPresets { get; set; }
        /// <summary>
        /// Format and RealSchedulerPresets must both be set for this sum to compute. The presets
        /// take up the final blocks.
        /// </summary>
        public int SizeInBlocks => base.SizeInBlocks +
            Format.SizeInBlocks +
            RealSchedulerPresets.SizeInBlocks;

        public SchedulerReal() : base(32)
        {
        }

        public override int GetSizeInBlocks() => SizeInBlocks;

        public override ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();

            var span  = base.GetBytes();
            span.CopyTo(byteSpan);
            span = Format.GetBytes();
            span.CopyTo(byteSpan.Slice(4 * base.SizeInBlocks));
            if(RealSchedulerPresets != null)
            {
                span = RealSchedulerPresets.GetBytes();
                // The presets' byte offset is four times the base size plus the Format size, both
                // counted in blocks.
                span.CopyTo(byteSpan.Slice(4 * (base.SizeInBlocks + Format.SizeInBlocks)));
            }
            return byteSpan;
        }
    }
}
