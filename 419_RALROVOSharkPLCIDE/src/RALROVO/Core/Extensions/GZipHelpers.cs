using System;
using System.IO;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Sizes around .NET's GZipStream (written from the callers in 357, 419, 424, which rent
    /// buffers by these sizes).
    /// </summary>
    public static class GZipHelpers
    {
        /// <summary>
        /// The most bytes gzip can make of the given count: deflate's worst case (stored blocks, zlib's
        /// bound) plus gzip's 10-byte header and 8-byte trailer.
        /// </summary>
        public static int GetMaxCompressedSize(int uncompressedSize)
        {
            return checked(uncompressedSize + (uncompressedSize >> 12) + (uncompressedSize >> 14) + (uncompressedSize >> 25) + 13 + 18);
        }

        /// <summary>
        /// The uncompressed size a gzip stream states (its trailer's ISIZE, little-endian); false when
        /// the data does not start with gzip's magic bytes or is too short to be gzip.
        /// </summary>
        public static bool TryGetGZipUncompressedSize(ReadOnlySpan<byte> data, out uint size)
        {
            size = 0;
            if (data.Length < 18 || data[0] != 0x1f || data[1] != 0x8b)
                return false;
            int n = data.Length - 4;
            size = (uint)(data[n] | data[n + 1] << 8 | data[n + 2] << 16 | data[n + 3] << 24);
            return true;
        }
    }
}
