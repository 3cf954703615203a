/*
 * Serializes a value-and-size gadget followed by an optional switch button map, written right
 * after the base blocks.
 */
using System;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class SwitchButton : ValueSizeGadget
    {
        public SwitchButtonMapData? SwitchButtonMapData { get; set; }

        /// <summary>
        /// A null map adds no blocks and GetBytes writes nothing for it, so the output is exactly
        /// the base layout.
        /// </summary>
        public int SizeInBlocks => base.SizeInBlocks +
            (SwitchButtonMapData == null ? 0 : SwitchButtonMapData.SizeInBlocks);

        public SwitchButton() : base(41)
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
            SwitchButtonMapData?.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += SwitchButtonMapData == null ? 0 : SwitchButtonMapData.SizeInBlocks;

            return byteSpan;
        }
    }
}
