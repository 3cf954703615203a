/*
 * Defines a WCF contract for moving data in chunks, where a caller opens an upload or download
 * session and then passes the returned Guid to each chunk call. Each chunk call carries a
 * last-chunk flag, and CancelDataTransfer ends a transfer by its session id.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.RemoteAccess;

namespace RALROVO.Core.Persistence.Remote.Server
{
    public enum FileTransferSessionType
    {
        Download, Upload
    }

    /// <summary>
    /// SessionMode.Required makes WCF demand a session-capable binding for every client of this
    /// contract.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required,
        Namespace = "http://dev.vendor.example/persistent/remote")]
    [Obsolete("Zacneme pouzivat pouze HTTP-SOAP (RPC) a HTTP-REST (prenosy dat)")]
    public interface IDataTransfer
    {
        /// <summary>
        /// The returned Guid is the id that UploadChunk and CancelDataTransfer take; maxChunkSize
        /// is returned through an out parameter alongside it.
        /// </summary>
        [OperationContract]
        Guid CreateUploadSession(DataId id, Metadata metadata, out int maxChunkSize);

        [OperationContract]
        bool UploadChunk(Guid uploadSessionId, byte[] data, bool lastChunk);

        [OperationContract]
        FileDownloadInfo CreateDownloadSession(DataId id);

        [OperationContract]
        byte[] DownloadChunk(Guid downloadSessionId, out bool lastChunk);

        [OperationContract]
        void CancelDataTransfer(Guid fileTransferSession);
    }
}
