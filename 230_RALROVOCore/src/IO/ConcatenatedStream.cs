/*
 * Reads a queue of non-null streams one after another as a single forward-only stream, disposing
 * each source as soon as it reports end of data. Read always works on the head of the queue, so
 * the queue is the only state and it shrinks as reading advances. Seeking, writing and position
 * are refused, and disposal closes whatever sources remain.
 */
using System;
using System.Collections.Generic;


namespace RALROVO.Core.IO
{
	/// <summary>
	/// Concatenates streams lazily, unsupported methods throw exception.
    /// 
    /// Be careful on attempts to copy concatenated streams,
    /// because with this concatenator, source streams are not usable after copying!
	/// </summary>
	public class ConcatenatedStream : System.IO.Stream
	{
		bool m_Disposed;
		
		/// <summary>
		/// Holds the sources not yet exhausted; the head is the one currently being read.
		/// </summary>
		Queue<System.IO.Stream> m_Streams;

		public ConcatenatedStream(params System.IO.Stream[] streams)
		{
			m_Streams = new Queue<System.IO.Stream>();
			
			foreach(System.IO.Stream stream in streams)
			{
				// Null entries are skipped, so passing (a, null, b) reads a and then b.
				if(stream != null) m_Streams.Enqueue(stream);
			}
		}
		
		~ConcatenatedStream()
		{
			Dispose(false);
		}
		
		#region overrides
		
		public override bool CanRead
		{
			get 
			{
				return true;
			}
		}
		
		public override int Read(byte[] buffer, int offset, int count)
		{
			if(m_Streams.Count == 0) return 0;
			
			// A short nonzero read is returned as is, without topping up from the next stream;
			// only a zero result moves on.
			int read = m_Streams.Peek().Read(buffer, offset, count);
			
			if(read == 0)
			{
				m_Streams.Dequeue().Dispose();
				// read is 0 here, so the retry uses the caller's original offset and count; each
				// exhausted source adds one level of recursion.
				read += Read(buffer, offset + read, count - read);
			}
			
			return read;
		}
		
		public override bool CanSeek
		{
			get 
			{
				return false;
			}
		}
		
		public override bool CanWrite
		{
			get 
			{
				return false;
			}
		}
		
		public override void Flush()
		{
			throw new System.NotSupportedException();
		}
		
		public override long Length
		{
			get 
			{
				// Sums only the streams still queued, so the value drops as sources are consumed.
				long length = 0; foreach(System.IO.Stream stream in m_Streams) length += stream.Length; return length;
			}
		}
		
		public override long Position
		{
			get 
			{
				throw new System.NotSupportedException();
			}
			
			set 
			{
                throw new System.NotSupportedException();
			}
		}
		
		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new System.NotSupportedException();
		}
		
		public override void SetLength(long value)
		{
            throw new System.NotSupportedException();
		}
		
		public override void Write(byte[] buffer, int offset, int count)
		{
            throw new System.NotSupportedException();
		}
		#endregion
		
		#region additional overload

        protected override void Dispose(bool disposing)
        {
			base.Dispose(disposing);
			
            if (!m_Disposed)
			{
				if(m_Streams != null)
				{
                    foreach(System.IO.Stream stream in m_Streams) { stream.Dispose(); }
					
					m_Streams.Clear();
				}
				
				m_Disposed = true;
			}
		}

		#endregion
	}		
}
