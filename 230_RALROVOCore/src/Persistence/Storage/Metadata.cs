/*
 * Data contract that pairs a server part and a client part. Empty is the default struct; the
 * description constructor builds a new server part and a client part that holds the description.
 */
using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Storage
{
    [DataContract (Name = "persistentDataMetadata", Namespace = Namespace)]
    public struct Metadata
    {
        /// <summary>
        /// Internal alias that exposes the private namespace constant.
        /// </summary>
        internal const string XmlSerializationNamespace = Namespace;
        private const string Namespace = "http://schemas.vendor.example/storage";

        public static readonly Metadata Empty = new Metadata ();        
        [DataMember(Name = "serverPart")]
        public MetadataServerPart ServerPart;
        [DataMember(Name = "clientPart")]
        public MetadataClientPart ClientPart;
        public Metadata (string description)
        {
            ServerPart = new MetadataServerPart ();
            ClientPart = new MetadataClientPart (description);
        }
    }
}
