/*
 * Request that names a project, through RequestWithProjectId, and the data point ids to read from
 * it.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract(Name = "getProjectDataRequest")]
    public class GetProjectDataRequest : RequestWithProjectId
    {
        [DataMember(Name = "dpIds")]
        public System.Guid[] DpIds;
    }
}
