/*
 * Defines a storage contract keyed by DataId. It covers saving, reading as Content or into a
 * Stream, metadata lookup, deletion, last-modified time, existence checks and name listing. It
 * also defines a data-contract struct for the server-side metadata part, holding id, revision and
 * modification time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Storage
{
    /// <summary>
    /// Perzistentní úložiště dat
    /// </summary>
    public interface IPersistentStore
    {
        /// <summary>
        /// Takes the client metadata part and the content in one call, plus a saveMetadata flag,
        /// and returns a bool.
        /// </summary>
        bool SaveData(DataId id, MetadataClientPart metadataClientPart, Content content, bool saveMetadata);
        Content RetrieveData(DataId id);
        /// <summary>
        /// Writes into a stream supplied by the caller instead of returning Content.
        /// </summary>
        void CopyData(DataId id, Stream outputStream);
        Metadata RetrieveMetadata(DataId id);
        void DeleteData(DataId id);
        DateTime GetLastModifiedTime(DataId id);
        bool IsDataExists(DataId id);
        /// <summary>
        /// Also keyed by a DataId, but returns a sequence of name strings.
        /// </summary>
        IEnumerable<string> GetAllDataNames(DataId id);
    }

    /// <summary>
    /// Serverová část metadat
    /// </summary>
    [DataContract(Name = "serverPart", Namespace = "http://dev.jalmedor.eu/storage")]
    public struct MetadataServerPart
    {
        /// <summary>
        /// Id
        /// </summary>
        [DataMember(Name = "id")]
        public string Id;
        /// <summary>
        /// Revize
        /// </summary>
        [DataMember(Name = "revision")]
        public int Revision;
        /// <summary>
        /// Čas změny
        /// </summary>
        [DataMember(Name = "modified")]
        public DateTime Modified;
    }
}
