/*
 * Adds the push operations to NotificationGateClient: each posts its request as JSON to a push
 * route and returns the server's reply deserialized as a GlobalResponse.
 */
using RALROVO.Core.Rest.RemoteData;
using RALROVO.NotificationGate.ServerAccess.ModuleRemoteData;
using RALROVO.NotificationGate.ServerAccess.ModulesApi;
using RALROVO.NotificationGate.Shared.RemoteData;
using System.Threading.Tasks;

namespace RALROVO.NotificationGate.ServerAccess
{
    public partial class NotificationGateClient
    {
        public async Task<GlobalResponse<SendNotificationResponse>> SendPush(GlobalRequest<SendPushRequest> request)
        {
            var response =
                await m_ClientAccess.ExecuteRequestAsync<SendNotificationResponse, SendPushRequest>(
                    request,
                    PushApiRoutes.PushSend);
            return response;
        }

        /// <summary>
        /// Sends the whole batch in one POST to the sendBatch route, and the reply is deserialized
        /// as SendNotificationBatchResponse rather than the single-send response.
        /// </summary>
        public async Task<GlobalResponse<SendNotificationBatchResponse>> SendPushBatch(GlobalRequest<SendPushBatchRequest> request)
        {
            var response =
                await m_ClientAccess.ExecuteRequestAsync<SendNotificationBatchResponse, SendPushBatchRequest>(
                    request,
                    PushApiRoutes.PushSendBatch);
            return response;
        }
    }
}
