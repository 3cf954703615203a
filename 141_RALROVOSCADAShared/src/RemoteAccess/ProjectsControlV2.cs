/*
 * Request contracts for stopping, starting, unloading and reloading projects, each only naming its
 * data contract. Stop and data reload derive from RequestWithProjectIdAndDeletingDatax, and the
 * others derive from RequestWithProjectId.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract(Name = "stopProjectRequest")]
    public class StopProjectRequestV2 : RequestWithProjectIdAndDeletingDatax
    {
    }

    [DataContract(Name = "reloadProjectPropertiesRequest")]
    public class ReloadProjectPropertiesRequestV2 : RequestWithProjectId
    {
    }

    [DataContract(Name = "reloadProjectDataRequest")]
    public class ReloadProjectDataRequestV2 : RequestWithProjectIdAndDeletingDatax
    {
    }

    [DataContract(Name = "startProjectRequest")]
    public class StartProjectRequestV2 : RequestWithProjectId
    {
    }

    [DataContract(Name = "unloadProjectRequest")]
    public class UnloadProjectRequestV2 : RequestWithProjectId
    {
    }
}
