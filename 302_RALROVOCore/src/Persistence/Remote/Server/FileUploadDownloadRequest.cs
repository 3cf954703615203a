/*
 * Describes file transfers and keeps their bytes in memory. FileTransferProperties gives each
 * session a new Guid and an expiry one hour after creation. FileTransferSession either appends
 * uploaded chunks to a MemoryStream or replaces its content through FillBuffer, and then hands
 * that content out in chunks by advancing a read offset. Every buffer access locks on the stream
 * itself, so uploads, downloads and length reads from different threads are serialized.
 * FileTransferSessionInfo copies a session's properties, and FileDownloadInfo carries a session
 * id, a length and metadata, with Empty holding all-default values.
 */
using RALROVO.Core.Persistence.Storage;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Remote.Server
{
    [DataContract]
    public class FileDownloadInfo
    {
        [DataMember]
        public Guid SessionId;
        [DataMember]
        public long FileLength;
        [DataMember]
        public Metadata Metadata;

        public FileDownloadInfo(Guid sessionId, long fileLength, Metadata metadata)
        {
            this.SessionId = sessionId;
            this.FileLength = fileLength;
            this.Metadata = metadata;
        }

        public static readonly FileDownloadInfo Empty = new FileDownloadInfo(Guid.Empty, default(long), Metadata.Empty);
    }

    public struct FileTransferProperties
    {
        public FileTransferSessionType Type;
        public DateTime Expiration;
        public Guid Id;
        public DataId DataId;
        public Metadata Metadata;

        /// <summary>
        /// Id does not come from the caller; each construction makes a new Guid, so two properties
        /// built from the same arguments still differ.
        /// </summary>
        public FileTransferProperties(FileTransferSessionType type, DateTime expiration, DataId id, Metadata metadata)
        {
            Type = type;
            Expiration = expiration;
            Id = Guid.NewGuid();
            DataId = id;
            Metadata = metadata;
        }
    }

    [Obsolete("Mame prenosy pres webHttp")]
    public class FileTransferSession : IDisposable
    {
        /// <summary>
        /// Read position for DownloadChunk; FillBuffer resets it to zero.
        /// </summary>
        private int m_DownloadSessionOffset;
        /// <summary>
        /// Only FillBuffer sets this, so it does not grow with UploadChunk; the uploaded size is
        /// seen through GetBufferCopy.
        /// </summary>
        private long m_FileLength;
        private readonly TimeSpan MaxFileTransferSessionDuration = TimeSpan.FromHours(1);
        private FileTransferProperties m_Properties;

        public long FileLength
        {
            get
            {
                lock (m_Buffer)
                {
                    return m_FileLength;
                }
            }
        }

        public FileTransferProperties Properties { get { return m_Properties; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public FileTransferSession(FileTransferSessionType type, DataId id, Metadata metadata)
        {
            var expiration = DateTime.UtcNow + MaxFileTransferSessionDuration;

            m_Properties = new FileTransferProperties(type, expiration, id, metadata);
            m_Buffer = new MemoryStream();
            m_Disposed = false;
            m_DownloadSessionOffset = 0;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~FileTransferSession()
        {
            if (!m_Disposed)
            {
                Dispose(false);
            }
        }

        private bool m_Disposed;
        private MemoryStream m_Buffer;

        public void UploadChunk(byte[] data)
        {
            lock (m_Buffer)
            {
                // Seeking to the end first makes chunks append even when a DownloadChunk has moved
                // the stream position.
                m_Buffer.Seek(0x0, SeekOrigin.End);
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
        /// <summary>
        /// Dispose of all resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the disposing path closes the stream and suppresses finalization; the finalizer's
        /// call with false does nothing.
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

        /// <summary>
        /// Fill buffer for download with these data.
        /// </summary>
        /// <param name="data"></param>
        public void FillBuffer(byte[] data)
        {
            // Null is treated as empty, which gives a zero-length buffer that DownloadChunk
            // reports as the last chunk on its first call.
            if (data == null)
            {
                data = new byte[] { };
            }

            lock (m_Buffer)
            {
                this.m_DownloadSessionOffset = 0;

                m_Buffer.SetLength(0x0);    // clear the buffer; reset stream
                m_Buffer.Seek(0x0, SeekOrigin.Begin);
                m_Buffer.Write(data, 0, data.Length);
                m_FileLength = data.Length;
            }
        }

        public byte[] DownloadChunk(out bool lastChunk, int dataSize)
        {
            lock (m_Buffer)
            {
                m_Buffer.Seek(m_DownloadSessionOffset, SeekOrigin.Begin);
                // With 10 bytes buffered, offset 8 and dataSize 4, chunkSize is 2, the offset
                // becomes 10 and lastChunk is true; a further call returns an empty array and
                // lastChunk stays true.
                var chunkSize = Math.Min(dataSize, (int)(m_Buffer.Length - m_DownloadSessionOffset));
                var bufferChunk = new byte[chunkSize];

                m_Buffer.Read(bufferChunk, 0, chunkSize);

                m_DownloadSessionOffset += chunkSize;
                lastChunk = m_DownloadSessionOffset == m_Buffer.Length;

                return bufferChunk;
            }
        }
    }

    public class FileTransferSessionInfo
    {
        private FileTransferProperties m_Properties;

        public FileTransferProperties Properties { get { return m_Properties; } }

        public FileTransferSessionInfo(FileTransferSession session)
        {
            // The struct is copied, so this info does not follow the session object afterwards.
            m_Properties = session.Properties;
        }
    }
}
