/*
 * Runs one HTTP transfer on a reusable slot owned by DataTransferManager, using the asynchronous
 * WebRequest begin/end pattern. Start builds the request and either begins a GET, whose response
 * goes to DownloadDataWorker, or begins a POST. For the POST, the request stream passes through
 * UploadData to UploadDataWorker, which writes the body and then begins the response on the same
 * DownloadDataWorker. Both workers wrap the stream in NotifyingStream for progress and
 * cancellation, with compression layered between it and the network. The request and data
 * identification are shared fields set by Start and read by the callbacks. Once started, success,
 * remote exception, cancellation or failure all end in a call to
 * DataTransferManager.TransferCompleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace RALROVO.Core.RemoteAccess
{
    // A part of the whole DataTransfer logic encapsulated into a class
    // This class is only used by the DataTransferManager internally
    internal class DataTransfer
    {
        /// <summary>
        /// Passed as the async state of BeginGetResponse, so DownloadDataWorker knows whether the
        /// response follows a plain GET or the POST of an upload.
        /// </summary>
        private enum TransferTypeOrigin
        {
            Get, Post
        }

        /// <summary>
        /// Owning manager; TransferCompleted on it frees this slot and reports the result.
        /// </summary>
        private DataTransferManager m_DataTransfers;
        private string m_Id = null;     // unique client-supplied ID
        /// <summary>
        /// Set by Start for each transfer and reset to Empty by the manager when the slot is freed.
        /// The workers use it to tag results, and NotifyingStream reads its user state.
        /// </summary>
        private DataIdentification m_DataIdentification = DataIdentification.Empty;
        /// <summary>
        /// Request of the current transfer, created anew by Start. The worker callbacks use it to
        /// end the asynchronous calls, which is why the manager hands a slot out only while
        /// BeingUsed is false.
        /// </summary>
        private WebRequest m_WebRequest = null;

        /// <summary>
        /// Captured on the starting thread. Progress callbacks and completion are sent back through
        /// it, or called on the worker thread when it is null.
        /// </summary>
        private System.Threading.SynchronizationContext m_SyncContext = null;

        private AsyncReadFromStreamDelegate m_AsyncReader = null;       // Reader to read data in async mode
        /// <summary>
        /// Read and written by the manager under its lock on the slot list; true from slot
        /// allocation until FreeTransferSlot.
        /// </summary>
        private bool m_BeingUsed = false;   // Transfer is currently in use

        private DataTransferProgressAndCancellationDelegate m_ProgressAndCancellationCallback = null;

        public string Id { get => m_Id; set => m_Id = value; }
        public bool BeingUsed { get => m_BeingUsed; set => m_BeingUsed = value; }

        internal DataIdentification DataIdentification { get => m_DataIdentification; set => m_DataIdentification = value; }

        public System.Threading.SynchronizationContext SyncContext { get => m_SyncContext; set => m_SyncContext = value; }
        public AsyncReadFromStreamDelegate AsyncReader { get => m_AsyncReader; set => m_AsyncReader = value; }

        public DataTransferProgressAndCancellationDelegate ProgressAndCancellationCallback { get => m_ProgressAndCancellationCallback; set => m_ProgressAndCancellationCallback = value; }

        public DataTransfer(DataTransferManager dataTransfers, string id, AsyncReadFromStreamDelegate asyncReader,
            DataTransferProgressAndCancellationDelegate progressAndCancellationCallback)
        {
            m_DataTransfers = dataTransfers;
            m_Id = id;

            m_BeingUsed = false;
            m_DataIdentification = DataIdentification.Empty;
            m_WebRequest = null;

            // Uchovame si aktualni synchronizacni kontext, abychom pozdeji mohli vracet data do spravneho vlakna
            m_SyncContext = System.Threading.SynchronizationContext.Current;

            m_AsyncReader = asyncReader;
            m_ProgressAndCancellationCallback = progressAndCancellationCallback;
        }

        // Worker method - reads the response data from the server
        private void DownloadDataWorker(IAsyncResult ar)
        {
            Exception error = null;

            try
            {
                // Get web response and decompress it
                using (var response = m_WebRequest.EndGetResponse(ar))
                {
                    // Only a GET reports progress while its response is read; after a POST the
                    // response is read with notifications off, so an upload reports progress only
                    // for its body.
                    var getMethodUsed = (TransferTypeOrigin)ar.AsyncState == TransferTypeOrigin.Get;
                    // The progress total comes from the custom content-length header rather than
                    // the HTTP one; GetRalrovoContentLength gives -1 when it is absent or
                    // unparsable, which leaves the percentage null. This wrapper sits below
                    // decompression, so it counts bytes as received on the wire.
                    using (var notifyingStream = new NotifyingStream(response.GetResponseStream(), this, getMethodUsed, DataTransferManager.GetRalrovoContentLength(response)))
                    {
                        using (var decompressedStream = DecompressStream(notifyingStream, response))
                        {
                            // When the server sets this header, the body is handed to
                            // DeserializeExceptionAndThrow instead of the reader and no success
                            // result is reported on this path. Any exception raised there is
                            // caught below and reported as the error.
                            if (string.Equals(
                                response.Headers.Get("RALROVO.exception"),
                                "true",
                                StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Request was a remote method call. Deserialize returned exception and throw it to upper layers
                                WebServerUtilities.DeserializeExceptionAndThrow(decompressedStream);
                            }
                            else
                            {
                                object data = null;

                                // With a reader supplied, its return value becomes the result
                                // data; the reader gets the raw user state, not the wrapper.
                                if (m_AsyncReader != null)
                                {
                                    // Ctec data do stream
                                    data = m_AsyncReader.Invoke(
                                        decompressedStream,
                                        TransferUserStateWrapper.GetRawUserData(m_DataIdentification.UserStateWrapper));
                                }
                                else
                                {
                                    // Without a reader, the whole decompressed body is buffered
                                    // and returned as a byte array; 1000 is only the initial
                                    // capacity.
                                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(1000))
                                    {
                                        Core.Extensions.Streams.CopyStream(decompressedStream, ms);
                                        data = ms.ToArray();
                                    }
                                }

                                // Zprava aplikacni vrstve, ze transfer radne skoncil
                                m_DataTransfers.TransferCompleted(this, new DataTransferResult(false, null, data, m_DataIdentification));
                            }
                        }
                    }
                } // End of getting data from server - WebRequest.BeginGetResponse()

            }
            catch (Exception ex)
            {
                // Any failure is kept and reported after the streams are disposed, including a
                // cancellation raised from the progress callback.
                error = ex;
            }

            // Inform application layer - report error
            if (error != null)
            {
                // An OperationCanceledException, which NotifyingStream throws when the progress
                // callback asks to stop, marks the result cancelled rather than failed; data is
                // null either way.
                m_DataTransfers.TransferCompleted(this, new DataTransferResult((error is OperationCanceledException), error, null, m_DataIdentification));
            }
        }

        /// <summary>
        /// Picks the decompressor from the response's Content-Encoding. Deflate is checked first,
        /// so a header naming both yields deflate, while any other or missing encoding gives None.
        /// Example: "gzip" selects GZip. Also used by the blocking path in DataTransferManager.
        /// </summary>
        internal static Stream DecompressStream(Stream stream, WebResponse response)
        {
            CompressionMode mode = CompressionMode.Decompress;
            string contentEncoding = response.Headers[HttpResponseHeader.ContentEncoding];
            TransferCompression possibleCompression = TransferCompression.None;
            if (contentEncoding != null)
            {
                if (contentEncoding.Contains("deflate"))
                {
                    possibleCompression = TransferCompression.Deflate;
                }
                else if (contentEncoding.Contains("gzip"))
                {
                    possibleCompression = TransferCompression.GZip;
                }
            }

            return WebServerUtilities.CreatePossiblyCompressedStream(stream, possibleCompression, mode, false);
        }


        /// <summary>
        /// Completes BeginGetRequestStream for an upload, with the TransferParameters from Start as
        /// its async state. Bytes go from the writer to NotifyingStream, which counts uncompressed
        /// bytes, then to the compressor and the request stream. Disposing these streams finishes
        /// the body before the response is requested. The percentage uses the request's
        /// ContentLength as its total, and when that is not positive only the byte count is
        /// reported.
        /// </summary>
        private void UploadDataWorker(IAsyncResult ar)
        {
            Exception error = null;

            try
            {
                using (var requestStream = m_WebRequest.EndGetRequestStream(ar))
                {
                    TransferParameters transferParameters = (TransferParameters)ar.AsyncState;
                    using (var compressedStream = WebServerUtilities.CreatePossiblyCompressedStream(requestStream, transferParameters.Compression, CompressionMode.Compress, false))
                    {
                        using (var notifyingStream = new NotifyingStream(compressedStream, this, true, m_WebRequest.ContentLength))
                        {
                            // Without a writer the body is sent empty.
                            if (transferParameters.AsyncWriter != null)
                            {
                                transferParameters.AsyncWriter(notifyingStream, TransferUserStateWrapper.GetRawUserData(transferParameters.UserDataWrapper));
                            }
                        }
                    }

                }

                // The POST's response is read by the same worker as a download; passing Post turns
                // its progress notifications off.
                m_WebRequest.BeginGetResponse(new AsyncCallback(DownloadDataWorker), TransferTypeOrigin.Post);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Inform application layer - report error
            if (error != null)
            {
                m_DataTransfers.TransferCompleted(this, new DataTransferResult((error is OperationCanceledException), error, null, m_DataIdentification));
            }
        }

        /// <summary>
        /// Tells the server how an upload body is compressed by checking the concrete stream type
        /// that CreatePossiblyCompressedStream produced. Any other stream type adds no header,
        /// which stands for an uncompressed body.
        /// </summary>
        internal static void SetUploadCompressionHeader(WebRequest request, Stream possiblyCompressedStream)
        {
            string compression = null;
            if (possiblyCompressedStream is DeflateStream)
            {
                compression = "deflate";
            }
            if (possiblyCompressedStream is GZipStream)
            {
                compression = "gzip";
            }

            if (compression != null)
            {
                request.Headers.Add(DataTransferManager.FileTransferUploadCompressionHeader, compression);
            }
        }

        /// <summary>
        /// Callback of BeginGetRequestStream. When the call completed synchronously, this callback
        /// runs on the thread that called Start, so the work is moved to the thread pool; otherwise
        /// it already runs on a callback thread and continues directly.
        /// </summary>
        private void UploadData(IAsyncResult ar)
        {
            if (ar.CompletedSynchronously)
            {
                // BeginGetRequestStream(AsyncCallback, Object) method may throw a WebException exception, 
                // which can leave the threads hanging indefinitely. To prevent this problem, 
                // you should call the BeginGetRequestStream(AsyncCallback, Object) method 
                // on a thread other than the main thread.
                System.Threading.ThreadPool.QueueUserWorkItem(delegate (Object o) { UploadDataWorker(o as IAsyncResult); }, ar);
            }
            else
            {
                UploadDataWorker(ar);
            }
        }


        /// <summary>
        /// Attempts to start transfer.
        /// </summary>
        /// <param name="dataIdentification"></param>
        /// <param name="transferParams">Readers, writers, callbacks and options of the transfer</param>
        /// <returns>true, if transfer was started</returns>
        internal bool Start(DataIdentification dataIdentification,
            TransferParameters transferParams)
        {
            // Any exception while creating or beginning the request makes Start return false with
            // no completion reported; the manager then releases the slot itself.
            try
            {
                this.m_DataIdentification = dataIdentification;
                // WebRequest.Create throws on a null Uri, so a transfer for
                // DataIdentification.Empty always fails to start.
                m_WebRequest = WebRequest.Create(dataIdentification.Uri);

                // Accept-Encoding and the extra headers must be in place before the request is
                // begun.
                SetTransferHeaders(m_WebRequest, ref transferParams);

                // Reading from WS (asynchronously)
                if (transferParams.AsyncWriter == null)
                {
                    // No async writer means a GET download.
                    m_WebRequest.BeginGetResponse(new AsyncCallback(DownloadDataWorker), TransferTypeOrigin.Get);
                }
                // Writing to WS (asynchronously)
                else
                {
                    m_WebRequest.Method = "POST";
                    m_WebRequest.ContentType = "application/octet-stream";
                    // The header has to be added before the request stream is obtained.
                    using (var compressionProbe = WebServerUtilities.CreatePossiblyCompressedStream(Stream.Null, transferParams.Compression, CompressionMode.Compress, false))
                    {
                        // The compressor over Stream.Null is created only to learn which stream
                        // type the chosen compression yields; nothing is written through it.
                        SetUploadCompressionHeader(m_WebRequest, compressionProbe);
                    }

                    // The parameters travel as async state to UploadDataWorker, which needs the
                    // writer, compression and user data.
                    m_WebRequest.BeginGetRequestStream(new AsyncCallback(UploadData), transferParams);
                }

                // True only means the request was begun; the outcome arrives later through
                // TransferCompleted.
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Sets Accept-Encoding only for GZip or Deflate, so None asks for no encoding. Then it
        /// copies every extra header, such as the credential headers built by DataTransferManager.
        /// It is shared by the asynchronous and blocking paths.
        /// </summary>
        internal static void SetTransferHeaders(WebRequest request, ref TransferParameters transferParams)
        {
            // Download params
            switch (transferParams.Compression)
            {
                case TransferCompression.GZip:
                    request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip");
                    break;
                case TransferCompression.Deflate:
                    request.Headers.Add(HttpRequestHeader.AcceptEncoding, "deflate");
                    break;
            }

            // Extra headers
            if (transferParams.ExtraHeaders != null)
            {
                foreach (KeyValuePair<string, string> item in transferParams.ExtraHeaders)
                {
                    request.Headers.Add(item.Key, item.Value);
                }
            }
        }
    }
}
