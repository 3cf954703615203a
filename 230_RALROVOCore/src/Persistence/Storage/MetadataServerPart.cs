/*
 * Data contract carrying an id, a revision number and a modification time, serialized under the
 * member names id, revision and modified.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Persistence.Storage
{

    [DataContract(Name = "serverPart",Namespace = "http://dev.vendor.example/storage")]
    public struct MetadataServerPart
    {
        [DataMember(Name = "id")]
        public string Id;

        [DataMember(Name = "revision")]
        public int Revision;

        [DataMember(Name = "modified")] 
        public DateTime Modified;
    }
}
