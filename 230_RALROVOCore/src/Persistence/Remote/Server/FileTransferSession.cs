/*
 * Holds a whole file in a MemoryStream for chunked transfer. Uploads append chunks to the end.
 * FillBuffer replaces the content and rewinds the download position, and DownloadChunk then hands
 * the content out in pieces. Every buffer access locks on the MemoryStream itself.
 */
using System;
using RALROVO.Core.Persistence.Storage;
using System.IO;

namespace RALROVO.Core.Persistence.Remote.Server
{
    /// <summary>
    /// File transfer session.
    /// </summary>
    /// <remarks>
    /// <para><b>NOTE: This class is NOT thread-safe.</b> Make sure no multi-threaded issue can occur.</para>
    /// </remarks>
    [Obsolete("Mame prenosy pres webHttp")]
    public class FileTransferSession : IDisposable
    {
        private int m_DownloadSessionOffset = 0;
        private long m_FileLength = 0;        
        private FileTransferProperties m_Properties;
        private bool m_Disposed = false;
        private MemoryStream m_Buffer;

        public long FileLength
        {
            get
            {
                // Read under the buffer lock so it stays consistent with FillBuffer.
                lock (m_Buffer) return m_FileLength;
            }
        }

        public FileTransferProperties Properties
        {
            get
            {
                return m_Properties;
            }
        }

        /// Maximální délka jedné transfer session -> nutno pročistit mezipaměť pokud je delší než tato konstanta
        readonly TimeSpan MaxFileTransferSessionDuration = TimeSpan.FromHours (1);

        public FileTransferSession(FileTransferSessionType type, DataId id, Metadata metadata)
        {            
            // Expiration is fixed at creation, one hour after the current UTC time.
            DateTime expiration = DateTime.UtcNow + MaxFileTransferSessionDuration;
            m_Properties = new FileTransferProperties (type, expiration, id, metadata);

            m_Buffer = new MemoryStream();
            m_Disposed = false;
            m_DownloadSessionOffset = 0;
        }

        ~FileTransferSession()
        {
            if (!m_Disposed) Dispose(false);
        }

        /// <summary>
        /// Appends at the end whatever the download position; FileLength is not changed here, only
        /// by FillBuffer.
        /// </summary>
        public void UploadChunk(byte[] data)
        {
            lock (m_Buffer)
            {
                m_Buffer.Seek(0, SeekOrigin.End);
                m_Buffer.Write(data, 0, data.Length);
            }
        }

        public byte[] GetBufferCopy()
        {
            lock (m_Buffer)
            {                
                return m_Buffer.ToArray();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only an explicit Dispose closes the buffer and suppresses finalization; the finalizer's
        /// Dispose(false) releases nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (m_Buffer)
                {
                    m_Disposed = true;
                    m_Buffer.Close();
                }
                GC.SuppressFinalize(this);
            }
        }

        public void FillBuffer(byte[] data)
        {
            // Null is stored as an empty buffer, which gives FileLength 0.
            if (data == null)
                data = new byte[0];

            lock (m_Buffer)
            {
                m_DownloadSessionOffset = 0;
                m_Buffer.SetLength(0);
                m_Buffer.Seek(0, SeekOrigin.Begin);
                m_Buffer.Write(data, 0, data.Length);
                m_FileLength = data.Length;
            }
        }

        /// <summary>
        /// Reads up to dataSize bytes from the saved offset and advances the offset by what was
        /// read. For 5000 bytes and dataSize 2048 the chunks are 2048, 2048 and 904, and lastChunk
        /// is true only on the third. An empty buffer returns an empty array with lastChunk true at
        /// once.
        /// </summary>
        public byte[] DownloadChunk(out bool lastChunk, int dataSize)
        {
            lock (m_Buffer)
            {
                m_Buffer.Seek(m_DownloadSessionOffset, SeekOrigin.Begin);

                var canRead = (int)Math.Min(dataSize, m_Buffer.Length - m_DownloadSessionOffset);
                var data = new byte[canRead];
                m_Buffer.Read(data, 0, canRead);

                m_DownloadSessionOffset += canRead;

                lastChunk = (m_DownloadSessionOffset == m_Buffer.Length);

                return data;
            }
        }
    }
}
