/*
 * Appends one block holding the Icon value to the value gadget's serialized blocks. Derived
 * gadgets extend it further.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    /// <summary>
    /// The EW Gadget_ValueIcon ╝┼║├őÓį¤ūď┌«Śū╚ÕĘ«Õ«Ø▒█ąĪ┌«
    /// </summary>
    public abstract class ValueIconGadget : ValueGadget
    {
        /// <summary>
        /// constant image
        /// </summary>
        public uint Icon { get; set; }

        /// <inheritdoc / >
        public new int SizeInBlocks => base.SizeInBlocks + 1;

        /// <summary>
        /// The type code is passed unchanged to the base gadget.
        /// </summary>
        public ValueIconGadget(uint type) : base(type) { }

        /// <inheritdoc />
        public override int GetSizeInBlocks() => SizeInBlocks;

        /// <inheritdoc />
        public override ReadOnlySpan<byte> GetBytes()
        {
            // This class's SizeInBlocks adds one block to the base size, which leaves room for
            // Icon.
            Span<byte> buff = new byte[4 * SizeInBlocks];

            base.GetBytes().CopyTo(buff);
            // Icon goes in the block directly after the base output.
            FastBitConverter.WriteHiLoUInt32(buff.Slice(4 * base.SizeInBlocks), Icon);

            return buff;
        }
    }
}
