/*
 * Sends orchestrator API calls as JSON POST requests and turns almost every outcome into an
 * OrchestratorMethodClientResult rather than an exception; cancellation is the exception and is
 * rethrown. Derived classes call CallAPIMethodAsync with a call name and a request object. The
 * request is wrapped with the common request data, serialized, and posted under the base URL's api
 * path. The JSON reply is unpacked from its GlobalResponse envelope. Each call runs inside a
 * statistics monitor that records bytes and stays marked failed unless the reply parses. Transport
 * errors are traced through the exception chain to a WebException status, which becomes the result
 * code.
 */
#pragma warning disable 1591



namespace RALROVO.SCADA.Orchestrator.Client
{
    using System;

    using System.Net;
    using System.Net.Http;

    using System.Threading;
    using System.Threading.Tasks;

    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Logging.Abstractions;

    using Newtonsoft.Json;

    using RALROVO.Core.Extensions;
    using RALROVO.Core.Multithreading;
    using RALROVO.Core.Rest.RemoteData;
    using RALROVO.Core.Rest.Utils;


    using RALROVO.StatServer.Shared;

    using RALROVO.SCADA.Orchestrator.Shared;

    public class ClientBase: IDisposable
    {

        #region Private members

        /// <summary>
        /// Prepended to every log message written by this class.
        /// </summary>
        private const string LogPrefix = "Orchestrator - ";
        /// <summary>
        /// Service type passed to RateClientCall, together with ServerId, ServerBaseUrl and the
        /// call name, for each call.
        /// </summary>
        private const string ServiceTypeForStats = "Orch";

        /// <summary>
        /// One HttpClient is shared by all calls of this instance and released in Dispose.
        /// </summary>
        private HttpClient m_HttpClient;

        private AsyncSleep m_TimeBase50ms;
        private AsyncSleep.Sleeper m_Sleeper;

        /// <summary>
        /// Logging is optional: a null factory leaves m_Logger null, and every log call goes
        /// through ?. so nothing is written.
        /// </summary>
        private ILoggerFactory m_LoggerFactory;
        private ILogger m_Logger;

        /// <summary>
        /// CallAPIMethodAsync uses this service without a null check, so a service must be supplied
        /// here or through InitializeStatisticsService before the first call.
        /// </summary>
        private IStatisticsService m_StatisticsService;


        #endregion

        #region Public properties and methods

        public readonly string ServerId;
        public readonly string ServerBaseUrl;

