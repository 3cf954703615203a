/*
 * Extends the value-icon gadget by appending the text's blocks after the base output, so the
 * layout is value gadget, icon block, then text.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    /// <summary>
    /// EW Gadget_ValueIconText ╝┼║├őÓį¤ūď┌«Śū╚ÕĘ«Õ«Ø▒█ąĪ┌«║ō╣®║┐┌«═╝─╗┌«▌╣ąĪ┌«
    /// </summary>
    public abstract class ValueIconTextGadget : ValueIconGadget
    {
        /// <summary>
        /// short string constant
        /// </summary>
        public TextData Text { get; set; }

        /// <inheritdoc />
        public new int SizeInBlocks => base.SizeInBlocks + Text.SizeInBlocks;

        public ValueIconTextGadget(uint type) : base(type) { }

        /// <inheritdoc />
        public override int GetSizeInBlocks() => SizeInBlocks;

        /// <inheritdoc />
        public override ReadOnlySpan<byte> GetBytes()
        {
            // The size sums the base blocks, including the icon block, and the text's blocks.
            Span<byte> buff = new byte[4 * SizeInBlocks];

            base.GetBytes().CopyTo(buff);

            // The text starts at byte 4 × base.SizeInBlocks, right after the icon block.
            Text.GetBytes().CopyTo(buff.Slice(4 * base.SizeInBlocks));

            return buff;
        }
    }
}
