/*
 * Serializes a value-and-size gadget followed by an optional map from values to image paths.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class ImageDynamic : ValueSizeGadget
    {
        public ImageMapData? ImageMapData { get; set; }

        /// <summary>
        /// A null map adds nothing to the size and GetBytes skips it, so the two stay in step and
        /// the output is just the base layout.
        /// </summary>
        public int SizeInBlocks => base.SizeInBlocks + 
            (ImageMapData == null ? 0 : ImageMapData.SizeInBlocks);

        public ImageDynamic() : base(42)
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
            ImageMapData?.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += ImageMapData == null ? 0 : ImageMapData.SizeInBlocks;

            return byteSpan;
        }
    }
}
