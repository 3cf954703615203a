/*
 * Exposes the server's operations as typed async methods. Each public method takes a
 * GlobalRequest, posts it through one shared IClientAccess to a fixed relative route and awaits
 * the deserialized GlobalResponse. The mail, push and SMS parts of the class follow the same
 * pattern but take their routes from constants. Nothing is checked locally, so transport failures
 * come out as exceptions from the awaited call, and the constructor creates an HttpClient-based
 * access object that Dispose releases.
 */
using RALROVO.Core.Rest.ClientAccess;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.NotificationGate.ServerAccess.ModuleRemoteData;
using RALROVO.NotificationGate.ServerAccess.ModulesApi;
using RALROVO.NotificationGate.Shared.RemoteData;
using System;
using System.Threading.Tasks;

namespace RALROVO.NotificationGate.ServerAccess
{
    public partial class NotificationGateClient:
        IDisposable
    {
        /// <summary>
        /// Set once in the constructor; every operation and Dispose go through it.
        /// </summary>
        private IClientAccess m_ClientAccess;

        /// <summary>
        /// The timeout, if given, becomes the HTTP timeout of every request sent through this
        /// client.
        /// </summary>
        public NotificationGateClient(Uri baseUri, TimeSpan? timeout = null)
        {
            m_ClientAccess = new ClientAccessHttpClientNewtonsoft(baseUri, timeout);
        }

        public async Task<GlobalResponse<PingResponse>> Ping(GlobalRequest<PingRequest> request)
        {
            GlobalResponse<PingResponse> response =
                await m_ClientAccess.ExecuteRequestAsync<PingResponse, PingRequest>(
                    request,
                    @"/api/ping");
            return response;
        }

        public async Task<GlobalResponse<GetMessageHistoryResponse>> GetMessageHistory(GlobalRequest<GetMessageHistoryRequest> request)
        {
            // This route and the queue route below start with job/ instead of api/.
            var response =
                await m_ClientAccess.ExecuteRequestAsync<GetMessageHistoryResponse, GetMessageHistoryRequest>(
                    request,
                    @"job/history/get");
            return response;
        }

        public async Task<GlobalResponse<GetMessageQueueStateResponse>> GetMessageQueueState(GlobalRequest<GetMessageQueueStateRequest> request)
        {
            var response =
                await m_ClientAccess.ExecuteRequestAsync<GetMessageQueueStateResponse, GetMessageQueueStateRequest>(
                    request,
                    @"job/queue/get");
            return response;
        }

        public async Task<GlobalResponse<GetIdentifierResponse>> GetIdentifier(GlobalRequest<GetIdentifierRequest> request)
        {
            var response =
                await m_ClientAccess.ExecuteRequestAsync<GetIdentifierResponse, GetIdentifierRequest>(
                    request,
                    @"api/identifier/get");
            return response;
        }

        public async Task<GlobalResponse<RemoveIdentifierResponse>> RemoveIdentifier(GlobalRequest<RemoveIdentifierRequest> request)
        {
            var response =
                await m_ClientAccess.ExecuteRequestAsync<RemoveIdentifierResponse, RemoveIdentifierRequest>(
                    request,
                    @"api/identifier/remove");
            return response;
        }

        public async Task<GlobalResponse<SendNotificationResponse>> SendNotification(GlobalRequest<SendNotificationRequest> request)
        {
            var response =
                await m_ClientAccess.ExecuteRequestAsync<SendNotificationResponse, SendNotificationRequest>(
                    request,
                    @"api/notification/send");
            return response;
        }

        public async Task<GlobalResponse<SendNotificationBatchResponse>> SendNotificationBatch(GlobalRequest<SendNotificationBatchRequest> request)
        {
            var response =
                await m_ClientAccess.ExecuteRequestAsync<SendNotificationBatchResponse, SendNotificationBatchRequest>(
                    request,
                    @"api/notification/sendBatch");
            return response;
        }

        public async Task<GlobalResponse<GetPublicConfigurationResponse>> GetPublicConfig(GlobalRequest<GetPublicConfigurationRequest> request)
        {
            var response =
                await m_ClientAccess.ExecuteRequestAsync<GetPublicConfigurationResponse, GetPublicConfigurationRequest>(
                    request,
                    @"api/publicConfiguration/get");
            return response;
        }

        /// <summary>
        /// Disposes the access object, which disposes its HttpClient, so requests sent after this
        /// throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            m_ClientAccess.Dispose();
        }
    }
}
