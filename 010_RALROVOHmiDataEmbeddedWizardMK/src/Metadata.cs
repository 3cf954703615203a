/*
 * Builds the header record: Version, Width, Height and DisplayInitialProperties as one block each,
 * followed by the data pointer for the current page id variable.
 */
using System;
using System.Collections.Generic;
using System.Text;

using BitConverter = RALROVO.Core.Platforms.FastBitConverter;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class Metadata
    {
        /// <summary>
        /// Version is computed rather than stored, so every header carries 7 and no setter can
        /// change it.
        /// </summary>
        public uint Version => 7;
        public uint Width { get; set; }
        public uint Height { get; set; }
        public uint DisplayInitialProperties { get; set; }
        /// <summary>
        /// The size is four fixed blocks plus the pointer's own size. CurrentPageIdVariable must be
        /// set before this or GetBytes is used.
        /// </summary>
        public int SizeInBlocks => 4 + CurrentPageIdVariable.SizeInBlocks;

        public DataPointer CurrentPageIdVariable { get; set; }

        public Metadata() { }

        public ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();

            var index = 0;
            BitConverter.WriteHiLoUInt32(byteSpan, Version);
            index++;
            BitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), Width);
            index++;
            BitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), Height);
            index++;
            BitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), DisplayInitialProperties);
            index++;
            CurrentPageIdVariable.GetBytes().CopyTo(byteSpan.Slice(4 * index));
            index += CurrentPageIdVariable.SizeInBlocks;
            return byteSpan;
        }
    }
}
