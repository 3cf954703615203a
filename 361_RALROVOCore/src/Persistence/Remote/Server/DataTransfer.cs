/*
 * Declares the chunked WCF data transfer contracts: a sessionful one where the server session is
 * implicit, and a sessionless one that passes a session id string first in every operation.
 * Uploads open a session that also reports the largest chunk accepted, then send chunks with the
 * last one flagged. Downloads open a session and pull chunks until the server flags the last one.
 * CancelDataTransfer abandons a transfer by its session Guid.
 */
using System;
using System.Security;

using System.ServiceModel;

using RALROVO.Core.IO;

namespace RALROVO.Core.Persistence.Remote.Server
{
    #region rozhrani

    [ServiceContract(SessionMode = SessionMode.Required,
        Namespace = "http://dev.vendor.example/persistent/remote")]
    [Obsolete("Zacneme pouzivat pouze HTTP-SOAP (RPC) a HTTP-REST (prenosy dat)")]
    public interface IDataTransfer
    {
        //get request dá i pro soap a net.tcp !
        [OperationContract]
        Guid CreateUploadSession(DataId id, Metadata metadata,
            out int maxChunkSize);
        /// <summary>
        /// Sends one chunk of at most maxChunkSize bytes; lastChunk marks the end of the item.
        /// </summary>
        [OperationContract]
        bool UploadChunk(Guid uploadSessionId, byte[] data, bool lastChunk);
        [OperationContract]
        FileDownloadInfo CreateDownloadSession(DataId id);
        /// <summary>
        /// Returns the next chunk and sets lastChunk when none follow.
        /// </summary>
        [OperationContract]
        byte[] DownloadChunk(Guid downloadSessionId, out bool lastChunk);
        //ukoncovani;
        //protoze se v SOAP nas session nepouziva implicitne (nepropaguje se tam)
        //tak je tato operace vhodna jen pro net.tcp a SOAP kam se propaguje nase session

        [OperationContract]
        void CancelDataTransfer(Guid fileTransferSession);
    };

    #region kvuli webHttpBinding
    [ServiceContract(SessionMode = SessionMode.NotAllowed,
        Namespace = "http://dev.vendor.example/persistent/remote")]//session az v .ttvm se session nepropaguje, a musi se posilat ID session jako parametr
    [Obsolete("Pouzivame webHttp")]
    public interface ISessionlessDataTransfer
    {
        //get request da i pro soap a net.tcp
        [OperationContract]
        Guid CreateUploadSession(string sessionId, DataId id, Metadata metadata,
            out int maxChunkSize);
        [OperationContract]
        bool UploadChunk(string sessionId, Guid uploadSessionId, byte[] data, bool lastChunk);
        [OperationContract]
        FileDownloadInfo CreateDownloadSession(string sessionId, DataId id);
        [OperationContract]
        byte[] DownloadChunk(string sessionId, Guid downloadSessionId, out bool lastChunk);
        //ukoncovani;
        //protoze se v SOAP nas session nepouziva implicitne (nepropaguje se tam)
        //tak je tato operace vhodna jen pro net.tcp a SOAP kam se propaguje nase session

        [OperationContract]
        void CancelDataTransfer(string sessionId, Guid fileTransferSession);
    };
    #endregion
    #endregion
}
