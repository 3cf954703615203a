/*
 * Serializable pair of a project id and its data point ids, named projId and dpIds in serialized
 * data.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract]
    public struct DataPointsOfProject
    {
        [DataMember(Name = "projId")]
        public Guid ProjId;

        [DataMember(Name = "dpIds")]
        public Guid[] DpIds;
    }
}
