/*
 * Defines two WCF contracts for chunked file transfer, both marked obsolete. IDataTransfer
 * requires a WCF session. ISessionlessDataTransfer forbids one and instead passes a sessionId
 * string as the first parameter of every operation. An upload starts with CreateUploadSession,
 * which returns a Guid and a maximum chunk size, and continues with UploadChunk calls that carry a
 * lastChunk flag. A download starts with CreateDownloadSession, and each DownloadChunk call
 * returns bytes together with an out lastChunk flag.
 */
using System;
using System.ServiceModel;
using RALROVO.Core.Persistence.Storage;

namespace RALROVO.Core.Persistence.Remote.Server
{
    /// <summary>
    /// Typ session přenosu souboru
    /// </summary>
    public enum FileTransferSessionType
    {
        /// <summary>
        /// Stahování
        /// </summary>
        Download = 0,
        /// <summary>
        /// Nahrávání
        /// </summary>
        Upload = 1,
    }

    /// <summary>
    /// Služba pro přenos dat v rámci session
    /// </summary>
    [System.Obsolete("Zacneme pouzivat pouze HTTP-SOAP (RPC) a HTTP-REST (prenosy dat)")]
    [ServiceContract(Namespace = "http://dev.jalmedor.eu/persistent/remote", SessionMode = SessionMode.Required)]
    public interface IDataTransfer
    {
        /// <summary>
        /// The returned Guid is the uploadSessionId for later UploadChunk calls; maxChunkSize comes
        /// back through an out parameter.
        /// </summary>
        [OperationContract]
        Guid CreateUploadSession(DataId id, Metadata metadata, out int maxChunkSize);
        [OperationContract]
        bool UploadChunk(Guid uploadSessionId, byte[] data, bool lastChunk);
        [OperationContract]
        FileDownloadInfo CreateDownloadSession(DataId id);
        /// <summary>
        /// lastChunk is handed back through an out parameter together with the chunk bytes.
        /// </summary>
        [OperationContract]
        byte[] DownloadChunk(Guid downloadSessionId, out bool lastChunk);
        /// <summary>
        /// Takes one session Guid, the same parameter type used for both upload and download
        /// sessions.
        /// </summary>
        [OperationContract]
        void CancelDataTransfer(Guid fileTransferSession);
    }

    /// <summary>
    /// Služba pro přenos dat bez session
    /// </summary>
    [System.Obsolete("Pouzivame webHttp")]
    [ServiceContract(Namespace = "http://dev.jalmedor.eu/persistent/remote", SessionMode = SessionMode.NotAllowed)]
    public interface ISessionlessDataTransfer
    {
        /// <summary>
        /// Because SessionMode.NotAllowed rules out a WCF session, this operation and the ones
        /// below take the sessionId string explicitly.
        /// </summary>
        [OperationContract]
        Guid CreateUploadSession(string sessionId, DataId id, Metadata metadata, out int maxChunkSize);
        [OperationContract]
        bool UploadChunk(string sessionId, Guid uploadSessionId, byte[] data, bool lastChunk);
        [OperationContract]
        FileDownloadInfo CreateDownloadSession(string sessionId, DataId id);
        [OperationContract]
        byte[] DownloadChunk(string sessionId, Guid downloadSessionId, out bool lastChunk);
        [OperationContract]
        void CancelDataTransfer(string sessionId, Guid fileTransferSession);
    }
}