        public ClientBase(string serverBaseUrl, ILoggerFactory loggerFactory, IStatisticsService statisticsService)
        {
            ServerId = null;
            // The base URL is stored without its trailing slash; each request URI is later built
            // from it plus the "api" segment and the call name.
            ServerBaseUrl = UriTools.RemoveTrailingSlash(serverBaseUrl);

            m_LoggerFactory = loggerFactory;
            m_Logger = m_LoggerFactory?.CreateLogger<ClientBase>();

            m_StatisticsService = statisticsService;

            m_HttpClient = new HttpClient();
            // Lifts the response buffering limit to the largest value the property accepts.
            m_HttpClient.MaxResponseContentBufferSize = int.MaxValue;

            m_TimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));
            m_Sleeper = new AsyncSleep.Sleeper();

        }

        /// <summary>
        /// Replaces the statistics service given to the constructor; later calls rate through the
        /// new one.
        /// </summary>
        public void InitializeStatisticsService(IStatisticsService statisticsService)
        {
            m_StatisticsService = statisticsService;
        }


        /// <summary>
        /// Returns a Client result for bad input or serialization errors, a Comm result for
        /// transport, HTTP status, media type or envelope errors, and a Server result built from
        /// the reply envelope on success. The response type TResp must match the Data part of the
        /// server's GlobalResponse.
        /// </summary>
        protected async Task<OrchestratorMethodClientResult<TResp>> CallAPIMethodAsync<TReq, TResp>(string callName, TReq input, 
            CommonRequest commonRequest, CancellationToken cancellationToken)
        {
            using (IStatisticsMonitor stat = m_StatisticsService.RateClientCall(ServiceTypeForStats, ServerId, ServerBaseUrl, callName) )
            {
                // The call counts as failed until a reply has been fully parsed, so every early
                // return below is recorded as a failure.
                stat.Failed = true;

                try
                {
                    // A null request is rejected before any network traffic.
                    if (input == null)
                    {
                        m_Logger?.LogError("{0}Request object of type {1} cannot be null for calling API.", LogPrefix, typeof(TReq).Name);

                        return new OrchestratorMethodClientResult<TResp>(RemoteMethodResultSource.Client, OrchestratorResultCode.Failed,
                            "Request cannot be null.");
                    }

                    string requestUri = UriTools.Join(ServerBaseUrl, "api", callName);
                    if (string.IsNullOrWhiteSpace(requestUri))
                    {
                        m_Logger?.LogError("{0}Server address is empty.", LogPrefix);

                        return new OrchestratorMethodClientResult<TResp>(RemoteMethodResultSource.Client, OrchestratorResultCode.Failed, 
                            "Server address is empty.");
                    }


                    HttpContent content = null;
                    try
                    {
                        // The input is wrapped with commonRequest in a GlobalRequest envelope and
                        // sent as indented UTF-8 JSON.
                        content = new StringContent(
                            JsonConvert.SerializeObject(
                                new GlobalRequest<TReq>(commonRequest, input), Newtonsoft.Json.Formatting.Indented),
                            System.Text.Encoding.UTF8, "application/json");

                        // The sent size comes from the content's Content-Length header.
                        stat.TransmittedBytes = content.Headers.ContentLength;
                    }
                    catch (Exception ex)
                    {

                        m_Logger?.LogError("{0}Request serialization of type {1} failed. {2}", LogPrefix, typeof(TReq).Name, ex.Message);

                        return new OrchestratorMethodClientResult<TResp>(RemoteMethodResultSource.Client, OrchestratorResultCode.Failed, 
                            "Request serialization failed.");
                    }

                    if (content == null)
                    {
                        m_Logger?.LogError("{0}Request serialization of type {1} returned empty content.", LogPrefix, typeof(TReq).Name);

                        return new OrchestratorMethodClientResult<TResp>(RemoteMethodResultSource.Client, OrchestratorResultCode.Failed, 
                            "Request serialization returned empty content.");
                    }


                    HttpResponseMessage response = null;
                    try
                    {
                        response = await m_HttpClient.PostAsync(requestUri, content, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        // Cancellation is rethrown as OperationCanceledException and reaches the
                        // outer handler, where the extension's cancellation check decides whether
                        // it is rethrown again.
                        if (ex.IsCanceledException())
                        {
                            throw new OperationCanceledException("Http Post was cancelled.", ex);
                        }

                        // When a WebException is found in the chain, its status is both the error
                        // text and the result code; otherwise the combined exception messages,
                        // with CRLFs removed, are used. For example, ConnectFailure logs "Remote
                        // operation couldn't be processed" and returns
                        // (int)WebExceptionStatus.ConnectFailure as a Comm result.
                        WebExceptionStatus? webExceptionStatus = GetWebExceptionStatus(ex);
                        bool couldBeProcessed = webExceptionStatus != null ? CouldBeRemoteOperationProcessed(webExceptionStatus.Value) : true;
                        string errorDesc = webExceptionStatus != null ? webExceptionStatus.Value.ToString() : ex.GetMessages(false).Replace("\r\n", string.Empty);

                        m_Logger?.LogError("{0}Http POST request to uri '{1}' failed{2}. {3}", LogPrefix, requestUri, 
                            webExceptionStatus != null ? $" (Remote operation {(couldBeProcessed ? "could": "couldn't")} be processed)" : string.Empty, errorDesc);


                        return new OrchestratorMethodClientResult<TResp>(RemoteMethodResultSource.Comm, webExceptionStatus != null ? (int)webExceptionStatus : -92, 
                            $"Http POST error. {errorDesc}");
                    }


                    // The response and its content are disposed on every path out of this block.
                    using (response)
                    {
                        using (HttpContent responseContent = response.Content)
                        {
                            string extendedError = string.Empty;

                            // Only 200 is accepted; any other status, including other 2xx codes,
                            // is returned as a Comm result whose code is the HTTP status, e.g.
                            // 404.
                            if (response.StatusCode != HttpStatusCode.OK)
                            {
                                m_Logger?.LogError("{0}Unexpected http code: {1} ({2}).", LogPrefix, (int)response.StatusCode, response.StatusCode);

                                return new OrchestratorMethodClientResult<TResp>(RemoteMethodResultSource.Comm, (int)response.StatusCode,
                                    $"Unexpected http code: {response.StatusCode}");
                            }

                            // MediaType excludes parameters, so "application/json; charset=utf-8"
                            // passes this exact comparison.
                            string expectedMediaType = "application/json";
                            if (responseContent.Headers.ContentType.MediaType != expectedMediaType)
                            {
                                string error = $"{LogPrefix}Unexpected ContentType: '{ responseContent.Headers.ContentType.MediaType}' (expected '{expectedMediaType}').";

                                m_Logger?.LogError(error);
                                return new OrchestratorMethodClientResult<TResp>(RemoteMethodResultSource.Comm, 2, error);
                            }



                            try
                            {
                                string responseString = await responseContent.ReadAsStringAsync();
                                if (stat.Enabled && stat.TransmittedBytes == null)
                                {
                                    // The received size is taken from Content-Length, falling back
                                    // to the length of the decoded string.
                                    stat.ReceivedBytes = responseContent.Headers.ContentLength ?? responseString.Length;
                                }


                                GlobalResponse<TResp> jsonResponseObject = JsonConvert.DeserializeObject<GlobalResponse<TResp>>(responseString);
                                // A reply without its Result part cannot be mapped to a result
                                // code, so it is a Comm failure even when Data is present.
                                if (jsonResponseObject == null || jsonResponseObject.Result == null)
                                {
                                    string error = $"Result part not found in GlobalResponse.";
                                    m_Logger?.LogError($"{LogPrefix}{error}");
                                    return new OrchestratorMethodClientResult<TResp>(RemoteMethodResultSource.Comm, 2, error);
                                }


                                // Only this path clears the failure flag, before returning the
                                // server's own result. Its code may itself report an error.
                                stat.Failed = false;
                                return new OrchestratorMethodClientResult<TResp>(jsonResponseObject);
                            }
                            catch (Exception ex)
                            {
                                m_Logger?.LogError("{0}Response deserialization failed. {1}", LogPrefix, ex.Message);

                                return new OrchestratorMethodClientResult<TResp>(RemoteMethodResultSource.Client, OrchestratorResultCode.Failed,
                                    $"Response deserialization failed. {extendedError}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex.IsCanceledException())
                    {
                        m_Logger?.LogWarning("{0}Processing API method was cancelled.", LogPrefix);
                        throw;
                    }
                    else
                    {
                        m_Logger?.LogError("{0}Unexpected exception in CallAPIMethodAsync of request type {1}. {2}", LogPrefix, typeof(TReq).Name, ex.Message);

                        return new OrchestratorMethodClientResult<TResp>(RemoteMethodResultSource.Client, OrchestratorResultCode.Failed, 
                            "Unexpected exception in CallAPIMethodAsync.");
                    }
                }
            }
        }


        /// <summary>
        /// Walks the InnerException chain from the outermost exception inward and returns the first
        /// WebException. For example, an HttpRequestException wrapping a WebException yields the
        /// inner one.
        /// </summary>
        private WebException FindWebException(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is WebException)
                {
                    return e as WebException;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns null when no WebException is found in the chain.
        /// </summary>
        private WebExceptionStatus? GetWebExceptionStatus(Exception ex)
        {
            WebException webException = FindWebException(ex);
            return webException != null ? webException.Status : null as WebExceptionStatus?;
        }
        /// <summary>
        /// Returns false for the ten statuses listed below and true for any other status, such as
        /// Timeout or ReceiveFailure. The result is only used in the log text.
        /// </summary>
        private bool CouldBeRemoteOperationProcessed(WebExceptionStatus status)
        {
            switch (status)
            {
                case WebExceptionStatus.NameResolutionFailure:          //Remote name could not be resolved (may be temporarily)
                case WebExceptionStatus.ConnectFailure:                 //Connection failure (for example server is down)
                case WebExceptionStatus.SendFailure:                    //Send failure (for example connection error)
                case WebExceptionStatus.ProtocolError:                  //Response received from the server was complete but indicated a protocol-level error. 
                                                                        //For example, an HTTP protocol error such as 401 Access Denied would use this status.
                case WebExceptionStatus.TrustFailure:                   //A server certificate could not be validated.
                case WebExceptionStatus.SecureChannelFailure:           //An error occurred while establishing a connection using SSL.
                case WebExceptionStatus.ProxyNameResolutionFailure:     //The name resolver service could not resolve the proxy host name.
                case WebExceptionStatus.CacheEntryNotFound:             //The specified cache entry was not found.
                case WebExceptionStatus.RequestProhibitedByCachePolicy: //The request was not permitted by the cache policy
                case WebExceptionStatus.RequestProhibitedByProxy:       //The request was not permitted by the proxy
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes only the HttpClient; calls made after Dispose use a disposed client.
        /// </summary>
        public void Dispose()
        {
            if (m_HttpClient != null)
            {
                m_HttpClient.Dispose();
            }
        }
        #endregion
    }


}
