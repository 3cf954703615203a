/*
 * Wraps a transfer stream to count bytes and call the transfer's progress callback after every
 * Read or Write. A true return from the callback becomes an OperationCanceledException that aborts
 * the transfer. DataTransfer places it over the network response for downloads and above the
 * compressor for uploads, so reads count wire bytes and writes count uncompressed bytes. Every
 * other member forwards to the wrapped stream.
 */
using System;
using System.IO;

namespace RALROVO.Core.RemoteAccess
{
	/// <summary>
	/// Stream wrapper used for notifications about stream progress
	/// </summary>
	class NotifyingStream : Stream, IDisposable
	{
		// Total length to be transferred.
		private long m_BytesRead;
		private long m_BytesWritten;
		/// <summary>
		/// Total for the percentage; zero or negative, such as -1 when unknown, leaves the
		/// percentage null.
		/// </summary>
		private long m_TotalLength;
		private Stream m_OriginalStream = null;
		private DataTransfer m_DataTransfer = null;
		/// <summary>
		/// Raw user state, taken once at construction from the transfer's data identification.
		/// </summary>
		private object m_UserState = null;

		// BeginGetRequest() and EndGetRespone() notifies at beginning. We don't wish to send this.
		private bool m_SendNotification = false;

		/// <summary>
		/// The transfer's DataIdentification must already be set, as Start does, because its user
		/// state is read here.
		/// </summary>
		public NotifyingStream(Stream originalStream, DataTransfer dataTransfer, bool sendNotifications, long totalLength)
		{
			m_OriginalStream = originalStream;

			// Initialize values
			m_BytesRead = 0;
			m_BytesWritten = 0;
			m_TotalLength = totalLength;
			m_DataTransfer = dataTransfer;
			m_UserState = TransferUserStateWrapper.GetRawUserData(dataTransfer.DataIdentification.UserStateWrapper);
			m_SendNotification = sendNotifications;
		}

		#region Stream members

		public override bool CanRead
		{
			get { return m_OriginalStream.CanRead; }
		}

		public override bool CanSeek
		{
			get { return m_OriginalStream.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return m_OriginalStream.CanWrite; }
		}

		public override void Flush()
		{
			m_OriginalStream.Flush();
		}

		public override long Length
		{
			get { return m_OriginalStream.Length; }
		}

		public override long Position
		{
			get
			{
				return m_OriginalStream.Position;
			}
			set
			{
				m_OriginalStream.Position = value;
			}
		}

		#endregion

		#region Automatic progress responses

		// Vola delegata pro reakci na spojeni a chtene preruseni.
		private void CallProgressMethod(long bytesTransferred)
		{
			if (m_SendNotification)
			{
				if (m_DataTransfer.ProgressAndCancellationCallback != null)
				{
					int? progressInPercent = null;
					if (m_TotalLength > 0)
					{
						// Multiplies before dividing to keep integer precision. Example: 512 of
						// 2048 bytes gives 100*512/2048 = 25.
						progressInPercent = (int)(100 * bytesTransferred / m_TotalLength);
					}

                    DataTransferInfo transferInfo = new DataTransferInfo(
						m_UserState,
						bytesTransferred,
						progressInPercent);

					// Send notification
					if (m_DataTransfer.SyncContext != null)
					{
						// Have to call NotifyProgress in reader thread, so the GUI can use it safely.														
						m_DataTransfer.SyncContext.Send(delegate(Object state)
                                    {
                                        if (m_DataTransfer.ProgressAndCancellationCallback(transferInfo))
                                        {
                                            throw new System.OperationCanceledException();
                                        }
                                    }, null);
					}
					else
					{
						// Call delegate immediatelly
						if (m_DataTransfer.ProgressAndCancellationCallback(transferInfo))
						{
							// Thrown to unwind the read or write; the DataTransfer worker catches
							// it and reports the transfer as cancelled.
							throw new System.OperationCanceledException();
						}
					}
				}
			}
		}

		#region Read methods

		public override int Read(byte[] buffer, int offset, int count)
		{
			// A read of 0 at end of stream still notifies, with an unchanged total.
			int result = m_OriginalStream.Read(buffer, offset, count);

			m_BytesRead += result;

			CallProgressMethod(m_BytesRead);

			return result;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{			
			return m_OriginalStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			m_OriginalStream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			m_OriginalStream.Write(buffer, offset, count);

			// Counts the requested bytes, since Write returns no count; the callback runs after
			// the data reached the wrapped stream.
			m_BytesWritten += count;

			CallProgressMethod(m_BytesWritten);
		}

		/// <summary>
		/// The using statements in DataTransfer call this through IDisposable, and it disposes the
		/// wrapped stream as well.
		/// </summary>
		void IDisposable.Dispose()
		{
			m_OriginalStream.Dispose();
		}

		#endregion

		#endregion
	}
}
