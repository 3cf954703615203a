/*
 * Stores an IPersistentDocument into an in-memory snapshot and turns it into plain text or into
 * gzip-compressed Base64, and decodes such Base64 back into decompressed bytes. GetSnapshot is the
 * shared first step. Compressed and decompressed data live in ArrayPool buffers, which are
 * returned in finally blocks except the one handed to the caller.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Nt.Base64;
using System;
using System.Buffers;
using System.IO;
using System.IO.Compression;

namespace RALROVO.Core.Extensions
{
    public static class PersistentDocumentExtensions
    {
        public static string SaveToString(this IPersistentDocument document)
        {
            // The snapshot is already rewound to position 0, so the reader starts at the
            // document's first byte.
            var ms = GetSnapshot(document);

            string result;

            using (StreamReader streamReader = new StreamReader(ms))
            {
                result = streamReader.ReadToEnd();
            }

            ms.Flush();
            ms.Dispose();
            return result;
        }

        public static string SaveToCompressedBase64String(this IPersistentDocument document)
        {
            byte[] compressBuffer = null;

            try
            {

                using (MemoryStream ms = GetSnapshot(document))
                {
                    // The rented size comes from GZipHelpers.GetMaxCompressedSize for the snapshot
                    // length. The buffer may be larger than requested, so only the cms.Position
                    // bytes actually written are encoded.
                    compressBuffer = ArrayPool<byte>.Shared.Rent(GZipHelpers.GetMaxCompressedSize((int)ms.Length));

                    // This stream wraps a fixed array and cannot grow, so the output must fit the
                    // size bound computed above.
                    using (MemoryStream cms = new MemoryStream(compressBuffer, true))
                    {
                        using (GZipStream gz = new GZipStream(cms, CompressionMode.Compress, leaveOpen: true))
                        {
                            ms.CopyTo(gz);
                            // Closing the gzip stream writes its final block and footer into cms,
                            // and leaveOpen keeps cms usable, so cms.Position then gives the full
                            // compressed length.
                            gz.Close();
                        }
                        var result = Convert.ToBase64String(compressBuffer, 0, (int)cms.Position);
                        return result;
                    }
                }
            }
            finally
            {
                // The Base64 string is built before the buffer goes back to the pool, and the
                // finally also returns it when compression throws.
                if (compressBuffer != null)
                    ArrayPool<byte>.Shared.Return(compressBuffer);
            }
        }

        /// <summary>
        /// The returned array is rented from arrayPool and may be longer than the data. Only its
        /// first size bytes hold output, and the caller receives the array. Empty input decodes to
        /// length 0 and gives null with size 0.
        /// </summary>
        public static byte[] GetDecompressedBytesFromBase64String(ReadOnlySpan<char> input, ArrayPool<byte> arrayPool, out int size)
        {
            size = 0;

            int decodedLength = Base64Helpers.GetDecodedBase64Length(input);
            if (decodedLength == 0)
                return null;

            byte[] compressedBytes = arrayPool.Rent(decodedLength);

            byte[] uncompressedBytes = null;
            try
            {
                Base64Helpers.DecodeBase64(input, compressedBytes);

                // Only the first decodedLength bytes are examined, since the rented array may be
                // larger. Data that the helper does not accept as gzip throws
                // InvalidDataException.
                if (GZipHelpers.TryGetGZipUncompressedSize(compressedBytes.AsSpan(0, decodedLength), out uint dsize))
                {
                    size = (int)dsize;

                    uncompressedBytes = arrayPool.Rent(size);

                    using (MemoryStream compressed = new MemoryStream(compressedBytes, 0, decodedLength, false))
                    using (MemoryStream uncompressed = new MemoryStream(uncompressedBytes, 0, size, true))
                    using (GZipStream gz = new GZipStream(compressed, CompressionMode.Decompress))
                    {
                        gz.CopyTo(uncompressed);
                        var res = uncompressedBytes;
                        // Clearing the local before returning stops the finally block from giving
                        // the caller's array back to the pool; the compressed buffer is always
                        // returned.
                        uncompressedBytes = null;
                        return res;
                    }

                }
                else
                {
                    throw new InvalidDataException("Input is not in a gzip format");
                }
            }
            finally
            {
                if (uncompressedBytes != null)
                    arrayPool.Return(uncompressedBytes);

                arrayPool.Return(compressedBytes);
            }
        }

        public static MemoryStream GetSnapshot(this IPersistentDocument document)
        {
            // A null document throws ArgumentNullException before any stream is created.
            if (document == null)
            {
                throw new ArgumentNullException();
            }

            MemoryStream memoryStream = new MemoryStream();
            document.StoreTo(memoryStream);
            // Rewinding matters because StoreTo leaves the position at the end, and every caller
            // reads from the start.
            memoryStream.Position = 0;

            return memoryStream;
        }


    }
}
