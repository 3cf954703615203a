/*
 * Identifies one graph inside one group for removal.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class AlarmGroupGraphRemoveRequest
    {
        public Guid AlarmGroupId { get; set; }
        public Guid AlarmGraphId { get; set; }
    }
}
