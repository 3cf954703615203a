/*
 * Holds what is kept about one file transfer session: its type, expiry time, the stored data it
 * targets and that data's metadata.
 */
using System;
using RALROVO.Core.Persistence.Storage;

namespace RALROVO.Core.Persistence.Remote.Server
{
    public struct FileTransferProperties
    {
        public FileTransferSessionType Type;
        public DateTime Expiration;
        public Guid Id;
        public DataId DataId;
        public Metadata Metadata;

        public FileTransferProperties(FileTransferSessionType type, DateTime expiration, DataId id, Metadata metadata)
        {
            Type = type;
            Expiration = expiration;
            // Each constructor call draws a fresh session Guid, while
            // default(FileTransferProperties) keeps Guid.Empty.
            Id = Guid.NewGuid();
            DataId = id;
            Metadata = metadata;
        }
    }
}
