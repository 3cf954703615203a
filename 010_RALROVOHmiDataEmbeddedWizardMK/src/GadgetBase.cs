/*
 * This is the root of every gadget. It writes a common header of type code, size, X, Y and a
 * visibility pointer as seven 4-byte blocks. Each subclass hides SizeInBlocks with its own total
 * and overrides GetSizeInBlocks to return it. In GetBytes each subclass copies the base output
 * first and then appends its own fields, so a gadget's bytes are its ancestors' bytes followed by
 * its own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public abstract class GadgetBase
    {
        /// <summary>
        /// Gadget will determine its Type based on its runtime class
        /// </summary>
        public uint Type { get; private set; }


        /// <summary>
        /// Implicitly determined
        /// </summary>
        public uint Size => (uint)(GetSizeInBlocks() - 2);

        public uint X { get; set; }
        public uint Y { get; set; }
        public DataPointer VisibilityVariable { get; set; }


        /// <summary>
        /// Type, size, X, Y (4) and variable pointer (3)
        /// </summary>
        public int SizeInBlocks => 4 + VisibilityVariable.SizeInBlocks;

        public GadgetBase(uint type)
        {
            Type = type;
        }

        /// <summary>
        /// This is virtual so that the header's Size reflects the most derived gadget's total.
        /// SizeInBlocks itself is not virtual, and in this class it always means the seven header
        /// blocks.
        /// </summary>
        public virtual int GetSizeInBlocks()
        {
            return SizeInBlocks;
        }

        public virtual ReadOnlySpan<byte> GetBytes()
        {
            // Allocates only the header, because SizeInBlocks here resolves to this class's own
            // property.
            Span<byte> result = new byte[4 * SizeInBlocks];
            var relOffset = 0;
            FastBitConverter.WriteHiLoUInt32(result, Type);
            relOffset++;
            // Size is GetSizeInBlocks minus 2, which leaves out the type and size blocks. A plain
            // ValueGadget has 7+3 = 10 blocks, so its Size is 8.
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), Size);
            relOffset++;
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), X);
            relOffset++;
            FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), Y);
            relOffset++;
            VisibilityVariable.GetBytes().CopyTo(result.Slice(4 * relOffset));
            relOffset += VisibilityVariable.SizeInBlocks;
            return result;
        }
    }
}
