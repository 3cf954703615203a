/*
 * Holds subscription items and merges partial responses into this one by appending their items and
 * summing their counts.
 */
using System.Collections.Generic;
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
    public class GetSubscriptionResponseV3 : BaseResponseDataCompletionV3 
    {
        public List<GetSubscriptionResponseItem> Subscriptions { get; set; }

        public GetSubscriptionResponseV3()
            : base()
        {
            this.Subscriptions = new List<GetSubscriptionResponseItem>();
        }

        public override void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult)
        {
            var tmp = partResult as GetSubscriptionResponseV3;
            if (tmp != null)
            {
                Subscriptions.AddRange(tmp.Subscriptions);

                // A null Count starts at zero, so parts with counts 2 and 5 give 7; a part with a
                // null Count adds nothing.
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
