/*
 * Pair of start and stop offsets describing a chunk read, with a culture-invariant ToString for
 * tracing.
 */
using System;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    internal struct ReadChunkInfo
    {
        public Int64 StartOffset;
        public Int64 StopOffset;

        public ReadChunkInfo(Int64 startOffset, Int64 stopOffset)
        {
            StartOffset = startOffset;
            StopOffset = stopOffset;
        }

        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Start ofs: {0}, Stop ofs: {1}", StartOffset, StopOffset);
        }
    }
}
