/*
 * Serializes a graph gadget: the base gadget blocks, then Width, Height and TimeInterval as one
 * block each, then Data0 and Data1 when they are set.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class Graph : GadgetBase
    {
        public uint Width { get; set; }
        public uint Height { get; set; }
        public uint TimeInterval { get; set; }
        public GraphData? Data0 { get; set; }
        public GraphData? Data1 { get; set; }
        /// <summary>
        /// base.SizeInBlocks covers only the base layout, and GetSizeInBlocks reports this total to
        /// callers holding a base reference. With a 2-block base and no series the total is 2 + 3 =
        /// 5 blocks.
        /// </summary>
        public int SizeInBlocks =>
            base.SizeInBlocks +
            1 + 
            1 + 
            1 + 
            (Data0 == null ? 0 : Data0.SizeInBlocks) +
            (Data1 == null ? 0 : Data1.SizeInBlocks);
        public Graph() : base(29)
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
            // Each series is copied at the running offset, and the offset grows only when that
            // series exists, so Data1 follows Data0 or the three fixed blocks directly.
            Data0?.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += Data0 == null ? 0 : Data0.SizeInBlocks;
            Data1?.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += Data1 == null ? 0 : Data1.SizeInBlocks;
            return byteSpan;
        }
    }
}
