/*
 * Runs data transfers, tracking each one in a reusable pool of DataTransfer slots. StartTransfer
 * claims an idle slot or adds a new one under a lock on the list, then starts it outside the lock.
 * DataTransfer reports back through TransferCompleted, which frees the slot. It then gives
 * ReactOnTransferCompleted the first chance to handle the result, on the caller's captured
 * SynchronizationContext when one existed, and raises OnTransferCompleted only if that returns
 * false. Static helpers build and read credential headers, read the custom content length, and run
 * blocking transfers that return any exception instead of throwing it.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.IO.Compression;
using System.Xml;
using System.Threading;

namespace RALROVO.Core.RemoteAccess
{
    /// <summary>
    /// Derived classes may override ReactOnTransferCompleted to consume completions themselves.
    /// </summary>
    public abstract class DataTransferManager
    {
        internal const string FileTransferUserNameHeader = "RALROVO.userName";
        internal const string FileTransferPasswordHeader = "RALROVO.password";
        internal const string FileTransferPassEncHeader = "RALROVO.pass-encoding";
        internal const string FileTransferContentLengthHeader = "RALROVO.contentLength";
        public const string FileTransferUploadCompressionHeader = "RALROVO.uploadCompression";
        public const string FileTransferDataIdHeader = "RALROVO.dataId";
        public const string FileTransferDataDescriptionHeader = "RALROVO.dataDescription";

        public const int MaxPendingDownloads = 8;

        /// <summary>
        /// Slots are never removed from this list, only flagged through BeingUsed. That flag is
        /// only changed while holding a lock on this list.
        /// </summary>
        private List<DataTransfer> m_Transfers;
        public event DataTransferResultEventHandler OnTransferCompleted;

        public DataTransferManager()
        {
            m_Transfers = new List<DataTransfer>();
        }

        /// <summary>
        /// Each value goes through ConvertToSafeBase64, and the PasswordEncoding enum is encoded by
        /// its ToString name, so the reading side must parse the name back.
        /// </summary>
        public static Dictionary<string, string> CreateCredentialsExtraHeaders(ServerCredentials credentials)
        {
            Dictionary<string, string> res = new Dictionary<string, string>(4);
            res.Add(FileTransferUserNameHeader, WebServerUtilities.ConvertToSafeBase64(credentials.Name));
            res.Add(FileTransferPasswordHeader, WebServerUtilities.ConvertToSafeBase64(credentials.Password));
            res.Add(FileTransferPassEncHeader, WebServerUtilities.ConvertToSafeBase64(credentials.PasswordEncoding.ToString()));
            return res;
        }

        [Obsolete("Budeme vyuzivat POST a ne headery")]
        public static ServerCredentials CreateServerCredentialsFromSafeHeaders()
        {
            // Reverses CreateCredentialsExtraHeaders. Enum.Parse ignores case but throws if the
            // decoded encoding header is not a PasswordEncoding name.
            string userName = WebServerUtilities.GetHeaderFromBase64(FileTransferUserNameHeader);
            string password = WebServerUtilities.GetHeaderFromBase64(FileTransferPasswordHeader);
            string passwordEncoding = WebServerUtilities.GetHeaderFromBase64(FileTransferPassEncHeader);
            return new ServerCredentials(userName, new PasswordEntry((PasswordEncoding)Enum.Parse(typeof(PasswordEncoding), passwordEncoding, true), password));
        }

        /// <summary>
        /// Returns -1 when the header is missing, empty or unparsable, or when anything throws. For
        /// example, a header value "1024" yields 1024 through XmlConvert.ToInt64.
        /// </summary>
        public static long GetRalrovoContentLength(WebResponse response)
        {
            try
            {
                string contentLength = response.Headers.Get(FileTransferContentLengthHeader);
                if (!string.IsNullOrEmpty(contentLength))
                {
                    return XmlConvert.ToInt64(contentLength);
                }
            }
            catch { }
            return -1;
        }

        public string StartTransfer(DataIdentification dataIdentification,
            AsyncReadFromStreamDelegate asyncReader,
            AsyncWriteToStreamDelegate asyncWriter,
            DataTransferProgressAndCancellationDelegate progressAndCancellationCallback,
            TransferUserStateWrapper userDataWrapper,
            TransferCompression compression,
            IDictionary<string, string> extraHeaders)
        {
            // The asynchronous overload fills only the async reader, async writer, callback and
            // user-state slots of TransferParameters and leaves both synchronous delegates null.
            return StartTransfer(dataIdentification, new TransferParameters(asyncReader, asyncWriter, null, null, progressAndCancellationCallback, userDataWrapper, compression, extraHeaders));
        }

        private string StartTransfer(DataIdentification dataIdentification, TransferParameters transferParams)
        {
            DataTransfer transfer = null;
            // A fresh id is made for every call, so a reused slot still reports a distinct id.
            string transferId = Guid.NewGuid().ToString();
            lock (m_Transfers)
            {
                for (int i = 0; i < m_Transfers.Count; i++)
                {
                    if (!m_Transfers[i].BeingUsed)
                    {
                        transfer = m_Transfers[i];
                        transfer.Id = transferId;
                        transfer.DataIdentification = dataIdentification;
                        // The completion is later marshalled to this context. On a thread without
                        // one it is null, and completion runs on whatever thread calls
                        // TransferCompleted.
                        transfer.SyncContext = SynchronizationContext.Current;
                        transfer.AsyncReader = transferParams.AsyncReader;
                        transfer.ProgressAndCancellationCallback = transferParams.ProgressAndCancellationCallback;
                        break;
                    }
                }
                if (transfer == null)
                {
                    transfer = new DataTransfer(this, transferId, transferParams.AsyncReader, transferParams.ProgressAndCancellationCallback);
                    m_Transfers.Add(transfer);
                }
                // The flag is set before the lock is released, so two concurrent callers can never
                // claim the same idle slot.
                transfer.BeingUsed = true;
            }
            
            // Start runs outside the lock, so a slow start does not block other callers or
            // completions that need the list.
            bool ret=transfer.Start(dataIdentification, transferParams);
            if (ret == false)
            {
                // When the start fails the slot is released and null is returned instead of an id.
                lock (m_Transfers)
                    transfer.BeingUsed = false;
                return null;
            }

            return transferId;
        }

        internal void TransferCompleted(DataTransfer transfer, DataTransferResult result)
        {
            string id = null;
            // The slot is freed before any handler runs, so a handler may immediately start
            // another transfer that reuses it.
            DataIdentification dataIdentification = FreeTransferSlot(transfer, out id);

            if (transfer.SyncContext != null)
            {
                // Send is synchronous: the completing thread waits until the reaction and the
                // event have run on the captured context.
                transfer.SyncContext.Send(state => {
                    if (!ReactOnTransferCompleted(dataIdentification, id, result))
                    {
                        LaunchTransferCompleted(id, result);//event when the transfer has completed
                    }   
                }, null);
            }
            else
            {
                if (!ReactOnTransferCompleted(dataIdentification, id, result))
                {
                    LaunchTransferCompleted(id, result);
                }
            }
        }

        #region Synchronized Transfers

        public static System.Exception TransferSynchronously(DataIdentification dataIdentification,
            SyncReadFromStreamDelegate syncReader,
            TransferCompression compression,
            IDictionary<string, string> extraHeaders)
        {
            return TransferSynchronously(dataIdentification, new TransferParameters(null, null, syncReader, null, null, null, compression, extraHeaders));
        }

        public static System.Exception TransferSynchronously(DataIdentification dataIdentification,
            byte[] data,
            SyncWriteToStreamDelegate syncWriter,
            TransferCompression compression,
            IDictionary<string, string> extraHeaders)
        {
            return TransferSynchronously(dataIdentification, new TransferParameters(null, null, null, syncWriter, null, null, compression, extraHeaders));
        }

        /// <summary>
        /// Returns null on success and otherwise returns the exception caught from any step,
        /// including one rethrown from the server.
        /// </summary>
        private static System.Exception TransferSynchronously(DataIdentification dataIdentification, TransferParameters transferParams)
        {
            try
            {
                WebRequest request = WebRequest.Create(dataIdentification.Uri);

                // Passed by ref because SetTransferHeaders may update the parameters used below.
                DataTransfer.SetTransferHeaders(request, ref transferParams);
                // A body is sent only when a writer is given. Otherwise the request keeps the
                // default method of WebRequest.
                if (transferParams.SyncWriter != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/octet-stream";
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        using (Stream outputStream = WebServerUtilities.CreatePossiblyCompressedStream(requestStream, transferParams.Compression, CompressionMode.Compress, false))
                        {
                            // The upload compression header is set from the stream actually
                            // created, before the writer writes any body bytes.
                            DataTransfer.SetUploadCompressionHeader(request, outputStream);
                            transferParams.SyncWriter(outputStream);
                        }
                    }
                }
                using (WebResponse resp = request.GetResponse())
                {
                    using (Stream input = DataTransfer.DecompressStream(resp.GetResponseStream(), resp))
                    {
                        // The server flags a failure with a "RALROVO.exception" header equal to
                        // "true", compared ignoring case. The body is then a serialized exception,
                        // which is rethrown here and returned by the catch, and the reader is not
                        // called.
                        if (string.Equals(resp.Headers.Get("RALROVO.exception"), "true", StringComparison.InvariantCultureIgnoreCase))
                            WebServerUtilities.DeserializeExceptionAndThrow(input);
                        else if (transferParams.SyncReader != null)
                            transferParams.SyncReader(input);
                    }
                }

                return null;
            }
            catch (System.Exception e)
            {
                return e;
            }
        }
        #endregion

        /// <summary>
        /// The default returns false, so without an override every completion raises
        /// OnTransferCompleted.
        /// </summary>
        public virtual bool ReactOnTransferCompleted(DataIdentification dataIdentification, string transferId, DataTransferResult result)
        {
            return false;
        }

        private DataIdentification FreeTransferSlot(DataTransfer transfer, out string transferId)
        {
            transferId = null;
            // If the transfer is not in the pool, this Empty value and a null id are returned, and
            // LaunchTransferCompleted then raises nothing.
            DataIdentification dataIdentification = DataIdentification.Empty;
            lock (m_Transfers)
            {
                for (int i = 0; i < m_Transfers.Count; i++)
                {
                    if (m_Transfers[i] == transfer)
                    {
                        transfer.BeingUsed = false;
                        // Clearing the delegates stops an idle slot from keeping the caller's
                        // reader and callback reachable.
                        transfer.AsyncReader = null;
                        transfer.ProgressAndCancellationCallback = null;
                        dataIdentification = transfer.DataIdentification;
                        transfer.DataIdentification = DataIdentification.Empty;
                        transferId = transfer.Id;
                        break;
                    }
                }
            }
            return dataIdentification;
        }
        /// <summary>
        /// This event is launched when the upload or download of data has finished
        /// </summary>
        private void LaunchTransferCompleted(string id, DataTransferResult result)
        {
            // A null id only comes from a slot that was not found in the pool, so no event is
            // raised for it.
            if (OnTransferCompleted != null && id != null)
                OnTransferCompleted(id, result);
        }

        public void Close()
        {
            
        }
    }
}
