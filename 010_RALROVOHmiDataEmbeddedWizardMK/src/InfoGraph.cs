/*
 * Serializes an info graph gadget: the base blocks, then Width, Height and TimeInterval as one
 * block each, then the optional InfoGraphData. A null Data writes no blocks at all, not
 * placeholders.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class InfoGraph : GadgetBase
    {
        public uint Width { get; set; }
        public uint Height { get; set; }
        public uint TimeInterval { get; set; }
        public InfoGraphData? Data { get; set; }
        /// <summary>
        /// base.SizeInBlocks is the base layout alone, and GetSizeInBlocks returns this full total.
        /// With a 4-block base and no data, the gadget takes 4 + 3 = 7 blocks.
        /// </summary>
        public int SizeInBlocks => 
            base.SizeInBlocks + 
            1 + 
            1 + 
            1 + 
            (Data == null ? 0 : Data.SizeInBlocks);

        public InfoGraph() : base(44)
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
            FastBitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), TimeInterval);
            index++;
            Data?.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += Data == null ? 0 : Data.SizeInBlocks;
            return byteSpan;
        }
    }
}
