/*
 * WCF contract for chunked transfers that requires a session. An upload opens a session that
 * reports a maximum chunk size, then sends chunks until one is flagged as the last. A download
 * opens a session and pulls chunks until lastChunk is set. Either transfer can be cancelled by its
 * session id.
 */
using RALROVO.Core.Persistence.Storage;
using System;
using System.ServiceModel;

namespace RALROVO.Core.Persistence.Remote.Server
{
  [Obsolete("Zacneme pouzivat pouze HTTP-SOAP (RPC) a HTTP-REST (prenosy dat)")]
  [ServiceContract(SessionMode = SessionMode.Required, Namespace = "http://ns.example/persistent/remote")]
  public interface IDataTransfer
  {
    [OperationContract]
    System.Guid CreateUploadSession(DataId id, Metadata metadata, out int maxChunkSize);

    [OperationContract]
    bool UploadChunk(System.Guid uploadSessionId, byte[] data, bool lastChunk);

    [OperationContract]
    FileDownloadInfo CreateDownloadSession(DataId id);

    [OperationContract]
    byte[] DownloadChunk(System.Guid downloadSessionId, out bool lastChunk);

    [OperationContract]
    void CancelDataTransfer(System.Guid fileTransferSession);
  }
}
