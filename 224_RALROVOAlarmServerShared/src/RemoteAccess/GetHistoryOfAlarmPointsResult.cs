/*
 * Data contract struct that carries a list of alarm records and an integer offset, both serialized
 * as data members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.AlarmServer.Shared.RemoteAccess
{
    [DataContract]
    public struct GetHistoryOfAlarmPointsResult
    {
        [DataMember]
        public IList<AlarmRecord> History;

        [DataMember]
        public int NextOffset;
    }
}
