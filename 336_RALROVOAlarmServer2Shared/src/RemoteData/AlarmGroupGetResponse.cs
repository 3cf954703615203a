/*
 * Lists notification-library AlarmGroup objects; the list starts empty rather than null.
 */
using System.Collections.Generic;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class AlarmGroupGetResponse
    {
        public List<NotificationLibrary.Alarm.Data.AlarmGroup> AlarmGroups { get; set; }
        public AlarmGroupGetResponse()
        {
            this.AlarmGroups = new List<NotificationLibrary.Alarm.Data.AlarmGroup>();
        }
    }
}
