/*
 * Serializes a base gadget plus one block that holds a fixed icon number.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class IconStatic : GadgetBase
    {
        public uint Icon { get; set; }
        public int SizeInBlocks => base.SizeInBlocks + 1;

        public IconStatic() : base(18)
        {
        }

        public override int GetSizeInBlocks() => SizeInBlocks;

        public override ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();

            base.GetBytes().CopyTo(byteSpan);
            // The icon goes in the block just past the base layout. Because the size adds only one
            // block, this is also the last block.
            FastBitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * base.SizeInBlocks), Icon);

            return byteSpan;
        }
    }
}
