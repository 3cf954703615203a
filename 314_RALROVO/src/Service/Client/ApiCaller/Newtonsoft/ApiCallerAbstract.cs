/*
 * Runs one HTTP call to a service API method as a template: ExecuteAsync builds the request
 * through the derived BuildRequest, sends it through the shared ApiClient and hands the response
 * to the derived ProcessResponseAsync, timing each stage and the whole call. Failures while
 * building, sending or processing are logged and returned as an ApiCallerResult with a CallResult,
 * not thrown. A statistics monitor from the client records bytes, duration and whether the call
 * failed. The request message lives in a field that HttpSendAsync reads, so it must be created and
 * built before sending.
 */
#nullable enable
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Extensions;
using RALROVO.Service.Shared.General.Obsolete;
using Microsoft.Extensions.Logging;

namespace RALROVO.Service.Client.ApiCaller.Newtonsoft
{
    public abstract class ApiCallerAbstract<TResp>
    {
        /// <summary>
        /// Shared client that resolves the request URI, sends the request, rates the call for
        /// statistics and owns the logger every Log method here writes to.
        /// </summary>
        protected ApiClient m_ApiClient;
        protected HttpMethod m_HttpMethod;
        /// <summary>
        /// Collects timings by action title; ExecuteAsync records "Total", "BuildRequest",
        /// "SendRequest" and "ProcessResponse", and FormatDurations reports them.
        /// </summary>
        protected Durations m_Durations;
        protected string m_RelativeUri;
        /// <summary>
        /// Base URI joined with the relative URI, computed once in the constructor and reused for
        /// sending and for error logs.
        /// </summary>
        protected string m_RequestUri;
        protected CancellationToken m_CancellationToken;
        /// <summary>
        /// Null until ExecuteAsync creates it just before BuildRequest; HttpSendAsync sends this
        /// field, not the local request wrapper.
        /// </summary>
        protected HttpRequestMessage? m_RequestMessage;
        
        protected string m_LogPrefix; // Init during construction
        /// <summary>
        /// Optional text appended to the "Done" debug line; OnSuccess drops its last two characters
        /// first, e.g. "a=1, b=2, " is logged as "a=1, b=2".
        /// </summary>
        protected string? m_SuccessInfo;

        /// <summary>
        /// Build request message from the template - http method and relative URI of the service API method. All information will be
        /// stored into the request parameter. 
        /// </summary>
        /// <remarks>
        /// There isn't necessary to dispose automatically stored resources in the request like e.g. a HttpContent etc because all the requests will be disposed due to an owner of the request.
        /// GetStream() method of RequestContentStream returns a stream with no-dispose support to bypass a disposing by an owner - e.g. JsonTextWriter. <br/>
        /// E.g: RequestContentStream.GetStream(new JsonTextWriter(new StreamWriter(request.RequestContent.GetStream()))); hence the writer will be disposed after all
        /// but the request object will survive and the caller can manually dispose the stream by the Dispose() method.
        /// </remarks>
        /// <param name="requestToFill">A request to fill</param>
        protected abstract void BuildRequest(ApiCallerRequest requestToFill);

        /// <summary>
        /// Get task to receive and process a server response. The task runner calls the callback. 
        /// </summary>
        /// <param name="response">An instance presenting the http response</param>
        /// <returns>Received result of the service API method.</returns>
        protected abstract Task<ApiCallerResponse<ApiCallerResult<TResp>>> ProcessResponseAsync(HttpResponseMessage response);
        
        /// <summary>
        /// Captures the call template and precomputes the request URI and log prefix; the service
        /// id appears in brackets only when it is not blank, e.g. "APICall Orders[7]:/items - "
        /// versus "APICall Orders:/items - ".
        /// </summary>
        public ApiCallerAbstract(ApiClient apiClient, HttpMethod httpMethod, string relativeUri, CancellationToken cancellationToken)
        {
            m_ApiClient = apiClient;
            m_HttpMethod = httpMethod;
            m_RelativeUri = relativeUri;
            m_CancellationToken = cancellationToken;
            m_Durations = new Durations();
            m_RequestUri = apiClient.GetFullRequestUri(m_RelativeUri);
            
            
            if (string.IsNullOrWhiteSpace(apiClient.ServiceId))
            {
                m_LogPrefix = $"APICall {apiClient.ServiceShortName}:{relativeUri} - ";    
            }
            else
            {
                m_LogPrefix = $"APICall {apiClient.ServiceShortName}[{apiClient.ServiceId}]:{relativeUri} - ";
            }
        }

        /// <summary>
        /// Timing wrappers over m_Durations: each runs the given work and records how long it took
        /// under actionTitle.
        /// </summary>
        protected virtual async Task<T> DurationRunAsync<T>(string actionTitle, Func<Task<T>> task)
        {
            return await m_Durations.DurationRunAsync<T>(actionTitle, task);
        }
        
        protected virtual void DurationRun(string actionTitle, Action action)
        {
            m_Durations.DurationRun(actionTitle, action);
        }
        
