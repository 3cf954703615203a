using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using RALROVO.Service.Shared.Rest.V3;
using ApiClient = RALROVO.Service.Client.ApiCaller.Newtonsoft.ApiClient;

namespace RALROVO.Service.Client.Rest.V3
{
    // The sequence caller the generated sequence facades (DS3 264's DS3SequenceCaller) stand on: the facade
    // queues each request under its operation's route and HTTP method into one sequence request for the
    // service's sequence route (362's SequenceRequestBuilder: shared credentials, options, requests by id).
    // Written from its callers: the constructor and the queueing. No part sends a sequence (nothing calls
    // DS3Client.CreateSequenceCaller), so the batch's run is not written and a queued response stays empty
    // (no Result).

    public class ApiCallerV3Sequence
    {
        readonly ApiClient m_ApiClient;
        readonly string m_RelativeUri;
        readonly CancellationToken m_CancellationToken;
        readonly MemoryStream m_RequestBody = new MemoryStream();
        readonly SequenceRequestBuilder m_Builder;
        int m_LastId;

        public ApiCallerV3Sequence(ApiClient apiClient, string relativeUri, ServerCredentialsV3 sharedCredentials, JsonSerializerOptions serializationOptions, SequenceRequestOptions options, CancellationToken cancellationToken)
        {
            m_ApiClient = apiClient;
            m_RelativeUri = relativeUri;
            m_CancellationToken = cancellationToken;
            m_Builder = new SequenceRequestBuilder(m_RequestBody, sharedCredentials, serializationOptions, options);
        }

        /// <summary>
        /// Queues one request; returns its id in the sequence.
        /// </summary>
        public string AddRequest<TReq>(string relativeUri, string httpMethod, RequestV3<TReq> request)
        {
            string id = (++m_LastId).ToString();
            m_Builder.AddRequest(id, relativeUri, httpMethod, request);
            return id;
        }
    }

    public abstract class ApiCallerAbstractV3SequenceFacade
    {
        protected readonly string m_ServiceName;
        protected readonly ApiCallerV3Sequence m_Caller;
        protected readonly Dictionary<string, ApiMethodProcessInfo> m_ApiMethodInfo;

        protected ApiCallerAbstractV3SequenceFacade(string serviceName, ApiCallerV3Sequence caller, Dictionary<string, ApiMethodProcessInfo> apiMethodInfo)
        {
            m_ServiceName = serviceName;
            m_Caller = caller;
            m_ApiMethodInfo = apiMethodInfo;
        }

        protected ResponseV3<TResp> GetObject<TReq, TResp>(string methodName, RequestV3<TReq> request)
        {
            var info = m_ApiMethodInfo[methodName];
            m_Caller.AddRequest(info.RelativeUri, info.HttpMethod, request);
            return new ResponseV3<TResp>(null);
        }

        protected ResponseV3<IEnumerable<TItem>> GetCollection<TReq, TItem>(string methodName, RequestV3<TReq> request)
        {
            return GetObject<TReq, IEnumerable<TItem>>(methodName, request);
        }
    }
}
