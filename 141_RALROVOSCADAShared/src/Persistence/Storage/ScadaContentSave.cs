using System;
using System.IO;
using System.Linq;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    /// <summary>
    /// Holds save content as either a byte array or a MemoryStream and builds the other form lazily
    /// on first access.
    /// </summary>
    public class ScadaContentSave
    {
        private bool originallyArray;
        private Stream m_FileDataStream;
        private byte[] m_FileData;

        /// <summary>
        /// The file should not be bigger than Int32.MaxValue (about 2 giga) if FileData is used. If the intended size is bigger, use FileStream.
        /// </summary>
        public byte[] FileData
        {
            get
            {
                // Converted only once and cached; a null stream gives an empty array.
                if (!originallyArray && m_FileData == null)
                    m_FileData = m_FileDataStream is MemoryStream ? ((MemoryStream) m_FileDataStream).ToArray() : (m_FileDataStream == null ? new byte[] {} : m_FileDataStream.ConvertToByteArray());
                return m_FileData;
            }
        }

        /// <summary>
        /// The stream was originated from MemoryStream and FileData was then used and FileDataStream package requested, a new MemoryStream is created and both contents should be equal.
        /// </summary>
        public Stream FileDataStream
        {
            get
            {
                // The stream wraps the cached array, and a null array gives an empty stream.
                if (originallyArray && m_FileDataStream == null)
                    m_FileDataStream = ( m_FileData == null ) ? new MemoryStream() : new MemoryStream(m_FileData);
                return m_FileDataStream;
            }
        }

        public ScadaContentSave(byte[] fileData)
        {
            originallyArray = true;
            m_FileData = fileData;
        }
        public ScadaContentSave(MemoryStream fileDataStream)
        {
            // Rewound so that later readers start at the beginning of the stream.
            if (fileDataStream != null && fileDataStream.CanSeek)
                fileDataStream.Position = 0;
            originallyArray = false;
            m_FileDataStream = fileDataStream;
        }
    }
}
