/*
 * Client part of Metadata: a data contract carrying only a description, serialized as "desc" in
 * the same namespace as Metadata.
 */
using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Storage
{
    [DataContract(Name = "clientPart", Namespace = "http://schemas.vendor.example/storage")]
    public struct MetadataClientPart
    {
        //Dobrovolny popis struktury:

        /// Popis datoveho souboru
        [DataMember (Name = "desc")]
        public string Description;

        public MetadataClientPart (string description)
        {
            this.Description = description;
        }
    }
}
