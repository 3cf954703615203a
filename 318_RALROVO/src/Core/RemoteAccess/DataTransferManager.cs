/*
 * Pools DataTransfer slots and hands them out for asynchronous HTTP transfers. It also offers a
 * blocking transfer path and helpers for the custom headers both client and server use.
 * StartTransfer takes a free slot, or adds one, under a lock on the slot list, then starts it
 * outside that lock. When the slot finishes, TransferCompleted frees it and reports the result on
 * the captured synchronization context. A derived class may claim a result through
 * ReactOnTransferCompleted; otherwise the OnTransferCompleted event is raised.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.Core.RemoteAccess
{
	// Manages file transfer - all available instances are created with user plugin (server layer)
	// If there is no open connection and file transfer is needed, one is created. Connection stays open for possible other transfers.
	public abstract class DataTransferManager
	{
        // Custom header used to indicate not-docufacade-based user
        internal const string FileTransferUserNameHeader = "RALROVO.userName";
        internal const string FileTransferPasswordHeader = "RALROVO.password";
        internal const string FileTransferPassEncHeader = "RALROVO.pass-encoding";
        /// <summary>
        /// Read by GetRalrovoContentLength and used as the total for progress percentages.
        /// </summary>
        internal const string FileTransferContentLengthHeader = "RALROVO.contentLength";
        /// <summary>
        /// Sent on uploads with the value "deflate" or "gzip" to name how the body is compressed.
        /// </summary>
        public const string FileTransferUploadCompressionHeader = "RALROVO.uploadCompression";
        public const string FileTransferDataIdHeader = "RALROVO.dataId";
        public const string FileTransferDataDescriptionHeader = "RALROVO.dataDescription";

        // Maximal number of pending downloads
        public const int MaxPendingDownloads = 8;

        /// <summary>
        /// Builds the extra headers carrying the name, password and password encoding, each passed
        /// through ConvertToSafeBase64; the encoding is sent by its enum name. The capacity of 4 is
        /// only an initial size for the three entries.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> CreateCredentialsExtraHeaders(RALROVO.Core.Access.Client.ServerCredentials credentials)
		{
            return new System.Collections.Generic.Dictionary<string, string>(4)
            {
                {FileTransferUserNameHeader, WebServerUtilities.ConvertToSafeBase64(credentials.Name)},
                {FileTransferPasswordHeader, WebServerUtilities.ConvertToSafeBase64(credentials.Password)},
                {FileTransferPassEncHeader, WebServerUtilities.ConvertToSafeBase64(credentials.PasswordEncoding.ToString())}
            };
		}

        [Obsolete("Budeme vyuzivat POST a ne headery")]
        public static RALROVO.Core.Access.Client.ServerCredentials CreateServerCredentialsFromSafeHeaders(Microsoft.AspNetCore.Http.HttpContext httpContext)
		{
			// Reads back the three headers written by CreateCredentialsExtraHeaders. The encoding
			// name is parsed case-insensitively, and Enum.Parse throws when the decoded value
			// names no PasswordEncoding member.
			string uname = WebServerUtilities.GetHeaderFromBase64(httpContext, FileTransferUserNameHeader);
			string password = WebServerUtilities.GetHeaderFromBase64(httpContext, FileTransferPasswordHeader);
			string encoding = WebServerUtilities.GetHeaderFromBase64(httpContext, FileTransferPassEncHeader);

            return new RALROVO.Core.Access.Client.ServerCredentials(
				uname,
                new RALROVO.Core.Access.Server.PasswordEntry((RALROVO.Core.Access.Server.PasswordEncoding)Enum.Parse(typeof(RALROVO.Core.Access.Server.PasswordEncoding), encoding, true), password));
		}

        // The same read from a WCF REST request (the alarm server's AlarmServerAccess, 253).
        [Obsolete("Budeme vyuzivat POST a ne headery")]
        public static RALROVO.Core.Access.Client.ServerCredentials CreateServerCredentialsFromSafeHeaders(System.ServiceModel.OperationContext context)
		{
			// Same reconstruction, taking the headers from a WCF OperationContext.
			string uname = WebServerUtilities.GetHeaderFromBase64(context, FileTransferUserNameHeader);
			string password = WebServerUtilities.GetHeaderFromBase64(context, FileTransferPasswordHeader);
			string encoding = WebServerUtilities.GetHeaderFromBase64(context, FileTransferPassEncHeader);

            return new RALROVO.Core.Access.Client.ServerCredentials(
				uname,
                new RALROVO.Core.Access.Server.PasswordEntry((RALROVO.Core.Access.Server.PasswordEncoding)Enum.Parse(typeof(RALROVO.Core.Access.Server.PasswordEncoding), encoding, true), password));
		}

        /// <summary>
        /// Returns the custom length header as a long, or -1 when it is missing, empty or not a
        /// valid xsd:long, since XmlConvert throws and the catch swallows it. Example: "2048" gives
        /// 2048, while "abc" gives -1.
        /// </summary>
        public static System.Int64 GetRalrovoContentLength(System.Net.WebResponse response)
		{
			try
			{
				var lenHeader = response.Headers.Get(FileTransferContentLengthHeader);
				if (!string.IsNullOrEmpty(lenHeader))
				{					
					return System.Xml.XmlConvert.ToInt64(lenHeader);
				}
			}
			catch
			{ }

			return -1;
		}

        #region Common manager code



        /// <summary>
        /// Slot pool that grows on demand; this class only ever adds to it. It is also the lock
        /// object for every change to a slot's BeingUsed state.
        /// </summary>
        private System.Collections.Generic.List<DataTransfer> m_Transfers;
		/// <summary>
		/// Raised with the transfer ID and result when no derived class claims the result.
		/// </summary>
		public event DataTransferResultEventHandler OnTransferCompleted;

		/// <summary>
		/// Creates new instance of DataTransferManager.
		/// </summary>
		public DataTransferManager()
		{
			m_Transfers = new System.Collections.Generic.List<DataTransfer>();
		}

		/// <summary>
		/// Public entry for asynchronous transfers: a non-null writer makes it an upload, otherwise
		/// a download. Returns the new transfer's ID, or null when the request could not be
		/// started. The writer receives the user data of userDataWrapper, while the reader and
		/// progress reports get that of dataIdentification.UserStateWrapper.
		/// </summary>
		public string StartTransfer(DataIdentification dataIdentification,
			AsyncReadFromStreamDelegate asyncReader,
			AsyncWriteToStreamDelegate asyncWriter,
			DataTransferProgressAndCancellationDelegate progressAndCancellationCallback,
			TransferUserStateWrapper userDataWrapper,
			TransferCompression compression,
			System.Collections.Generic.IDictionary<string, string> extraHeaders)
		{
			return StartTransfer(dataIdentification, new TransferParameters(asyncReader, asyncWriter, null, null, progressAndCancellationCallback, userDataWrapper, compression, extraHeaders));
		}

		/// <summary>
		/// Every transfer gets a fresh GUID string as its ID, even on a reused slot. A reused slot
		/// takes the caller's current synchronization context, reader and callback; a new slot
		/// captures them in its constructor. Example: with three slots where only the second is
		/// free, the second is taken; with all busy, a fourth is appended.
		/// </summary>
		private string StartTransfer(DataIdentification dataIdentification,
			TransferParameters transferParams)
		{
			// Find all free transfer handlers
			DataTransfer transfer = null;

			string transferId;

			var generatedGUID = System.Guid.NewGuid();
			transferId = generatedGUID.ToString();

			// Find transfer handler, start transfer with it, return its ID
			lock (m_Transfers)
			{
				for (int i = 0; i < m_Transfers.Count; i++)
				{
					// Use first free server
					if (!m_Transfers[i].BeingUsed)
					{
						transfer = m_Transfers[i];

						// Fill with necessary informations
						transfer.Id = transferId;
						transfer.DataIdentification = dataIdentification;

						transfer.SyncContext = System.Threading.SynchronizationContext.Current;

						transfer.AsyncReader = transferParams.AsyncReader;
						transfer.ProgressAndCancellationCallback = transferParams.ProgressAndCancellationCallback;

						break;
					}
				}

				// Create new Data handler if necessary
				if (transfer == null)
				{
					transfer = new DataTransfer(this, transferId, transferParams.AsyncReader, transferParams.ProgressAndCancellationCallback);
					m_Transfers.Add(transfer);
				}

                // Marked busy inside the lock so no concurrent call can pick the same slot. The
                // start itself runs after the lock is released, so network setup does not hold
                // other callers.
                transfer.BeingUsed = true;
			} // lock (m_Transfers)

			// Start transfer
			if (!transfer.Start(dataIdentification, transferParams))
			{
				// Transfer didn't start - free transfer again
				lock (m_Transfers)
				{
					// A failed start reports no completion, so the slot has to be released here or
					// it would stay busy.
					transfer.BeingUsed = false;
				}

				return null;
			}
			else
			{
				return transferId;
			}
		}

		// Called by transfer when it ends, so we can report result and close the transfer
		internal void TransferCompleted(DataTransfer transfer, DataTransferResult result)
		{
            // The slot is freed before any handler runs, so it can be reused at once. Its ID and
            // identification are taken out before FreeTransferSlot clears them.
            string transferId = null;
            DataIdentification diId = FreeTransferSlot(transfer, out transferId);
            // Send blocks the worker thread until the handlers have run on the captured context;
            // without a context they run on the worker thread itself.
            if (transfer.SyncContext != null)
            {
                transfer.SyncContext.Send(delegate (Object state)
                {
                    // A derived class that returns true suppresses the public event.
                    if (!this.ReactOnTransferCompleted(diId, transferId, result))
                    {
                        LaunchTransferCompleted(transferId, result);
                    }
                }, null);
            }
            else
            {
                if (!this.ReactOnTransferCompleted(diId, transferId, result))
                {
                    LaunchTransferCompleted(transferId, result);
                }
            }
		}

        #endregion

        /// <summary>
        /// Blocking download on the calling thread. It returns the exception instead of throwing
        /// it, or null on success.
        /// </summary>
        public static Exception TransferSynchronously(DataIdentification dataIdentification,
      SyncReadFromStreamDelegate syncReader,
      TransferCompression compression,
      System.Collections.Generic.IDictionary<string, string> extraHeaders)
        {
            return TransferSynchronously(dataIdentification, new TransferParameters(null, null, syncReader, null, null, null, compression, extraHeaders));
        }

        /// <summary>
        /// Blocking upload: syncWriter writes the body, then the response is checked for a remote
        /// exception.
        /// </summary>
        public static Exception TransferSynchronously(DataIdentification dataIdentification,
            byte[] data,
            SyncWriteToStreamDelegate syncWriter,
            TransferCompression compression,
            System.Collections.Generic.IDictionary<string, string> extraHeaders)
        {
            return TransferSynchronously(dataIdentification, new TransferParameters(null, null, null, syncWriter, null, null, compression, extraHeaders));
        }

        /// <summary>
        /// Applies the same header setup as the asynchronous path, then an optional POST body and a
        /// response read. No NotifyingStream or progress callback is involved. A remote exception
        /// flagged by the response header comes back as the return value through the catch.
        /// </summary>
        private static Exception TransferSynchronously(DataIdentification dataIdentification,
            TransferParameters transferParams)
        {
            try
            {
                // Create request
                var request = System.Net.WebRequest.Create(dataIdentification.Uri);
                DataTransfer.SetTransferHeaders(request, ref transferParams);

                // Writing to WS synchronously
                if (transferParams.SyncWriter != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/octet-stream";

                    using (var baseStream = request.GetRequestStream())
                    {
                        using (var compressedStream = WebServerUtilities.CreatePossiblyCompressedStream( baseStream, transferParams.Compression, System.IO.Compression.CompressionMode.Compress, false ))
                        {
                            DataTransfer.SetUploadCompressionHeader(request, compressedStream);
                            transferParams.SyncWriter(compressedStream);
                        }
                    }
                }

                // The response is always requested, so an upload without a reader still surfaces
                // server-side errors.
                using (var response = request.GetResponse())
                {
                    using (var responseStream = DataTransfer.DecompressStream(response.GetResponseStream(), response))
                    {
                        if (System.String.Equals(
                            response.Headers.Get("RALROVO.exception"),
                            "true",
                            System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Request was a remote method call. Deserialize returned exception and throw it to upper layers
                            WebServerUtilities.DeserializeExceptionAndThrow(responseStream);
                        }
                        else if (transferParams.SyncReader != null)
                        {
                            transferParams.SyncReader(responseStream);
                        }
                    }
                }

                // A response read with no reader also counts as success.
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        // Informs neighbour layers of file transfer completion - neighbour layers can intercept this to do additional tasks.
        // If true is returned, file transfer was taken care of by these layers.
        public virtual bool ReactOnTransferCompleted(DataIdentification dataIdentification, string transferId, DataTransferResult result)
		{
			// The base version claims nothing, so the event is raised unless a derived class
			// overrides this.
			return false;
		}
		
		// Frees the transfer slot and returns the data identification and ID the transfer held.
		private DataIdentification FreeTransferSlot(DataTransfer transfer, out string transferId)
		{
			// Clears the per-transfer fields under the same lock StartTransfer uses. A transfer
			// not found in the pool yields a null ID and Empty, and LaunchTransferCompleted then
			// raises nothing.
			transferId = null;
			DataIdentification diId = DataIdentification.Empty;
			lock (m_Transfers)
			{
				for (int i = 0; i < m_Transfers.Count; i++)
				{
                    if (m_Transfers[i] == transfer)
					{
						transfer.BeingUsed = false;
						transfer.AsyncReader = null;
                        transfer.ProgressAndCancellationCallback = null;

                        diId = transfer.DataIdentification;
                        transfer.DataIdentification = DataIdentification.Empty;

                        transferId = transfer.Id;

						break;
					}
				}
            }//lock

            return diId;
		}

		// Launch event about transfer completion.
		private void LaunchTransferCompleted(string id, DataTransferResult result)
		{
			// A null ID, which comes from a transfer not found in the pool, raises no event.
			if (OnTransferCompleted != null && id != null)
            {
                OnTransferCompleted(id, result);
            }
		}

		#region IDisposable members

		public void Close()
		{
   
		}

		#endregion
	}
}
