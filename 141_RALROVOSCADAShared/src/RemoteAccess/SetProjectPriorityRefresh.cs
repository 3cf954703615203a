using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Request for set project to high priority set (set project automatic data refresh).
    /// </summary>
    [DataContract( Name = "setProjectPriorityRefreshRequest" )]
    public class SetProjectPriorityRefresh : RequestWithProjectId
    {
        /// <summary>
        /// Identifiers of data points to be refreshed.
        /// </summary>
        [DataMember( Name = "dpIds" )]
        public Guid[] DpIds;
    }
}
