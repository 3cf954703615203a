/*
 * Serializes a value gadget followed by its SchedulerPresets blocks, which start at the offset
 * right after the base layout.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class SchedulerBool : ValueGadget
    {
        public SchedulerPresets SchedulerPresets{ get; set; }

        /// <summary>
        /// SchedulerPresets must be set for this size to compute. Its blocks fill the whole tail
        /// past the base.
        /// </summary>
        public int SizeInBlocks => base.SizeInBlocks + 
            SchedulerPresets.SizeInBlocks;

        public SchedulerBool() : base(31)
        {
        }

        public override int GetSizeInBlocks() => SizeInBlocks;

        public override ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();

            base.GetBytes().CopyTo(byteSpan);
            SchedulerPresets?.GetBytes().CopyTo(byteSpan.Slice(4 * base.SizeInBlocks));
            return byteSpan;
        }
    }
}
