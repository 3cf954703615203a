/*
 * Response to setting a subscription; merging a partial response into it changes nothing.
 */
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
    public class SetSubscriptionResponseV3 : BaseResponseDataCompletionV3
    {
        public override void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult)
        {
        }
    }
}
