/*
 * Lists found history incidents; the list starts empty rather than null.
 */
using System.Collections.Generic;
using RALROVO.AlarmServer2.Shared.Data;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class GetAlarmHistoryResponse
    {
        public List<AlarmHistoryIncident> Incidents { get; set; }
        public GetAlarmHistoryResponse()
        {
            Incidents = new List<AlarmHistoryIncident>();
        }
    }
}
