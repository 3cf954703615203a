/*
 * Serializes a value gadget followed by its value-to-icon map, which starts at the block just past
 * the base layout.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class IconDynamic : ValueGadget
    {
        public IconMapData IconMapData { get; set; }
        /// <summary>
        /// IconMapData must be set for this size to compute. An empty map still adds its one count
        /// block.
        /// </summary>
        public int SizeInBlocks => base.SizeInBlocks + IconMapData.SizeInBlocks;

        public IconDynamic() : base(19)
        {
        }

        public override int GetSizeInBlocks() => SizeInBlocks;

        public override ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();

            base.GetBytes().CopyTo(byteSpan);

            IconMapData?.GetBytes().CopyTo(byteSpan.Slice(4 * base.SizeInBlocks));

            return byteSpan;
        }
    }
}
