/*
 * Identifies the single group to remove.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class AlarmGroupRemoveRequest
    {
        public Guid AlarmGroupId { get; set; }
    }
}
