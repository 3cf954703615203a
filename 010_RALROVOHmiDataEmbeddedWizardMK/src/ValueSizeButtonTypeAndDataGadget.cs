/*
 * Appends the button content after the value, width and height blocks. Button uses this layout
 * with type code 4.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class ValueSizeButtonTypeAndDataGadget : ValueSizeGadget 
    {
        public ButtonTypeButtonData ButtonTypeAndData { get; set; }

        public int SizeInBlocks => base.SizeInBlocks + ButtonTypeAndData.SizeInBlocks;

        public ValueSizeButtonTypeAndDataGadget(uint type) : base(type)
        {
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
            // The content starts at block 12. An icon button totals 14 blocks, so its header Size
            // is 12.
            ButtonTypeAndData.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += ButtonTypeAndData.SizeInBlocks;
            return result;
        }
    }
}