        protected virtual T DurationRun<T>(string actionTitle, Func<T> func)
        {
            return m_Durations.DurationRun<T>(actionTitle, func);
        }
        
        protected virtual string GetDuration(string actionTitle)
        {
            return m_Durations.GetDuration(actionTitle);
        }

        protected virtual string FormatDurations()
        {
            // Returns an empty string unless Debug logging is enabled, which skips formatting the
            // durations when the Done/Failed debug lines would not be written.
            if (!LoggerIsEnabled(LogLevel.Debug))
            {
                return string.Empty;
            }
            
            return $"in {m_Durations.CollectDurationsFormatted("Total")}";
        }
        
        protected virtual void OnStart()
        {
            LogTrace("Begin");
        }

        protected virtual void OnSuccess(ApiCallerResult<TResp> apiCallerResult)
        {
            // The length check keeps Substring in range; a null m_SuccessInfo makes the lifted
            // comparison false, so nothing is trimmed.
            if (m_SuccessInfo?.Length >= 2)
            {
                m_SuccessInfo = m_SuccessInfo.Substring(0, m_SuccessInfo.Length - 2);
            }
            LogDebug("Done {0}{1}", FormatDurations(), m_SuccessInfo ?? string.Empty);
        }

        protected virtual void OnFailure(ApiCallerResult<TResp> apiCallerResult)
        {
            LogDebug("Failed {0}" , FormatDurations());
        }
        
        public virtual async Task<ApiCallerResult<TResp>> ExecuteAsync()
        {
            // The whole pipeline runs inside the "Total" timing, so OnSuccess and OnFailure, which
            // run after it, can report the complete duration.
            var result = await DurationRunAsync<ApiCallerResult<TResp>>("Total", async () =>
            {

                OnStart();
                
                // The monitor is disposed when the lambda exits, after the finally block below has
                // set Duration, so it sees the final Failed, byte and duration values.
                using var stat = m_ApiClient.RateClientCall(m_RelativeUri);
                var startTime = DateTime.UtcNow;
                
                // Starts as failed so every early return or caught exception is counted as a
                // failure; only the processed result further down can clear it.
                stat.Failed = true;
                
                try
                {
                    // Trimming slashes first makes a URI made only of slashes, such as "/", count
                    // as empty too.
                    if (string.IsNullOrWhiteSpace(m_RequestUri.Trim('/')))
                    {
                        LogError("Server address is empty.");
                        return new ApiCallerResult<TResp>(CallResult.RequestProblem, "Server address is empty.");
                    }

                    m_RequestMessage = new HttpRequestMessage(m_HttpMethod, m_RequestUri);
                    var request = new ApiCallerRequest { RequestMessage = m_RequestMessage };

                    // Exceptions from the derived BuildRequest are caught, logged and mapped to
                    // RequestProblem, so nothing is sent for a request that failed to build.
                    var buildRequestResult = DurationRun("BuildRequest", () =>
                    {
                        try
                        {
                            BuildRequest(request);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            LogError(ex, "Build request failed.");
                            return false;
                        }
                    }); 
                    
                    if (!buildRequestResult)
                    {
                        return new ApiCallerResult<TResp>(CallResult.RequestProblem, "Build request failed.");
                    }
                    
                    // The transmitted byte count is read from the request wrapper after building,
                    // not from the HTTP message.
                    stat.TransmittedBytes = request.RequestLength; // See Callee for more ...
                    
                    var sendResult = await DurationRunAsync("SendRequest", async () =>
                    {
                        return await HttpSendAsync();
                    });
                    
                    // Send failures already carry their CallResult and message from HttpSendAsync
                    // and are passed on unchanged.
                    if (!sendResult.CallOk)
                    {
                        return new ApiCallerResult<TResp>(sendResult.CallResult, sendResult.CallMessage);
                    }
                    
                    var processResult = await DurationRunAsync("ProcessResponse", async () =>
                    {
                        try
                        {
                            // Response is non-null here because HttpSendAsync sets it on its only
                            // success path, which is the only way CallOk is true.
                            return await ProcessResponseAsync(sendResult.Response!);
                        }
                        catch (Exception ex)
                        {
                            const string message = "Process response failed.";
                            LogError(ex, message);
                            return new ApiCallerResponse<ApiCallerResult<TResp>>
                            {
                                Result = new ApiCallerResult<TResp>(CallResult.ResponseProblem, message)
                            };
                        }
                        finally
                        {
                            // The response is disposed once processing returns or throws; since it
                            // was sent with ResponseHeadersRead, ProcessResponseAsync must finish
                            // reading the body before it returns.
                            sendResult.Response?.Dispose();
                        }                        
                    }); 
                    
                    // The processed result decides the monitor's final Failed flag; a response
                    // problem still counts as a failure.
                    stat.Failed = !processResult.Result.CallOk;
                    stat.ReceivedBytes = processResult.ResponseLength; // See Callee for more ...
                
                    return processResult.Result;
                }
                catch (Exception ex)
                {
                    // Anything else thrown in the pipeline, such as from URI or send setup,
                    // becomes InternalError, with the request URI added to the log.
                    const string message = "Processing API method call failed unexpectedly.";
                    LogError(ex, "{0}. Uri: '{1}'.", message, m_RequestUri);
                    return new ApiCallerResult<TResp>(CallResult.InternalError, message);
                }
                finally
                {
                    stat.Duration = DateTime.UtcNow - startTime;
                }            
            });
                          
            if (result.CallOk)
            {
                OnSuccess(result);
            }
            else
            {
                OnFailure(result);
            }
            
            return result;
        } 
        
