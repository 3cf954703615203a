/*
 * Runs one HTTP transfer with WebRequest's Begin/End callbacks and reports the outcome to the
 * owning DataTransferManager through TransferCompleted. Start creates the request and adds the
 * Accept-Encoding and extra headers. With no writer it asks straight for the response; with a
 * writer it switches to POST and asks for the request stream. On the upload path, UploadData hands
 * off to UploadDataWorker, which lets the caller's writer fill a possibly compressing,
 * progress-notifying stream and then requests the response. Both paths end in DownloadDataWorker,
 * which reads the possibly decompressed body through the caller's reader or into a byte array. The
 * workers read m_WebRequest and m_DataIdentification, which Start overwrites on each call.
 */
namespace RALROVO.Core.RemoteAccess
{
    using RALROVO.Core.Extensions;
    using System;
    using System.CodeDom;
    using System.ComponentModel;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Threading;

    /// <summary>
    /// Progress snapshot. TransferredPercentage is nullable, so a percentage can be absent while
    /// the byte count is still given.
    /// </summary>
    public struct DataTransferInfo
    {
        public object UserData;
        public long BytesTransferred;
        public int? TransferredPercentage;

        public DataTransferInfo(object userData, long bytesTransferred, int? transferredPercentage )
        {
            this.UserData = userData;
            this.BytesTransferred = bytesTransferred;
            this.TransferredPercentage = transferredPercentage;
        }
    }

    public class TransferUserStateWrapper
    {
        public object UserState;

        /// <summary>
        /// Unwraps null-tolerantly. The workers call this with wrappers that can be null, such as
        /// the one in DataIdentification.Empty, and then pass null on to the reader or writer.
        /// </summary>
        public static object GetRawUserData( TransferUserStateWrapper wrapper )
        {
            if ( wrapper != null ) return wrapper.UserState;
            return null;
        }

        public TransferUserStateWrapper( object userState )
        {
            UserState = userState;
        }
    }

    /// <summary>
    /// Values here are internal and not exposed to the caller.
    /// </summary>
    struct TransferParameters
    {
        /// <summary>
        /// DataTransfer reads only AsyncWriter, Compression, ExtraHeaders and UserDataWrapper.
        /// Start boxes the whole struct as the AsyncState of BeginGetRequestStream, and
        /// UploadDataWorker unboxes it again.
        /// </summary>
        public AsyncReadFromStreamDelegate AsyncReader;
        public AsyncWriteToStreamDelegate AsyncWriter;
        public SyncReadFromStreamDelegate SyncReader;
        public SyncWriteToStreamDelegate SyncWriter;
        public TransferUserStateWrapper UserDataWrapper;
        public DataTransferProgressAndCancellationDelegate ProgressAndCancellationCallback;
        public TransferCompression Compression;
        public System.Collections.Generic.IDictionary<string, string> ExtraHeaders;

        public TransferParameters(
            AsyncReadFromStreamDelegate asyncReader,
            AsyncWriteToStreamDelegate asyncWriter,
            SyncReadFromStreamDelegate syncReader,
            SyncWriteToStreamDelegate syncWriter,
            DataTransferProgressAndCancellationDelegate progressAndCancellationCallback,
            TransferUserStateWrapper userDataWrapper,
            TransferCompression compression,
            System.Collections.Generic.IDictionary<string, string> extraHeaders )
        {
            this.AsyncReader = asyncReader;
            this.AsyncWriter = asyncWriter;
            this.SyncReader = syncReader;
            this.SyncWriter = syncWriter;
            this.UserDataWrapper = userDataWrapper;
            this.ProgressAndCancellationCallback = progressAndCancellationCallback;
            this.Compression = compression;
            this.ExtraHeaders = extraHeaders;
        }
    }

    public struct DataTransferResult
    {
        /// <summary>
        /// Set to true only when the reported error is an OperationCanceledException; a successful
        /// result has false here and a null Error.
        /// </summary>
        public bool Cancelled;
        public Exception Error;
        /// <summary>
        /// Holds either what the caller's reader returned or, with no reader, the raw body as a
        /// byte array; it is null whenever an error is reported.
        /// </summary>
        public object Data;
        public DataIdentification DataIdentification;

