using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROVO.AlarmServer.Shared.Data;

namespace RALROVO.AlarmServer.Shared.RemoteAccess
{
    /// <summary>
    /// The result type of Alarm History Service's GetHistoryOfAlarmPoints service operation.
    /// </summary>
    [DataContract]
    public struct GetHistoryOfAlarmPointsResult
    {
        /// <summary>
        /// Gets/sets the alarm history.
        /// </summary>
        [DataMember]
        public IList<AlarmRecord> History;

        /// <summary>
        /// Gets/sets the offset of the first record of the next page of the query.
        /// </summary>
        [DataMember]
        public int NextOffset;
    }
}
