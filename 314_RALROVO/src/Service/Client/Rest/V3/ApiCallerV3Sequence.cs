#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Service.Client.ApiCaller;
using ApiClient = RALROVO.Service.Client.ApiCaller.Newtonsoft.ApiClient;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using static RALROVO.Service.Client.ApiCaller.Newtonsoft.CallResult;

namespace RALROVO.Service.Client.Rest.V3
{
    // Written from the DS3 client 264's callers over the sequence contract in
    // RALROVO.Service.Shared.Rest.V3 (SequenceRequestBuilder, SequenceResponseReader): requests are
    // queued, sent as one sequence request to the service's sequence route, and each queued
    // response is filled from the answer by its id.

    public class ApiCallerV3Sequence : IDisposable
    {
        readonly ApiClient m_ApiClient;
        readonly string m_RelativeUri;
        readonly ServerCredentialsV3 m_SharedCredentials;
        readonly JsonSerializerOptions m_SerializationOptions;
        readonly SequenceRequestOptions m_Options;
        readonly CancellationToken m_CancellationToken;
        readonly MemoryStream m_RequestStream = new MemoryStream();
        readonly SequenceRequestBuilder m_Builder;
        readonly List<Action<SequenceResponseData>> m_Fills = new List<Action<SequenceResponseData>>();

        public ApiCallerV3Sequence(ApiClient apiClient, string relativeUri, ServerCredentialsV3 sharedCredentials, JsonSerializerOptions serializationOptions, SequenceRequestOptions options, CancellationToken cancellationToken)
        {
            m_ApiClient = apiClient;
            m_RelativeUri = relativeUri;
            m_SharedCredentials = sharedCredentials;
            m_SerializationOptions = serializationOptions;
            m_Options = options;
            m_CancellationToken = cancellationToken;
            m_Builder = new SequenceRequestBuilder(m_RequestStream, m_SharedCredentials, m_SerializationOptions, m_Options);
        }

        /// <summary>Queues a request; fill is called with the sequence answer once it has run.</summary>
        public void AddRequest<TReq>(string id, string relativeUri, string httpMethod, RequestV3<TReq> request, Action<SequenceResponseData> fill)
        {
            m_Builder.AddRequest(id, relativeUri, httpMethod, request);
            m_Fills.Add(fill);
        }

        public async Task<ApiCallerResult<ResponseV3<SequenceResponseData>>> ExecuteAsync()
        {
            using var stat = m_ApiClient.RateClientCall(m_RelativeUri);
            stat.Failed = true;
            HttpRequestMessage message;
            try
            {
                m_Builder.Done();
                var body = m_RequestStream.ToArray();
                message = new HttpRequestMessage(HttpMethod.Post, m_ApiClient.GetFullRequestUri(m_RelativeUri)) { Content = new ByteArrayContent(body) };
                message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
                stat.TransmittedBytes = body.Length;
            }
            catch (Exception ex)
            {
                return new ApiCallerResult<ResponseV3<SequenceResponseData>>(RequestProblem, "Build request failed. " + ex.Message);
            }

            HttpResponseMessage response;
            try
            {
                response = await m_ApiClient.SendAsync(message, m_CancellationToken);
            }
            catch (Exception ex)
            {
                return new ApiCallerResult<ResponseV3<SequenceResponseData>>(TransmitProblem, "Http call error. " + ex.Message);
            }

            using (response)
            {
                try
                {
                    if (!response.IsSuccessStatusCode)
                        return new ApiCallerResult<ResponseV3<SequenceResponseData>>(ResponseProblem, $"Http status {(int)response.StatusCode} {response.ReasonPhrase}");
                    var stream = await response.Content.ReadAsStreamAsync();
                    var options = new JsonSerializerOptions(m_SerializationOptions);
                    options.Converters.Add(new SequenceResponseDataConverter());
                    var data = await new SequenceResponseReader(stream, options, m_CancellationToken).Read();
                    if (data.Data != null)
                    {
                        foreach (var fill in m_Fills)
                            fill(data.Data);
                    }
                    stat.Failed = false;
                    return new ApiCallerResult<ResponseV3<SequenceResponseData>>(Ok, null, data);
                }
                catch (Exception ex)
                {
                    return new ApiCallerResult<ResponseV3<SequenceResponseData>>(ResponseProblem, "Process response failed. " + ex.Message);
                }
            }
        }

        public void Dispose()
        {
            m_RequestStream.Dispose();
        }
    }

    /// <summary>
    /// Base of a service's generated sequence caller: each queued operation (looked up by name in
    /// the service's method info) returns its response object at once, filled when the sequence
    /// has run (ExecuteAsync).
    /// </summary>
    public abstract class ApiCallerAbstractV3SequenceFacade : IDisposable
    {
        readonly string m_ServiceKey;
        readonly ApiCallerV3Sequence m_Caller;
        readonly Dictionary<string, ApiMethodProcessInfo> m_ApiMethodInfo;
        int m_NextId;

        protected ApiCallerAbstractV3SequenceFacade(string serviceKey, ApiCallerV3Sequence caller, Dictionary<string, ApiMethodProcessInfo> apiMethodInfo)
        {
            m_ServiceKey = serviceKey;
            m_Caller = caller;
            m_ApiMethodInfo = apiMethodInfo;
        }

        string Queue<TReq>(string apiMethodName, RequestV3<TReq> request, Action<string, SequenceResponseData> fill)
        {
            if (!m_ApiMethodInfo.TryGetValue(apiMethodName, out var info))
                throw new ArgumentException($"{m_ServiceKey}: unknown api method '{apiMethodName}'.");
            var id = (++m_NextId).ToString();
            m_Caller.AddRequest(id, info.RelativeUri, info.HttpMethod, request, data => fill(id, data));
            return id;
        }

        protected ResponseV3<TResp> GetObject<TReq, TResp>(string apiMethodName, RequestV3<TReq> request) where TResp : IStjSerializable, new()
        {
            var result = new ResponseV3<TResp>();
            Queue(apiMethodName, request, (id, data) =>
            {
                var r = data.GetResponseObject<TResp>(id);
                result.Result = r.Result;
                result.Data = r.Data;
                result.Segmentation = r.Segmentation;
                result.DataSpecification = r.DataSpecification;
            });
            return result;
        }

        protected ResponseV3<IEnumerable<TItem>> GetCollection<TReq, TItem>(string apiMethodName, RequestV3<TReq> request) where TItem : IStjSerializable, new()
        {
            var result = new ResponseV3<IEnumerable<TItem>>();
            Queue(apiMethodName, request, (id, data) =>
            {
                var r = data.GetResponseCollection<TItem>(id);
                result.Result = r.Result;
                result.Data = r.Data;
                result.Segmentation = r.Segmentation;
                result.DataSpecification = r.DataSpecification;
            });
            return result;
        }

        public Task<ApiCallerResult<ResponseV3<SequenceResponseData>>> ExecuteAsync()
        {
            return m_Caller.ExecuteAsync();
        }

        public void Dispose()
        {
            m_Caller.Dispose();
        }
    }
}
