using System;
using System.Runtime.Serialization;

namespace RALROVO.Core.Persistence.Storage
{
    /// <summary>
    /// Server's part of metadata.
    /// eg: File specific informations which cannot be determined by a client.
    /// </summary>
    [DataContract(Name = "serverPart", Namespace = "http://dev.jalmedor.eu/storage")]
    public struct MetadataServerPart
    {
		/// <summary>
		/// Unique identification.
		/// </summary>
        [DataMember(Name = "id")]
		public string Id;
		/// <summary>
		/// Revision ID.
		/// </summary>
        [DataMember(Name = "revision")]
		public int Revision;
        /// <summary>
        /// Last modified time.
        /// </summary>
        [DataMember(Name = "modified")]
        public DateTime Modified;
    }
}
