using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Security;

namespace RALROVO.Core.RemoteAccess
{
    /// <summary>
    /// Plain value snapshot of one progress report; as a struct it is copied on every pass, so
    /// changing a received instance never affects the sender.
    /// </summary>
    public struct DataTransferInfo
    {
        // ctor
        public DataTransferInfo(object userData, long bytesTransferred, int? transferredPercentage)
        {
            this.UserData = userData;
            this.BytesTransferred = bytesTransferred;
            this.TransferredPercentage = transferredPercentage;
        }

        /// <remarks>
        /// This data is provided by user, when callig for example <seealso cref="IDataDownload.SaveDataAsync(System.IO.Stream, DataTransferProgressDelegate, out CancelDelegate, object)"/>.
        /// Or by Api provider, when using <seealso cref="TransferApi"/>.
        /// </remarks>
        public object UserData;

        /// <summary>
        /// Count of bytes transferred at given moment since stream was open. I.e. if stream for upload content begins in position 100, the count will start from zero.
        /// </summary>
        public long BytesTransferred;

        /// <summary>
        /// Percentage of transferred data. This is number in range from 0 to 100 or null if percentage can not be calculated.
        /// </summary>
        public int? TransferredPercentage;
    }

    /// <summary>
    /// The TransferUserStateWrapper is used internally inside data primitives <code>IDataUpload</code> and <code>IDataDownload</code> in order to
    /// pack the user state <code>userState</code>, so the <code>DataTransferCompletedEventArgs</code> objects inside event handlers delegates are
    /// properly recognized and processed also inside client code, that passed that specific user state.
    /// </summary>
    public class TransferUserStateWrapper
    {
        public object UserState;
        
        /// <summary>
        /// Returns null for a null wrapper, so callers can unwrap without checking first.
        /// </summary>
        public static object GetRawUserData(TransferUserStateWrapper wrapper)
        {
            return (wrapper != null) ? wrapper.UserState : null;
        }

        /// <summary>
        /// The wrapper keeps its own identity, so two transfers that share one user state object
        /// can still be told apart by their wrappers.
        /// </summary>
        public TransferUserStateWrapper(object userState)
        {
            this.UserState = userState;
        }
    }

    /// <summary>
    /// This object holds all parameters that needs to be passed in maximum-caller-sided methods on different protocols.
    /// </summary>
    internal struct TransferParameters
    {
        /// <summary>
        /// The struct stores the delegates as given and does not check them; callers decide which
        /// pair, sync or async, is filled in.
        /// </summary>
        public TransferParameters(AsyncReadFromStreamDelegate asyncReader, AsyncWriteToStreamDelegate asyncWriter, SyncReadFromStreamDelegate syncReader, SyncWriteToStreamDelegate syncWriter,
          DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, 
          TransferUserStateWrapper userDataWrapper,
          TransferCompression compression,
          IDictionary<string, string> extraHeaders)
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

        // Either asynchronous functions are used, either synchronous.
        public SyncReadFromStreamDelegate SyncReader; // SyncDownload
        public SyncWriteToStreamDelegate SyncWriter; // SyncUpload

        public AsyncReadFromStreamDelegate AsyncReader; // AsyncDownload
        public AsyncWriteToStreamDelegate AsyncWriter; // AsyncUpload

        /// <summary>
        /// Kept as the wrapper rather than the raw user state, so completion results can be matched
        /// to this exact transfer.
        /// </summary>
        public TransferUserStateWrapper UserDataWrapper;
        public DataTransferProgressAndCancellationDelegate ProgressAndCancellationCallback;
        public TransferCompression Compression;
        public IDictionary<string, string> ExtraHeaders;
    }

    /// <summary>
    /// This struct identifies end of DataTransfer for given URI and user data. Used in completion event handlers and completion tasks.
    /// </summary>
    /// <remarks>
    /// The DataTransferCompletedEventArgs is descendant of AsyncCompletedEventArgs and since it does not handle the Error 
    /// condition (Exception is always empty when received by it's handler), the error condition is inserted into 
    /// the struct from subclasses separately only for informational purposes.
    /// </remarks>
    public struct DataTransferResult
    {
        // ctor
        public DataTransferResult(bool cancelled, Exception error, object data, DataIdentification dataIdentification)
        {
            this.Cancelled = cancelled;            
            this.Error = error;
            this.Data = data;
            this.DataIdentification = dataIdentification;
        }
           
        /// <summary>
        /// Result of the transfer from subclass. If the exception was thrown, this property is false.
        /// </summary>
        public bool Cancelled;

        /// <summary>
        /// Represents the final error condition of the asynchronous operation. Set by subclasses.
        /// </summary>
        public Exception Error;

        /// <summary>
        /// Data that was downloaded. Contains null if data were uploaded.
        /// </summary>
        public object Data;

        /// <summary>
        /// Data identification which can be used when calling <seealso cref="IDataProvider.Uri"/> and <seealso cref="IDataProvider.UserStateWrapper"/>.
        /// </summary>
        public DataIdentification DataIdentification;
    }

    /// <summary>
    /// Event subclass that enhances transfer completed event returned also to external clients that are not in possession of HTTP primitives intances.
    /// </summary>
    public class DataTransferCompletedEventArgs : AsyncCompletedEventArgs
    {
        public string TransferId { get { return m_TransferId; } }
                
        /// <summary>
        /// Carries a transfer id next to the standard error, cancelled and user state values.
        /// </summary>
        public DataTransferCompletedEventArgs(Exception error, bool cancelled, object userState, string transferId) : base(error, cancelled, userState)
        {
            this.m_TransferId = transferId;
        }
        

        private string m_TransferId;
    }  
    
    /// <summary>
    /// This struct exactly identifies the transfer of given file identified by URI and user data object that identify this transfer level of specificity.
    /// </summary>
    public struct DataIdentification
    {
        /// <summary>
        /// Default value with null Uri and null wrapper; compare against it to detect that no
        /// transfer is identified.
        /// </summary>
        internal static readonly DataIdentification Empty = new DataIdentification();
        
        /// <summary>
        /// Identification is the pair of Uri and wrapper; the same Uri with another wrapper is a
        /// different transfer.
        /// </summary>
        public DataIdentification(Uri uri, TransferUserStateWrapper userStateWrapper)
        {
            this.Uri = uri;
            this.UserStateWrapper = userStateWrapper;
        }

        public Uri Uri;
        public TransferUserStateWrapper UserStateWrapper;       
    }
}
