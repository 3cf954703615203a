/*
 * Serializes a gadget as the base class's blocks, then one extra 4-byte block holding
 * DisplayLimits.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK.Oceanic {
    public class TemperatureSetter : ValueMinMaxGadget {
        public uint DisplayLimits { get; set; }

        public new int SizeInBlocks => base.SizeInBlocks + 1;

        public TemperatureSetter () : base (515) {
        }

        /// <summary>
        /// Returns the hiding property, so callers using the base type also count the extra block.
        /// </summary>
        public override int GetSizeInBlocks() {
            return SizeInBlocks;
        }

        public override ReadOnlySpan<byte> GetBytes() {
            var bytes = new Span<byte> (new byte[4 * SizeInBlocks]);
            var blockPos = 0;
            base.GetBytes().CopyTo (bytes);
            blockPos += base.SizeInBlocks;
            // With 3 base blocks, the buffer is 16 bytes and DisplayLimits fills bytes 12 to 15.
            FastBitConverter.WriteHiLoUInt32 (bytes.Slice (4 * blockPos), DisplayLimits);
            blockPos ++;
            return bytes;
        }
    }
}