        public DataTransferResult( bool cancelled, Exception error, object data, DataIdentification dataIdentification )
        {
            this.Cancelled = cancelled;
            this.Error = error;
            this.Data = data;
            DataIdentification = dataIdentification;
        }
    }

    public class DataTransferCompletedEventArgs : AsyncCompletedEventArgs
    {
        private string m_TransferId;

        public string TransferId
        {
            get { return m_TransferId; }
        }

        public DataTransferCompletedEventArgs( Exception error, bool cancelled, object userState, string transferId )
            : base( error, cancelled, userState )
        {
            // TransferId is the one value added to the standard completion arguments.
            m_TransferId = transferId;
        }
    }

    public struct DataIdentification
    {
        public Uri Uri;
        public TransferUserStateWrapper UserStateWrapper;

        public DataIdentification( Uri uri, TransferUserStateWrapper userStateWrapper )
        {
            this.Uri = uri;
            this.UserStateWrapper = userStateWrapper;
        }

        /// <summary>
        /// The starting identification of every DataTransfer. Its Uri is null, so WebRequest.Create
        /// throws on it and Start would return false.
        /// </summary>
        static internal readonly DataIdentification Empty = new DataIdentification( null, null );
    }

    class DataTransfer
    {
        /// <summary>
        /// The owner that every outcome, success or failure, is reported to through
        /// TransferCompleted.
        /// </summary>
        DataTransferManager m_DataTransfers;
        string m_Id;
        DataIdentification m_DataIdentification;
        /// <summary>
        /// Replaced on each Start; the callbacks call EndGetResponse and EndGetRequestStream on
        /// this field, not on the request carried in the IAsyncResult.
        /// </summary>
        WebRequest m_WebRequest;
        SynchronizationContext m_SyncContext;
        AsyncReadFromStreamDelegate m_AsyncReader;
        bool m_BeingUsed;
        DataTransferProgressAndCancellationDelegate m_ProgressAndCancellationCallback;


        public string Id { get { return m_Id; } set { m_Id = value; } }
        public bool BeingUsed { get { return m_BeingUsed; } set { m_BeingUsed = value; } }
        internal DataIdentification DataIdentification { get { return m_DataIdentification; } set { m_DataIdentification = value; } }
        public SynchronizationContext SyncContext { get { return m_SyncContext; } set { m_SyncContext = value; } }
        public AsyncReadFromStreamDelegate AsyncReader { get { return m_AsyncReader; } set { m_AsyncReader = value; } }
        public DataTransferProgressAndCancellationDelegate ProgressAndCancellationCallback { get { return m_ProgressAndCancellationCallback; } set { m_ProgressAndCancellationCallback = value; } }

        /// <summary>
        /// Passed as the AsyncState of BeginGetResponse. Get gives the response's NotifyingStream
        /// true as its third argument and Post gives false; the upload stream itself is always
        /// created with true.
        /// </summary>
        enum TransferTypeOrigin { Get, Post }

        public DataTransfer( DataTransferManager dataTransfers, string id, AsyncReadFromStreamDelegate asyncReader, DataTransferProgressAndCancellationDelegate progressAndCancellationCallback )
        {
            this.m_DataTransfers = dataTransfers;
            this.m_Id = id;
            m_BeingUsed = false;
            m_DataIdentification = DataIdentification.Empty;
            m_WebRequest = null;
            // Captured from the thread that constructs the transfer; it is null when that thread
            // has no synchronization context.
            this.m_SyncContext = SynchronizationContext.Current;
            this.m_AsyncReader = asyncReader;
            m_ProgressAndCancellationCallback = progressAndCancellationCallback;
        }

