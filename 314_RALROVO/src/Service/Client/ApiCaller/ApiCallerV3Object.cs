/*
 * Sends one JSON POST of a V3 request to the service and turns every outcome into an
 * ApiCallerResult. ExecuteAsync moves through stages: address check, request build, send, then
 * status and body read. A stage that fails returns a result tagged with that stage's CallResult
 * and a message instead of throwing. ApiCallerResult reads the server's ResultV3 out of a
 * ResponseV3 by reflection. BuildResultV3 maps client-side failures to ByClient codes, so callers
 * handle a single result shape.
 */
#nullable enable
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Service.Client.ApiCaller.Newtonsoft;
using RALROVO.Service.Shared.Rest.V3;
using static RALROVO.Service.Client.ApiCaller.Newtonsoft.CallResult;

namespace RALROVO.Service.Client.ApiCaller
{
    // The System.Text.Json form of the V3 api caller that the service clients (SCADA 014, DS3 264,
    // domain 350) name: the same call stages and results as the Newtonsoft form beside it, over the
    // RALROVO.Service.Shared.Rest.V3 request and response types.

    /// <summary>
    /// The outcome of one call: the client-side stage (CallResult, from the base) and, for a
    /// ResponseV3, the result code the server sent.
    /// </summary>
    public class ApiCallerResult<T> : ApiCallerResultBase<T>
    {
        /// <summary>
        /// True only when a ResponseV3 arrived and its Result code is Ok. Any client-side failure
        /// leaves ResultCode null and this false.
        /// </summary>
        public readonly bool ResultOk;
        public readonly V3BaseResultCode? ResultCode;

        protected readonly ResultV3? m_ReceivedResultV3;

        public ApiCallerResult(CallResult callResult, string? callMessage, T? response = default)
            : base(callResult, callMessage, response)
        {
            // Reflection is used because T is generic here: only a non-null ResponseV3<> has its
            // Result read, and for any other T, ResultCode stays null. Example: for T =
            // ResponseV3<X> whose Result.Code is Ok, ResultOk becomes true.
            Type type = typeof(T);
            if (response is not null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ResponseV3<>))
            {
                m_ReceivedResultV3 = type.GetProperty(nameof(ResponseV3<object>.Result))?.GetValue(response) as ResultV3;
                ResultCode = (V3BaseResultCode?)m_ReceivedResultV3?.Code;
            }
            ResultOk = ResultCode == V3BaseResultCode.Ok;
        }

        public ResultV3 BuildResultV3(string? context)
        {
            // An Ok stage with no received ResultV3, such as a body that deserialised to null,
            // still becomes a response problem. Stages other than the four known ones become
            // InternalError, with the stage name in the message.
            ResultV3? result = CallResult switch
            {
                Ok => m_ReceivedResultV3 ?? new ResultV3(V3BaseResultCode.ByClient_ResponseProblem, CallMessage),
                RequestProblem => new ResultV3(V3BaseResultCode.ByClient_RequestProblem, CallMessage),
                TransmitProblem => new ResultV3(V3BaseResultCode.ByClient_TransmitProblem, CallMessage),
                ResponseProblem => new ResultV3(V3BaseResultCode.ByClient_ResponseProblem, CallMessage),
                _ => new ResultV3(V3BaseResultCode.ByClient_InternalError, $"{CallResult}: {CallMessage}")
            };
            // The context is set on every path, including the server's own ResultV3, which is the
            // stored object itself and is changed in place.
            result.InnerResultContext = context;
            return result;
        }
    }

    /// <summary>
    /// Posts one RequestV3 as JSON to a route of the service and reads one ResponseV3 back.
    /// </summary>
    public class ApiCallerV3Object<TReq, TResp>
    {
        protected readonly ApiClient m_ApiClient;
        protected readonly string m_RelativeUri;
        protected readonly RequestV3<TReq> m_Request;
        protected readonly JsonSerializerOptions m_SerializationOptions;
        protected readonly CancellationToken m_CancellationToken;

        public ApiCallerV3Object(ApiClient apiClient, string relativeUri, RequestV3<TReq> request, JsonSerializerOptions serializationOptions, CancellationToken cancellationToken)
        {
            m_ApiClient = apiClient;
            m_RelativeUri = relativeUri;
            m_Request = request;
            m_SerializationOptions = serializationOptions;
            m_CancellationToken = cancellationToken;
        }

        public async Task<ApiCallerResult<ResponseV3<TResp>>> ExecuteAsync()
        {
            // The stat is marked failed first and cleared only after the body deserialises, so
            // every early return leaves it failed.
            using var stat = m_ApiClient.RateClientCall(m_RelativeUri);
            stat.Failed = true;
            var requestUri = m_ApiClient.GetFullRequestUri(m_RelativeUri);
            // An address made only of slashes or whitespace counts as empty.
            if (string.IsNullOrWhiteSpace(requestUri.Trim('/')))
                return new ApiCallerResult<ResponseV3<TResp>>(RequestProblem, "Server address is empty.");

            HttpRequestMessage message;
            try
            {
                // Serialisation errors are reported as RequestProblem before anything is sent.
                var body = JsonSerializer.SerializeToUtf8Bytes(m_Request, m_SerializationOptions);
                message = new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = new ByteArrayContent(body) };
                message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
                stat.TransmittedBytes = body.Length;
            }
            catch (Exception ex)
            {
                return new ApiCallerResult<ResponseV3<TResp>>(RequestProblem, "Build request failed. " + ex.Message);
            }

            HttpResponseMessage response;
            try
            {
                // Any exception from sending, including cancellation that throws, is reported as
                // TransmitProblem.
                response = await m_ApiClient.SendAsync(message, m_CancellationToken);
            }
            catch (Exception ex)
            {
                return new ApiCallerResult<ResponseV3<TResp>>(TransmitProblem, "Http call error. " + ex.Message);
            }

            using (response)
            {
                try
                {
                    // A non-success status is returned before the body is read, for example "Http
                    // status 500 Internal Server Error".
                    if (!response.IsSuccessStatusCode)
                        return new ApiCallerResult<ResponseV3<TResp>>(ResponseProblem, $"Http status {(int)response.StatusCode} {response.ReasonPhrase}");
                    var bytes = await response.Content.ReadAsByteArrayAsync();
                    stat.ReceivedBytes = bytes.Length;
                    // Malformed JSON lands in the catch as ResponseProblem. A literal null body
                    // gives null data, which is still returned as Ok here and becomes a response
                    // problem in BuildResultV3.
                    var data = JsonSerializer.Deserialize<ResponseV3<TResp>>(bytes, m_SerializationOptions);
                    stat.Failed = false;
                    return new ApiCallerResult<ResponseV3<TResp>>(Ok, null, data);
                }
                catch (Exception ex)
                {
                    return new ApiCallerResult<ResponseV3<TResp>>(ResponseProblem, "Process response failed. " + ex.Message);
                }
            }
        }
    }
}
