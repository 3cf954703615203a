/*
 * Defines the metadata stored with a persistent item as a data contract with a server part and a
 * client part. Both are serialized under the same XML namespace constant and short element names.
 */
using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Storage
{
    [DataContract(Namespace = XmlSerializationNamespace, Name = "persistentDataMetadata")]
    public struct Metadata
    {
        [DataMember(Name = "serverPart")]
        public MetadataServerPart ServerPart;
        [DataMember(Name = "clientPart")]
        public MetadataClientPart ClientPart;

        public static readonly Metadata Empty;

        /// <summary>
        /// Starts with a default server part and a client part that holds only the description.
        /// </summary>
        public Metadata(string description)
        {
            this.ServerPart = new MetadataServerPart();
            this.ClientPart = new MetadataClientPart(description);
        }

        internal const string XmlSerializationNamespace = "http://dev.storage-vendor.example/storage";
    }

    [DataContract(Namespace = Metadata.XmlSerializationNamespace, Name = "clientPart")]
    public struct MetadataClientPart
    {
        [DataMember(Name = "desc")]
        public string Description;

        public MetadataClientPart(string description)
        {
            this.Description = description;
        }
    }
}