        /// <summary>
        /// Callback for BeginGetResponse on both the GET and POST paths. Every exception, including
        /// one rebuilt from a server-side error, is caught and turned into a single failed
        /// TransferCompleted call.
        /// </summary>
        void DownloadDataWorker( IAsyncResult ar )
        {
            Exception error = null;
            try
            {
                using ( var response = m_WebRequest.EndGetResponse( ar ) )
                {
                    var transferType = (TransferTypeOrigin)ar.AsyncState;
                    // The notifying stream sits inside the decompressor, so the byte count follows
                    // the encoded bytes received rather than the decompressed output.
                    using ( var notifyingStream = new NotifyingStream( response.GetResponseStream( ), this, transferType == TransferTypeOrigin.Get, DataTransferManager.GetRalrovoContentLength( response ) ) )
                    using ( var possiblyDecompressingStream = DecompressStream( notifyingStream, response ) )
                    {
                        // The header is compared case-insensitively; when it is "true", the body
                        // holds a serialized exception instead of data.
                        if ( String.Equals( response.Headers.Get( "RALROVO.exception" ), "true", StringComparison.InvariantCultureIgnoreCase ) )
                        {
                            // Whatever this throws lands in the catch below and is reported as the
                            // transfer's error.
                            WebServerUtilities.DeserializeExceptionAndThrow( possiblyDecompressingStream );
                        }
                        else
                        {
                            object data = null;
                            if ( AsyncReader != null )
                            {
                                data = AsyncReader( possiblyDecompressingStream, TransferUserStateWrapper.GetRawUserData( m_DataIdentification.UserStateWrapper ) );
                            }
                            else
                            {
                                // Without a reader the whole body is buffered. The capacity of
                                // 1000 is only a starting size, and the stream grows as needed.
                                using ( var msMem = new MemoryStream( 1000 ) )
                                {
                                    possiblyDecompressingStream.CopyStream( msMem );
                                    data = msMem.ToArray( );
                                }
                            }

                            m_DataTransfers.TransferCompleted( this, new DataTransferResult( false, null, data, m_DataIdentification ) );
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                error = ex;
            }

            if ( error != null )
            {
                // For example, an OperationCanceledException gives Cancelled true; an IOException
                // gives Cancelled false. In both cases Data is null.
                m_DataTransfers.TransferCompleted( this, new DataTransferResult( error is OperationCanceledException, error, null, m_DataIdentification ) );
            }
        }

        /// <summary>
        /// Picks the decoder from Content-Encoding with a case-sensitive Contains. "deflate" is
        /// tested first, so "gzip, deflate" gives Deflate, and a missing header gives None.
        /// </summary>
        internal static Stream DecompressStream( Stream stream, WebResponse response )
        {
            var contentEncoding = response.Headers[HttpResponseHeader.ContentEncoding];
            TransferCompression compression = TransferCompression.None;
            if ( contentEncoding != null )
            {
                if ( contentEncoding.Contains( "deflate" ) ) compression = TransferCompression.Deflate;
                else if ( contentEncoding.Contains( "gzip" ) ) compression = TransferCompression.GZip;
            }
            return WebServerUtilities.CreatePossiblyCompressedStream( stream, compression, CompressionMode.Decompress, false );
        }

        /// <summary>
        /// Callback for BeginGetRequestStream. The caller's writes pass through the notifying
        /// stream first and are compressed after that, so the progress counts uncompressed bytes
        /// against ContentLength.
        /// </summary>
        void UploadDataWorker( IAsyncResult ar )
        {
            Exception error = null;
            try
            {
                using ( Stream stream = m_WebRequest.EndGetRequestStream( ar ) )
                {
                    var transferParams = (TransferParameters)ar.AsyncState;
                    using ( var possiblyCompressedStream = WebServerUtilities.CreatePossiblyCompressedStream( stream, transferParams.Compression, CompressionMode.Compress, false ) )
                    {
                        using ( var notifierStream = new NotifyingStream( possiblyCompressedStream, this, true, m_WebRequest.ContentLength ) )
                        {
                            // Finally call the user!
                            if ( transferParams.AsyncWriter != null )
                            {
                                transferParams.AsyncWriter( notifierStream, TransferUserStateWrapper.GetRawUserData( transferParams.UserDataWrapper ) );
                            }
                        }
                    }
                }
                // Runs only after the using blocks have closed, so the compressor's final bytes
                // are written and the request body is complete before the response is requested.
                m_WebRequest.BeginGetResponse( new AsyncCallback( DownloadDataWorker ), TransferTypeOrigin.Post );
            }
            catch ( Exception ex )
            {
                error = ex;
            }

            if ( error != null )
            {
                m_DataTransfers.TransferCompleted( this, new DataTransferResult( error is OperationCanceledException, error, null, m_DataIdentification ) );
            }
        }

        /// <summary>
        /// Only the stream's runtime type decides the header; a plain stream, such as the one for
        /// TransferCompression.None, adds nothing.
        /// </summary>
        internal static void SetUploadCompressionHeader( WebRequest request, Stream possiblyCompressedStream )
        {
            string compression = null;
            if ( possiblyCompressedStream is System.IO.Compression.DeflateStream ) compression = "deflate";
            if ( possiblyCompressedStream is System.IO.Compression.GZipStream ) compression = "gzip";
            if ( compression != null ) request.Headers.Add( "RALROVO.uploadCompression", compression );
        }

        /// <summary>
        /// When the operation completed synchronously, this callback is running inside Start's call
        /// to BeginGetRequestStream. The work is queued so that the caller's writer does not run on
        /// Start's stack.
        /// </summary>
        private void UploadData( IAsyncResult ar )
        {
            if ( ar.CompletedSynchronously )
            {
                ThreadPool.QueueUserWorkItem( delegate( object o )
                {
                    UploadDataWorker( o as IAsyncResult );
                }, ar );
            }
            else
            {
                UploadDataWorker( ar );
            }
        }

        /// <summary>
        /// Returns false only when setting up or issuing the request throws, and that exception is
        /// discarded. Failures after the Begin call reach the manager through TransferCompleted
        /// instead.
        /// </summary>
        internal bool Start( DataIdentification dataIdentification, TransferParameters transferParams )
        {
            try
            {
                m_DataIdentification = dataIdentification;

                m_WebRequest = WebRequest.Create( dataIdentification.Uri );

                SetTransferHeaders( m_WebRequest, ref transferParams );
                // No writer means a download: the request keeps WebRequest's default method and
                // the response is requested right away.
                if ( transferParams.AsyncWriter == null )
                {
                    m_WebRequest.BeginGetResponse( new AsyncCallback( DownloadDataWorker ), TransferTypeOrigin.Get );
                }
                else
                {
                    m_WebRequest.Method = "POST";
                    m_WebRequest.ContentType = "application/octet-stream";
                    // The header has to be added before the request stream is obtained, since the
                    // headers are sent at that point.
                    using ( var compressionProbe = WebServerUtilities.CreatePossiblyCompressedStream( Stream.Null, transferParams.Compression, CompressionMode.Compress, false ) )
                    {
                        // The probe is built from the same factory and compression setting that
                        // UploadDataWorker uses, so the header matches the encoding of the real
                        // body.
                        SetUploadCompressionHeader( m_WebRequest, compressionProbe );
                    }
                    m_WebRequest.BeginGetRequestStream( new AsyncCallback( UploadData ), transferParams );
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        internal static void SetTransferHeaders( WebRequest request, ref TransferParameters transferParams )
        {
            // Only GZip and Deflate add Accept-Encoding; any other value leaves the request
            // without it.
            switch ( transferParams.Compression )
            {
                case TransferCompression.GZip:
                    request.Headers.Add( HttpRequestHeader.AcceptEncoding, "gzip" );
                    break;
                case TransferCompression.Deflate:
                    request.Headers.Add( HttpRequestHeader.AcceptEncoding, "deflate" );
                    break;
            }
            if ( transferParams.ExtraHeaders != null )
            {
                // Each extra header is added after Accept-Encoding; a key that is already present
                // is added again rather than replaced.
                foreach ( var keyValue in transferParams.ExtraHeaders )
                {
                    request.Headers.Add( keyValue.Key, keyValue.Value );
                }
            }
        }
    }
}
