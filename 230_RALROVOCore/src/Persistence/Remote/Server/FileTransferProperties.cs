/*
 * Describes one transfer session by type, expiration, data id and metadata. Each constructor call
 * draws a fresh Guid for Id, so two instances built from identical arguments still differ.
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
            this.Type = type;
            this.Expiration = expiration;
            this.Id = Guid.NewGuid();
            this.DataId = id;
            this.Metadata = metadata;
        }
    }
}
