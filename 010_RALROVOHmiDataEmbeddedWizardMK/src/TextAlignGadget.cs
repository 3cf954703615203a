/*
 * Serializes a text-alignment gadget as a flat block sequence: the base gadget's blocks, then the
 * text's blocks, then one block for Align.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    /// <summary>
    /// The EW Gadget_TextAlign ┤ÕĘ«Õ«Ø║ųĶĮøçū▒
    /// </summary>
    public class TextAlignGadget : GadgetBase
    {
        /// <summary>
        /// string constant
        /// </summary>
        public TextData Text { get; set; }

        /// <summary>
        /// UINT align
        /// </summary>
        public uint Align { get; set; }

        /// <inheritdoc />
        public new int SizeInBlocks => base.SizeInBlocks + Text.SizeInBlocks + 1;

        public TextAlignGadget(uint type) : base(type)
        {
        }

        /// <inheritdoc />
        public override int GetSizeInBlocks() => SizeInBlocks;

        /// <inheritdoc />
        public override ReadOnlySpan<byte> GetBytes()
        {
            // SizeInBlocks here is this class's hiding property, which GetSizeInBlocks also
            // returns, so the buffer covers the base blocks, the text blocks and the align block.
            Span<byte> buff = new byte[4 * SizeInBlocks];

            base.GetBytes().CopyTo(buff);
            // The text begins right after the base blocks.
            Text.GetBytes().CopyTo(buff.Slice(4 * base.SizeInBlocks));
            // Align fills the last block, after the base and text blocks.
            FastBitConverter.WriteHiLoUInt32(buff.Slice(4 * (base.SizeInBlocks + Text.SizeInBlocks)), Align);

            return buff;
        }
    }
}
