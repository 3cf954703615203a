/*
 * Serializes an image gadget: the base blocks, then Width and Height as one block each, then the
 * image path text. ImagePath must be set before SizeInBlocks or GetBytes is used, because both
 * read it without a null check.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class Image : GadgetBase
    {
        public uint Width { get; set; }
        public uint Height { get; set; }
        public TextData ImagePath { get; set; }

        /// <summary>
        /// With a 3-block base and a 2-block path, this gives 3 + 1 + 1 + 2 = 7 blocks.
        /// </summary>
        public int SizeInBlocks => base.SizeInBlocks + 1 + 1 + ImagePath.SizeInBlocks;

        public Image() : base(33)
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
            FastBitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), Width);
            index++;
            FastBitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), Height);
            index++;
            ImagePath.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += ImagePath.SizeInBlocks;
            return byteSpan;
        }
    }
}
