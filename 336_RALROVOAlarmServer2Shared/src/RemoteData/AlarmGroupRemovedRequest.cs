/*
 * Identifies the group for the removed call.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class AlarmGroupRemovedRequest
    {
        public Guid AlarmGroupId { get; set; }
    }
}
