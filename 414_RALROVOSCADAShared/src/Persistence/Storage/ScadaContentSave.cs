/*
 * Holds content to save, given either as a byte array or as a MemoryStream, and offers it in both
 * forms. Each form is built from the other on first request and cached, so later calls return the
 * same array or stream instance.
 */
using System.IO;
using System.Linq;
using RALROVO.Core.Extensions;
using Xm = System.Xml;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	public class ScadaContentSave
	{
		private bool originallyArray;
		private Stream m_FileDataStream;
		private byte[] m_FileData;

		/// <summary>
		/// Converts only when built from a stream: a MemoryStream gives its whole buffer through
		/// ToArray whatever its position, other streams go through ConvertToByteArray, and a null
		/// stream gives an empty array.
		/// </summary>
		public byte[] FileData { get { if( !originallyArray && m_FileData == null ) {
					if( m_FileDataStream is MemoryStream )
						m_FileData = ( (MemoryStream)m_FileDataStream ).ToArray();
					else if( m_FileDataStream != null )
						m_FileData = m_FileDataStream.ConvertToByteArray();
					else
						m_FileData = new byte[0];
				}
				return m_FileData;
			}
		}
		/// <summary>
		/// Built from an array, the stream wraps that array, or is an empty MemoryStream when the
		/// array is null. Every caller gets the same instance, so its position is shared.
		/// </summary>
		public Stream FileDataStream { get {
				if( originallyArray && m_FileDataStream == null )
					m_FileDataStream = m_FileData == null ? new MemoryStream() : new MemoryStream( m_FileData );
				return m_FileDataStream;
			}
		}

		public ScadaContentSave( byte[] fileData )
		{
			this.originallyArray = true;
			this.m_FileData = fileData;
		}

		/// <summary>
		/// The stream is rewound so that readers start at its first byte.
		/// </summary>
		public ScadaContentSave( MemoryStream fileDataStream )
		{
			if( fileDataStream != null && fileDataStream.CanSeek )
				fileDataStream.Position = 0;
			this.originallyArray = false;
			this.m_FileDataStream = fileDataStream;
		}
	}
}
