/*
 * Describes a file offered for download as a data contract: the transfer session's Guid, the file
 * length in bytes and the stored metadata. Empty pairs Guid.Empty and length zero with
 * Metadata.Empty.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Storage;

namespace RALROVO.Core.Persistence.Remote.Server
{
    [DataContract]
    public class FileDownloadInfo
    {
        [DataMember]
        public Guid SessionId;

        [DataMember]
        public long FileLength;

        [DataMember]
        public Metadata Metadata;

        public static readonly FileDownloadInfo Empty = new FileDownloadInfo(Guid.Empty, 0, Persistence.Storage.Metadata.Empty);

        public FileDownloadInfo(Guid sessionId, long fileLength, Persistence.Storage.Metadata metadata)
        { 
            SessionId = sessionId;
            FileLength = fileLength;
            Metadata = metadata;
        }
    }
}
