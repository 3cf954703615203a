/*
 * Data contract pairing one project id with an array of data-point ids.
 */
using RALROVO.SCADA.Shared.RemoteAccess;
using Newtonsoft.Json;
using System.Runtime.Serialization;


namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract]
    public struct DataPointsOfProject
    {
        /// <summary>
        /// Serialized under the short names projId and dpIds.
        /// </summary>
        [DataMember(Name = "projId")]
        public System.Guid ProjId;

        [DataMember(Name = "dpIds")]
        public System.Guid[] DpIds;
    }
}