        /// <summary>
        /// A common code for a derived class about calling http method and processing a comon exceptions.
        /// </summary>
        protected async Task<ApiCallerResultBase<HttpResponseMessage>> HttpSendAsync()
        {
            try
            {
                var response = await m_ApiClient.SendAsync(m_RequestMessage!, m_CancellationToken);
                return new ApiCallerResultBase<HttpResponseMessage>(CallResult.Ok, null, response);
            }
            catch (Exception ex)
            {
                // Every failure path below returns TransmitProblem; only the log level and message
                // differ. Cancellations are split by whether the caller's own token requested
                // them.
                if (ex.IsCanceledException())
                {
                    if (m_CancellationToken.IsCancellationRequested)
                    {
                        const string message = "Processing API method call was cancelled by client.";
                        LogWarning(message);
                        return new ApiCallerResultBase<HttpResponseMessage>(CallResult.TransmitProblem, message);
                    }
                    else
                    {
                        const string message = "Processing API method call was cancelled/refused.";
                        LogWarning("{0} {1}", message, ex.GetMessages(false));
                        return new ApiCallerResultBase<HttpResponseMessage>(CallResult.TransmitProblem, message);
                    }
                }
                else
                {
                    // A refused connection found anywhere in the exception chain is logged only as
                    // a warning rather than an error.
                    SocketException? socketException = ex.FindExceptionByType<SocketException>();
                    if (socketException is not null && socketException.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        const string message = "Processing API method call was refused.";
                        LogWarning("{0} {1}", message, ex.GetMessages(false));
                        return new ApiCallerResultBase<HttpResponseMessage>(CallResult.TransmitProblem, message);
                    }

                    // When a WebException is in the chain, its status decides whether the log says
                    // the remote operation could or couldn't have been processed; without one,
                    // nothing is said about it and the exception messages are logged instead.
                    WebExceptionStatus? webExceptionStatus = m_ApiClient.GetWebExceptionStatus(ex); 
                    bool couldBeProcessed = webExceptionStatus is null || m_ApiClient.CouldBeRemoteOperationProcessed(webExceptionStatus.Value);
                    string errMessage = webExceptionStatus?.ToString() ?? ex.GetMessages(false).Replace("\r\n", string.Empty); // Otherwise, we break a log (for example when ServerBaseUri has not ':' after 'http' ...)
                    LogError("Http request call of uri '{0}' failed{1}. {2}",
                        m_RequestUri,
                        webExceptionStatus is null
                            ? string.Empty
                            : $" (Remote operation {(couldBeProcessed ? "could" : "couldn't")} be processed)", errMessage);
                    return new ApiCallerResultBase<HttpResponseMessage>(CallResult.TransmitProblem, $"Http call error. {errMessage}");
                }
            }
        }

        #region Delegated utils
        
        /// <summary>
        /// Each log method prepends m_LogPrefix to the message template and does nothing when the
        /// client has no logger.
        /// </summary>
        public virtual void LogCritical(string? message, params object?[]? args)
        {
            m_ApiClient.m_Logger?.LogCritical(m_LogPrefix + message, args);
        }

        public virtual void LogError(string? message, params object?[]? args)
        {
            m_ApiClient.m_Logger?.LogError(m_LogPrefix + message, args);
        }

        public virtual void LogError(Exception? ex, string? message, params object?[]? args)
        {
            m_ApiClient.m_Logger?.LogError(ex, m_LogPrefix + message, args);
        }

        public virtual void LogWarning(string? message, params object?[]? args)
        {
            m_ApiClient.m_Logger?.LogWarning(m_LogPrefix + message, args);
        }

        public virtual void LogInformation(string? message, params object?[]? args)
        {
            m_ApiClient.m_Logger?.LogInformation(m_LogPrefix + message, args);
        }

        public virtual void LogDebug(string? message, params object?[]? args)
        {
            m_ApiClient.m_Logger?.LogDebug(m_LogPrefix + message, args);
        }

        public virtual void LogTrace(string? message, params object?[]? args)
        {
            m_ApiClient.m_Logger?.LogTrace(m_LogPrefix + message, args);
        }

        public virtual bool LoggerIsEnabled(LogLevel logLevel)
        {
            // False when there is no logger, which also makes FormatDurations return an empty
            // string.
            return m_ApiClient.m_Logger?.IsEnabled(logLevel) ?? false;
        }
        #endregion // Delegated utils
    }
}
