/*
 * Base for gadgets that link to a page. After the seven-block header it writes PageId, Width and
 * Height as one block each, then the button content group. It has no Value pointer, and its total
 * size varies with the chosen ButtonType.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class PageIdSizeButtonTypeAndDataGadget : GadgetBase
    {
        public uint PageId { get; set; }
        public uint Width { get; set; }
        public uint Height { get; set; }
        public ButtonTypeButtonData ButtonTypeAndData { get; set; }

        public int SizeInBlocks => 
            base.SizeInBlocks + 
            1 + // pageid 
            1 + // width
            1 + // height
            ButtonTypeAndData.SizeInBlocks;

        public PageIdSizeButtonTypeAndDataGadget(uint type) : base(type)
        {
        }

        /// <summary>
        /// For example, an icon button is 7+3+2 = 12 blocks, so the header Size is 10.
        /// </summary>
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
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), PageId);
            relOffset++;
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), Width);
            relOffset++;
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), Height);
            relOffset++;
            // The button content goes last because its length depends on ButtonType.
            ButtonTypeAndData.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += ButtonTypeAndData.SizeInBlocks;
            return result;
        }
    }
}
