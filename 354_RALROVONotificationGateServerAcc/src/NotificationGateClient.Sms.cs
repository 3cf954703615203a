/*
 * Adds the SMS operations to NotificationGateClient: each posts its request as JSON to an SMS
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
        public async Task<GlobalResponse<SendNotificationResponse>> SendSms(GlobalRequest<SendSmsRequest> request)
        {
            var response =
                await m_ClientAccess.ExecuteRequestAsync<SendNotificationResponse, SendSmsRequest>(
                    request,
                    SmsApiRoutes.SmsSend);
            return response;
        }

        /// <summary>
        /// Sends the whole batch in one POST to the sendBatch route, and the reply is deserialized
        /// as SendNotificationBatchResponse rather than the single-send response.
        /// </summary>
        public async Task<GlobalResponse<SendNotificationBatchResponse>> SendSmsBatch(GlobalRequest<SendSmsBatchRequest> request)
        {
            var response =
                await m_ClientAccess.ExecuteRequestAsync<SendNotificationBatchResponse, SendSmsBatchRequest>(
                    request,
                    SmsApiRoutes.SmsSendBatch);
            return response;
        }
    }
}
