/*
 * Request that adds a ProjectStateCommand to the fields inherited from
 * RequestWithProjectIdAndDeletingDatax.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract( Name = "setProjectStateRequest" )]
    public class SetProjectStateRequest : RequestWithProjectIdAndDeletingDatax
    {
        [DataMember( Name = "cmd" )]
        public ProjectStateCommand Command;
    }
}
