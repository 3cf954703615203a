/*
 * Holds alarm history incidents and merges partial responses into this one by appending their
 * incidents and summing their counts.
 */
using System.Collections.Generic;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.SCADA.Modules.Notifications.Shared.Data;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
    public class GetAlarmHistoryResponseV3 : BaseResponseDataCompletionV3
    {
        public List<NotificationsAlarmHistoryIncident> Incidents { get; set; }

        public GetAlarmHistoryResponseV3()
            : base()
        {
            this.Incidents = new List<NotificationsAlarmHistoryIncident>();
        }

        public override void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult)
        {
            var tmp = partResult as GetAlarmHistoryResponseV3;
            if (tmp != null)
            {
                Incidents.AddRange(tmp.Incidents);

                // A null Count starts at zero, so merging parts with counts 3 and 4 into a fresh
                // response gives 7; a part with a null Count adds nothing.
                if (Count == null)
                    Count = 0;
                if (partResult.Count != null)
                {
                    Count += partResult.Count;
                }
            }
        }
    }
}
