/*
 * Declares five request types that add no members to their base classes and differ only in type
 * and data contract name. Each contract name drops the class's V2 suffix, so the serialized name
 * does not follow the class name.
 */
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract(Name = "stopProjectRequest")] // legacy reason
    public class StopProjectRequestV2 : RequestWithProjectIdAndDeletingDatax
    {
        public StopProjectRequestV2()
        {
        }
    }


    [DataContract(Name = "reloadProjectPropertiesRequest")] // legacy reason
    public class ReloadProjectPropertiesRequestV2 : RequestWithProjectId
    {
    }


    [DataContract(Name = "reloadProjectDataRequest")] // legacy reason
    public class ReloadProjectDataRequestV2 : RequestWithProjectIdAndDeletingDatax
    {
    }

    [DataContract(Name = "startProjectRequest")] // legacy reason
    public class StartProjectRequestV2 : RequestWithProjectId
    {
    }

    
    [DataContract(Name = "unloadProjectRequest")] // legacy reason
    public class UnloadProjectRequestV2 : RequestWithProjectId
    {
    }
}
