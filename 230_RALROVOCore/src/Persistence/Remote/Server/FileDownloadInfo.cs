/*
 * Data contract that describes a download by session id, file length and metadata. Empty pairs
 * Guid.Empty with length 0 and Metadata.Empty.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Storage;

namespace RALROVO.Core.Persistence.Remote.Server
{
    [DataContract]
    public class FileDownloadInfo
    {
        public static readonly FileDownloadInfo Empty = new FileDownloadInfo (Guid.Empty, 0, Metadata.Empty);        

        [DataMember]
        public Guid SessionId;
        [DataMember]
        public long FileLength;        
        [DataMember]
        public Metadata Metadata;

        public FileDownloadInfo (Guid sessionId, long fileLength, Metadata metadata)
        {
            this.SessionId = sessionId;
            this.FileLength = fileLength;            
            this.Metadata = metadata;
        }
    }
}
