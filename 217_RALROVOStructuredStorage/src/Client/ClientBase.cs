/*
 * Sends typed request objects to a remote structured storage server as JSON POST calls to
 * "<base>/api/<callName>", and turns almost every outcome into a
 * StructuredStorageMethodClientResult instead of throwing. A cancelled call is the only outcome
 * that is thrown. The request is wrapped in GlobalRequest and the reply is parsed as
 * GlobalResponse. For each call a statistics record is opened and marked failed at the start; only
 * a 200 JSON reply that parses and has a Result part marks it successful. Transport failures are
 * traced back to a WebException, where one exists, to choose the result code and the log text. One
 * HttpClient is created in the constructor, shared by all calls and released in Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.StatServer.Shared;
using RALROVO.StructuredStorage.Shared;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core.Rest.Utils;
using RALROVO.Core.Extensions;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace RALROVO.StructuredStorage.Client
{
    /// <summary>
    /// Holds the server's base URL and id, an optional logger and one reusable HttpClient that
    /// serves every call made through CallAPIMethodAsync.
    /// </summary>
    public class ClientBase : IDisposable
    {
        /// <summary>
        /// Log message prefix for RALROVO.StructuredStorage structured storage client.
        /// </summary>
        private const string LogPrefix = "StructuredStorage - ";

        /// <summary>
        /// Passed as the service type to RateClientCall, so the statistics for these calls are
        /// grouped under this tag.
        /// </summary>
        private const string ServiceTypeForStats = "SS";


        #region class members

        /// <summary>
        /// Reusable instance for making remote calls.
        /// </summary>
        private HttpClient m_HttpClient;

        /// <summary>
        /// Reusable time base.
        /// </summary>
        private AsyncSleep m_TimeBase50ms;

        /// <summary>
        /// Helper structure for reusing instance of the time base.
        /// </summary>
        private AsyncSleep.Sleeper m_Sleeper;

        /// <summary>
        /// Optional. WebSCADA logging facility.
        /// </summary>
        private ILoggerFactory m_LoggerFactory;

        /// <summary>
        /// Stays null when no logger factory is given; every log call uses ?. so logging is
        /// optional.
        /// </summary>
        private ILogger m_Logger;

        /// <summary>
        /// Statistics data service.
        /// </summary>
        private IStatisticsService m_StatisticsService;

        #endregion


        /// <summary>
        /// Used only to label the statistics records for each call.
        /// </summary>
        public readonly string ServerId;
        /// <summary>
        /// Stored without a trailing slash and joined with "api" and the call name to build each
        /// request URI.
        /// </summary>
        public readonly string ServerBaseUrl;

        #region constructor

        public ClientBase(string serverBaseUrl, string serverId, ILoggerFactory loggerFactory, IStatisticsService statisticsService)
        {
            ServerId = serverId;

            // The trailing slash is removed once here, so each call only has to append its path
            // segments.
            ServerBaseUrl = UriTools.RemoveTrailingSlash(serverBaseUrl);

            m_LoggerFactory = loggerFactory;
            m_Logger = m_LoggerFactory?.CreateLogger<ClientBase>();

            m_StatisticsService = statisticsService;

            //
            // Create instance reusable for all requests.
            //
            m_HttpClient = new HttpClient();

            // Lets the client buffer a response body of up to int.MaxValue bytes in memory.
            m_HttpClient.MaxResponseContentBufferSize = int.MaxValue;   // ~ 2 GB

            m_TimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));
            m_Sleeper = new AsyncSleep.Sleeper();          
        }
        #endregion


        /// <summary>
        /// Call general Rest API method.
        /// </summary>
        internal async Task<StructuredStorageMethodClientResult<TResp>> CallAPIMethodAsync<TReq, TResp>(string callName, TReq input, CancellationToken cancellationToken)
        {
            // The using statement disposes the statistics record on every exit path, including the
            // early returns and the rethrown cancellations.
            using var stat = m_StatisticsService.RateClientCall(ServiceTypeForStats, ServerId, ServerBaseUrl, callName);

            // Starts as failed so that every early return and every caught exception is counted as
            // a failure; only the success path below clears it.
            stat.Failed = true;

            try
            {
                // A null request is rejected before any URI is built or anything is serialized.
                // When TReq is a value type, this check never fires.
                if (input == null)
                {
                    m_Logger?.LogError("{0}Request object of type {1} cannot be null for calling StructuredStorage API.", LogPrefix, typeof(TReq).Name);

                    return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClReqContentNull, $"Request cannot be null.");
                }

                //
                // Construct URI of the REST API method.
                //
                string requestUri = UriTools.Join(ServerBaseUrl, "api", callName);
                // Catches the case where joining the base URL, "api" and the call name gives no
                // usable address.
                if (string.IsNullOrWhiteSpace(requestUri))
                {
                    m_Logger?.LogError("{0}Server address is empty.", LogPrefix);
                    return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClReqContentNull, $"Server address is empty.");
                }

                //
                // Serialize request object.
                //
                HttpContent serializedRequest = null;
                try
                {
                    // The input is wrapped in a GlobalRequest whose first argument is null, then
                    // sent as indented UTF-8 JSON with the application/json media type.
                    serializedRequest = new StringContent(JsonConvert.SerializeObject(new GlobalRequest<TReq>(null, input), Formatting.Indented), Encoding.UTF8, "application/json");

                    // StringContent computes the Content-Length from the encoded body, so the
                    // request size is known before sending.
                    stat.TransmittedBytes = serializedRequest.Headers.ContentLength;
                }
                catch (Exception ex)
                {
                    m_Logger?.LogError("{0}Request serialization of type {1} failed. {2}", LogPrefix, typeof(TReq).Name, ex.Message);
                    return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClReqContentNull, $"Request serialization failed.");
                }

                if (serializedRequest == null)
                {
                    m_Logger?.LogError("{0}Request serialization of type {1} returned empty content.", LogPrefix, typeof(TReq).Name);
                    return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClReqContentNull, $"Request serialization returned empty content.");
                }

                //
                // Execute API method through remote call.
                //
                HttpResponseMessage response;

                try
                {
                    // The cancellation token is passed on, so cancelling aborts the send. A
                    // cancellation lands in the catch below.
                    response = await m_HttpClient.PostAsync(requestUri, serializedRequest, cancellationToken);
                }
                catch (Exception ex)
                {
                    // A cancellation is rethrown as OperationCanceledException rather than
                    // returned as a result. The outer catch lets it pass through as well.
                    if (ex.IsCanceledException())
                        throw new OperationCanceledException($"Http Post was cancelled.", ex);

                    var statusResult = GetWebExceptionStatus(ex);

                    // The value only changes the log text. Example: a ConnectFailure status gives
                    // "couldn't"; a status outside the excluded list, or no WebException at all,
                    // gives "could".
                    bool couldBeProcessed = !statusResult.HasValue || CouldBeRemoteOperationProcessed(statusResult.Value);
                    // Uses the status name when a WebException was found. Otherwise it joins the
                    // exception messages and removes CRLF so the log entry stays on one line.
                    string exMessage = statusResult.HasValue ? statusResult.Value.ToString() : ex.GetMessages(false).Replace("\r\n", string.Empty);

                    m_Logger?.LogError("{0}Http POST request to uri '{1}' failed{2}. {3}", LogPrefix, requestUri, statusResult.HasValue ? $" (Remote operation {(couldBeProcessed ? "could" : "couldn't")} be processed)" : string.Empty, exMessage);

                    // The result code is the numeric WebExceptionStatus when one was found, and
                    // -92 otherwise.
                    return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.HttpClient, statusResult.HasValue ? (int)statusResult.Value : -92, $"Http POST error. {exMessage}");
                }

                // Disposing the response and its content on every path, early returns included,
                // releases the connection.
                using (response)
                {
                    using (var responseContent = response.Content)
                    {
                        string extendedError = string.Empty;

                        // Only 200 is accepted, so other success codes such as 204 also return an
                        // HttpClient-sourced result that carries the numeric status.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            m_Logger?.LogError("{0}Unexpected http code: {1} ({2}).", LogPrefix, (int)response.StatusCode, response.StatusCode);

                            return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.HttpClient, (int)response.StatusCode, $"Unexpected http code: {response.StatusCode}");
                        }

                        string expectedMediaType = "application/json";

                        // Only the media type is compared, so a charset parameter such as
                        // "application/json; charset=utf-8" still passes.
                        if (responseContent.Headers.ContentType.MediaType != expectedMediaType)
                        {
                            string message = $"Unexpected ContentType: '{responseContent.Headers.ContentType.MediaType}' (expected '{expectedMediaType}').";
                            m_Logger?.LogError(LogPrefix + message);
                            return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.HttpClient, (int)StructuredStorageResultCode.ClReqContentNull, message);
                        }

                        try
                        {
                            //
                            // Remote call succeeded with 200 OK + some content. 
                            //
                            var responseContentAsString = await responseContent.ReadAsStringAsync();

                            // Records the length of the decoded body string as the received size.
                            stat.ReceivedBytes = responseContentAsString.Length;

                            //
                            // Deserialize response using global object.
                            //
                            GlobalResponse<TResp> response1 = JsonConvert.DeserializeObject<GlobalResponse<TResp>>(responseContentAsString);

                            // A 200 reply whose JSON is empty or has no Result part is still
                            // treated as a failure.
                            if (response1 == null || response1.Result == null)
                            {
                                string message = $"Result part not found in GlobalResponse.";
                                m_Logger?.LogError(LogPrefix + message);
                                return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.HttpClient, (int)StructuredStorageResultCode.ClReqContentNull, message);
                            }

                            var globalCode = response1.Result.Code;

                            // The statistics record is marked successful only when it is enabled.
                            // If no size was recorded, the Content-Length header is used, falling
                            // back to the string length.
                            if (stat.Enabled)
                            {
                                if (stat.ReceivedBytes == null)
                                    stat.ReceivedBytes = responseContent.Headers.ContentLength ?? responseContentAsString.Length;

                                stat.Failed = false;
                            }

                            // The whole GlobalResponse is handed to the result, so the server's
                            // own result part reaches the caller.
                            return new StructuredStorageMethodClientResult<TResp>(response1);
                        }
                        catch (Exception ex)
                        {
                            // Malformed JSON, or JSON that does not fit GlobalResponse<TResp>,
                            // ends up here as a client-sourced result.
                            m_Logger?.LogError("{0}Response deserialization failed. {1}", LogPrefix, ex.Message);
                            return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClReqContentNull, $"Response deserialization failed. " + extendedError);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellations are logged as warnings and rethrown, including the one raised when
                // the POST is cancelled. Any other unexpected exception becomes a client-sourced
                // result.
                if (ex.IsCanceledException())
                {
                    m_Logger?.LogWarning("{0}Processing API method was cancelled.", LogPrefix);
                    throw;
                }

                m_Logger?.LogError("{0}Unexpected exception in CallAPIMethodAsync of request type {1}. {2}", LogPrefix, typeof(TReq).Name, ex.Message);
                return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClReqContentNull, $"Unexpected exception in CallAPIMethodAsync.");
            }
        }

        /// <summary>
        /// Find instance of WebException in exception (or inner exception) chain.
        /// </summary>
        private WebException FindWebException(Exception ex)
        {
            // Walks from the outer exception inward through InnerException and returns the first
            // WebException it meets, or null at the end of the chain.
            for (Exception e = ex; e != null; e = e.InnerException)
                if (e is WebException)
                    return e as WebException;

            return null;
        }
        /// <summary>
        /// Try to find instance of WebException and return its status.
        /// </summary>
        private WebExceptionStatus? GetWebExceptionStatus(Exception ex)
        {
            WebException webException = FindWebException(ex);

            if (webException != null)
                return webException.Status;

            return null;
        }

        /// <summary>
        /// Evaluate whether the problem that occurred in making remote call could be caused by remote side processing the request and encountering problem while sending response back.
        /// </summary>
        /// <param name="status">Web exception status</param>
        private bool CouldBeRemoteOperationProcessed(WebExceptionStatus status)
        {
            // Exclude cases where remote operation couldn't be processed.
            switch (status)
            {
                // Statuses in this group, through the proxy-refused case, mean the request was not
                // taken up for processing by the remote operation, so the method returns false.
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.SendFailure:
                case WebExceptionStatus.ProtocolError:
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure:
                case WebExceptionStatus.ProxyNameResolutionFailure:

                case WebExceptionStatus.CacheEntryNotFound:
                case WebExceptionStatus.RequestProhibitedByCachePolicy:
                case WebExceptionStatus.RequestProhibitedByProxy:
                    return false;

                // Any other status, such as a timeout or a failure while receiving, may have come
                // after the server had already done the work, so the method returns true.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Releases the shared HttpClient. The null check keeps Dispose from failing when there is
        /// no client to release.
        /// </summary>
        public void Dispose()
        {
            if (m_HttpClient != null)
                m_HttpClient.Dispose();
        }
    }
}
