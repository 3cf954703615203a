/*
 * Holds one chunk of data in a reusable MemoryStream, can pass writes through a Deflate stream,
 * and reads such chunks back with a SHA-1 check. On the write side, callers run Init, write
 * through Stream or WriteData, then call FinishAndComputeHash or SaveToStream. Both of those close
 * the compression stream so that every compressed byte lands in m_Buffer, and Init must run again
 * before the next chunk. On the read side, the static ReadChunkFromStream expects a 20-byte SHA-1
 * hash followed by exactly chunkSize stored bytes. It verifies the hash over those stored bytes
 * and then hands a readable stream to a delegate. One static SHA1Managed, guarded by a lock on
 * itself, serves both sides.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace RALROVO.Db.Server.Infrastructure
{
    /// <summary>
    /// Read from a binary stream that carries a compressed chunk data.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///     This class is thread safe.
    ///     </para>
    /// </remarks>
    public class CompressedStreamBuffer: IDisposable
    {
        // MemoryStream can also be the underlying compression target.
        private MemoryStream m_Buffer;

        // Is null if no compression is used.
        private Stream m_CompressionStream;

        /// <summary>
        /// Init uses this to decide whether a DeflateStream wraps m_Buffer; any value other than
        /// Deflate writes raw bytes.
        /// </summary>
        private CompressionMethod m_Compression;

        /// <summary>
        /// Passed to the DeflateStream; with Compress, writes made through Stream land compressed
        /// in m_Buffer.
        /// </summary>
        private CompressionMode m_Mode;

        public CompressionMethod Compression { get { return m_Compression; } }

        public CompressedStreamBuffer(CompressionMethod compression, CompressionMode mode)
        {
            // The MemoryStream starts with 128 bytes of capacity, grows as needed and is kept
            // across Init calls, so its capacity is reused from chunk to chunk.
            m_Buffer = new MemoryStream(128);

            m_Compression = compression;

            m_Mode = mode;

            Init();
        }
        
        /// <summary>
        /// Switches the compression method before resetting, so the same buffer can be reused for a
        /// chunk that uses a different method.
        /// </summary>
        public void Init(CompressionMethod forcedCompression)
        {
            m_Compression = forcedCompression;
            Init();
        }

        public void Init()
        {
            // Only the position is reset, not the length, so bytes left over from a longer earlier
            // chunk stay past the new end until FinishAndComputeHash trims them.
            m_Buffer.Position = 0;

            switch (m_Compression)
            {
                // leaveOpen is true, so closing the DeflateStream in FinishAndComputeHash or
                // SaveToStream flushes it without closing m_Buffer, which must stay open to be
                // hashed and copied.
                case CompressionMethod.Deflate:
                    // BufferedStream gives better performance.
                    m_CompressionStream = new BufferedStream(new DeflateStream(m_Buffer, m_Mode, true));
                    break;
                default:
                    m_CompressionStream = null;
                    break;
            }
        }

        /// <summary>
        /// Returns the compressing stream when one exists, else m_Buffer itself; after
        /// FinishAndComputeHash or SaveToStream this is always m_Buffer until Init runs again.
        /// </summary>
        public Stream Stream
        {
            get
            {
                if (m_CompressionStream != null)
                {
                    return m_CompressionStream;
                }
                return m_Buffer;
            }
        }

        /// <summary>
        /// The checksum is verified over the bytes as stored, before any decompression. Both
        /// branches copy the chunk to the start of reusableBufferStream and rewind it. For Deflate,
        /// the delegate gets a DeflateStream over that buffer which leaves it open when disposed,
        /// so the caller's buffer stays usable for the next chunk. Every failure surfaces as
        /// ArgumentException.
        /// </summary>
        public static void ReadChunkFromStream(
            Stream stream,
            MemoryStream reusableBufferStream,
            ChecksumMethod checksum,
            CompressionMethod compression,
            int chunkSize,
            ReadChunkImplementationDelegate readImplementation)
        {
            byte[] storedChecksum;
            switch (checksum)
            {
                case ChecksumMethod.DefaultSha1:
                    // https://msdn.microsoft.com/en-us/library/system.security.cryptography.sha1managed(v=vs.110).aspx
                    // m_Sha1 is 160 bits = 20 bytes
                    storedChecksum = new byte[20];
                    break;
                default:
                    throw new ArgumentException("Unsupported checksum method.");
            }
            // A short read of the hash or of the chunk is treated as a malformed stream and is not
            // retried.
            if (stream.Read(storedChecksum, 0, storedChecksum.Length) != storedChecksum.Length)
            {
                throw new ArgumentException("Invalid stream length.");
            }

            // The stream must supply exactly chunkSize bytes here; with chunkSize 4096, one call
            // consumes 20 + 4096 bytes.
            byte[] chunk = new byte[chunkSize];
            if (stream.Read(chunk, 0, chunkSize) != chunkSize)
            {
                throw new ArgumentException("Invalid stream length.");
            }

            byte[] calculatedChecksum;
            switch (checksum)
            {
                case ChecksumMethod.DefaultSha1:
                    // https://msdn.microsoft.com/en-us/library/system.security.cryptography.sha1managed(v=vs.110).aspx
                    // m_Sha1 is 160 bits = 20 bytes
                    lock (m_Sha1_ReqOwnLock)
                    {
                        // Locking on the shared instance serializes ComputeHash, because one
                        // HashAlgorithm object cannot hash two inputs at the same time.
                        calculatedChecksum = m_Sha1_ReqOwnLock.ComputeHash(chunk);
                    }
                    break;
                default:
                    throw new ArgumentException("Unsupported checksum method.");
            }

            if (!CheckChecksum(storedChecksum, calculatedChecksum))
            {
                throw new ArgumentException("Invalid checksum.");
            }

            // Reuse shared buffer stream to read chunk

            switch (compression)
            {
                case CompressionMethod.None:
                    // The position is reset before and after the copy so the delegate starts
                    // reading at offset 0.
                    reusableBufferStream.Position = 0;
                    reusableBufferStream.Write(chunk, 0, chunk.Length);
                    reusableBufferStream.Position = 0;
                    readImplementation(reusableBufferStream);
                    break;

                case CompressionMethod.Deflate:
                    reusableBufferStream.Position = 0;
                    reusableBufferStream.Write(chunk, 0, chunk.Length);
                    reusableBufferStream.Position = 0;

                    using (DeflateStream deflateStream = new DeflateStream(reusableBufferStream, CompressionMode.Decompress, true))
                    {
                        readImplementation(deflateStream);
                    }

                    break;
                default:
                    throw new ArgumentException("Invalid compression method.");
            }
        }

        /// <summary>
        /// Compares byte by byte; two nulls count as equal, and a difference in length fails before
        /// the loop runs.
        /// </summary>
        private static bool CheckChecksum(byte[] storedChecksum, byte[] calculatedChecksum)
        {
            if (storedChecksum == null && calculatedChecksum == null)
            {
                return true;
            }

            if (storedChecksum == null || calculatedChecksum == null)
            {
                return false;
            }
            if (storedChecksum.Length != calculatedChecksum.Length)
            {
                return false;
            }
            for (int i = 0; i < storedChecksum.Length; i++)
            {
                if (storedChecksum[i] != calculatedChecksum[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same target as Stream: the data is compressed while a DeflateStream is active
        /// and raw otherwise.
        /// </summary>
        public void WriteData(byte[] buffer, int offset, int count)
        {
            Stream s;
            if (m_CompressionStream != null)
            {
                s = m_CompressionStream;
            }
            else
            {
                s = m_Buffer;
            }
            s.Write(buffer, offset, count);
        }

        /// <summary>
        /// Closing the compression stream flushes the BufferedStream and the final Deflate block
        /// into m_Buffer. The field is then set to null, so Init must run again before compressing
        /// another chunk.
        /// </summary>
        public byte[] FinishAndComputeHash(ChecksumMethod checksum)
        {
            if (m_CompressionStream != null)
            {
                m_CompressionStream.Close();
                m_CompressionStream = null;
            }

            // Trims bytes left by an earlier, longer chunk and rewinds, so the hash and DataSize
            // cover only this chunk; after a 300-byte chunk followed by a 100-byte one, the length
            // drops from 300 to 100.
            m_Buffer.SetLength(m_Buffer.Position);
            m_Buffer.Position = 0;

            // Be aware that sha1 is not thread safe.
            lock(m_Sha1_ReqOwnLock)
            {
                return m_Sha1_ReqOwnLock.ComputeHash(m_Buffer);
            }
        }

        /// <summary>
        /// Only meaningful after FinishAndComputeHash has trimmed the buffer; before that it can
        /// include stale bytes or miss compressed data not yet flushed.
        /// </summary>
        public long DataSize_CanBeUsedAfterFinishOnly { get { return m_Buffer.Length; } }

        /// <summary>
        /// Copies m_Buffer from its start to its current length, so the trimming done by
        /// FinishAndComputeHash decides how many bytes are written.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            if (m_CompressionStream != null)
            {
                m_CompressionStream.Close();
                m_CompressionStream = null;
            }

            m_Buffer.Position = 0;
            m_Buffer.CopyTo(stream);
        }

        /// <summary>
        /// Shared by every instance and by the static reader; every use locks on this object.
        /// </summary>
        private static readonly SHA1Managed m_Sha1_ReqOwnLock = new SHA1Managed();

        /// <summary>
        /// Closing the DeflateStream does not close m_Buffer, because it was opened with leaveOpen,
        /// so the buffer is closed separately.
        /// </summary>
        public void Dispose()
        {
            if (m_CompressionStream != null)
            {
                m_CompressionStream.Close();
            }
            m_Buffer.Close();
        }
    }
}
