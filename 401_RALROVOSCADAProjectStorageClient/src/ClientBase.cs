/*
 * Sends typed requests to a project storage server as HTTP POSTs and reports problems as
 * ProjectStorageMethodClientResult values; cancellation is the only case it deliberately rethrows.
 * CallAPIMethodAsync wraps the input in a GlobalRequest and serializes it, through an optional
 * caller hook or as JSON. It posts to the base URL joined with "api" and the call name, requires
 * HTTP 200, and deserializes a GlobalResponse, again through an optional hook or as JSON. A
 * statistics record is opened for each call. It starts out failed, is cleared only after a
 * successful parse, and collects byte counts along the way. One HttpClient serves all calls and is
 * released by Dispose.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core.Rest.Utils;
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SCADA.ProjectStorage.Client
{
  /// <summary>
  /// Thrown during response parsing; CallAPIMethodAsync appends its message to the error text it
  /// returns.
  /// </summary>
  public class ProjectStorageClientException : Exception
  {
    public ProjectStorageClientException(string message)
      : base(message)
    { }

    /// <summary>
    /// Formats only when args are given, so a message containing literal braces and no args passes
    /// through unchanged.
    /// </summary>
    public ProjectStorageClientException(string format, params object[] args)
      : base((args == null) || (args.Length == 0) ? format : string.Format(format, args))
    { }
  }


  public class ClientBase : IDisposable
  {
    private const string LogPrefix = "ProjectStorage - ";

    /// <summary>
    /// Service type tag given to the statistics service for each rated call.
    /// </summary>
    const string ServiceTypeForStats = "PS";

    /// <summary>
    /// Both logging fields may stay null; every log call uses ?. so a null factory silently
    /// disables logging.
    /// </summary>
    private Microsoft.Extensions.Logging.ILoggerFactory m_LoggerFactory = null;
    private Microsoft.Extensions.Logging.ILogger m_Logger = null;
    /// <summary>
    /// Used without a null check in CallAPIMethodAsync, so it must be non-null before any call is
    /// made.
    /// </summary>
    private IStatisticsService m_StatisticsService;

    private HttpClient m_HttpClient;
    private AsyncSleep m_TimeBase50ms;
    private AsyncSleep.Sleeper m_Sleeper;

    public readonly string ServerId;
    public readonly string ServerBaseUrl;

    public ClientBase(string serverBaseUrl, string serverId, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, IStatisticsService statisticsService)
    {
      this.ServerId = serverId;
      // The trailing slash is stripped before the URL is stored and later joined with "api" and
      // the call name.
      this.ServerBaseUrl = UriTools.RemoveTrailingSlash(serverBaseUrl);
      this.m_LoggerFactory = loggerFactory;
      if (this.m_LoggerFactory != null)
        this.m_Logger = this.m_LoggerFactory.CreateLogger<ClientBase>();
      m_StatisticsService = statisticsService;

      m_HttpClient = new HttpClient();
      // Responses are buffered whole, including blob responses read as byte arrays, so the buffer
      // limit is raised to int.MaxValue bytes.
      m_HttpClient.MaxResponseContentBufferSize = int.MaxValue;
      m_TimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));
      m_Sleeper = new AsyncSleep.Sleeper();
    }

    /// <summary>
    /// Each serialization hook returns the content (or response) together with its byte count. If a
    /// hook returns a null content or response, the built-in JSON path is used instead.
    /// </summary>
    protected async System.Threading.Tasks.Task<ProjectStorageMethodClientResult<TResp>> CallAPIMethodAsync<TReq, TResp>(
      string callName, TReq input, CommonRequest commonRequest
      , CancellationToken cancellationToken = default(CancellationToken)
      , Func<GlobalRequest<TReq>, Task<Tuple<HttpContent, long>>> doSerializeRequest = null
      , Func<HttpContent, Task<Tuple<GlobalResponse<TResp>, long>>> doDeserializeResponse = null
    )
    {
      using (var stat = m_StatisticsService.RateClientCall(ServiceTypeForStats, ServerId, ServerBaseUrl, callName))
      {
        // Marked failed up front so every early return is counted as a failure; only a
        // successfully parsed response clears it.
        stat.Failed = true;
        try
        {
          // Applies to reference-type inputs; a non-nullable value type never takes this branch.
          if (input == null)
          {
            m_Logger?.LogError("{0}Request object of type {1} cannot be null for calling API.", LogPrefix, typeof(TReq).Name);
            return new ProjectStorageMethodClientResult<TResp>(RemoteMethodResultSource.Client, ProjectStorageResultCode.CommunicationError, "Request cannot be null.");
          }
          string requestUri = UriTools.Join(ServerBaseUrl, "api", callName);
          if (string.IsNullOrWhiteSpace(requestUri))
          {
            m_Logger?.LogError("{0}Server address is empty.", LogPrefix);
            return new ProjectStorageMethodClientResult<TResp>(RemoteMethodResultSource.Client, ProjectStorageResultCode.CommunicationError, "Server address is empty.");
          }
          HttpContent requestContent = null;
          GlobalRequest<TReq> globalRequest;
          try
          {
            globalRequest = new GlobalRequest<TReq>(commonRequest, input);
            if (doSerializeRequest != null)
            {
              // The hook's byte count is recorded; if its content is null, the JSON fallback below
              // overwrites the count.
              var requestSerializaitionResult = await doSerializeRequest(globalRequest);
              requestContent = requestSerializaitionResult.Item1;
              stat.TransmittedBytes = requestSerializaitionResult.Item2;
            }
            if (requestContent == null)
            {
              // Default wire format: indented JSON sent as UTF-8 with media type application/json.
              requestContent = new StringContent(JsonConvert.SerializeObject(globalRequest, Formatting.Indented), Encoding.UTF8, "application/json");
              stat.TransmittedBytes = requestContent.Headers.ContentLength;
            }
          }
          catch (Exception ex)
          {
            m_Logger?.LogError("{0}Request serialization of type {1} failed. {2}", LogPrefix, typeof(TReq).Name, ex.Message);
            return new ProjectStorageMethodClientResult<TResp>(RemoteMethodResultSource.Client, ProjectStorageResultCode.CommunicationError, "Request serialization failed.");
          }
          if (requestContent == null)
          {
            m_Logger?.LogError("{0}Request serialization of type {1} returned empty content.", LogPrefix, typeof(TReq).Name);
            return new ProjectStorageMethodClientResult<TResp>(RemoteMethodResultSource.Client, ProjectStorageResultCode.CommunicationError, "Request serialization returned empty content.");
          }
          var response = null as HttpResponseMessage;
          try
          {
            response = await m_HttpClient.PostAsync(requestUri, requestContent, cancellationToken);
          }
          catch (Exception ex)
          {
            // Cancellation is rethrown as an exception rather than turned into a result, so
            // callers can tell it apart from failures.
            if (ex.IsCanceledException())
              throw new OperationCanceledException("Http Post was cancelled.", ex);

            var couldBeRemoteOperationProcessed = CouldBeRemoteOperationProcessed(ex, out string webStatus);
            // Line breaks are removed so the logged message stays on one line.
            var exMessage = webStatus ?? ex.GetMessages(false).Replace("\r\n", string.Empty);
            m_Logger?.LogError("{0}Http POST request to uri '{1}' failed{2}. {3}", LogPrefix, requestUri, webStatus != null ? $" (Remote operation {(couldBeRemoteOperationProcessed ? "could" : "couldn't")} be processed)" : string.Empty, exMessage);
            return new ProjectStorageMethodClientResult<TResp>(RemoteMethodResultSource.Comm, -92, $"Http POST error. {exMessage}");
          }
          // Disposes both the response and its content once parsing is done, whichever branch
          // returns.
          using (response)
          using (HttpContent responseContent = response.Content)
          {
            // Any status other than 200, including other 2xx codes, returns a Comm result whose
            // ResultCode is the HTTP code; for example, a 404 gives ResultCode 404.
            if (response.StatusCode != HttpStatusCode.OK)
            {
              m_Logger?.LogError("{0}Unexpected http code: {1} ({2}).", LogPrefix, (int)response.StatusCode, response.StatusCode);
              return new ProjectStorageMethodClientResult<TResp>(RemoteMethodResultSource.Comm, (int)response.StatusCode, $"Unexpected http code: " + response.StatusCode);
            }
            GlobalResponse<TResp> globalResponse = null;
            try
            {
              if (doDeserializeResponse != null)
              {
                var deserializationResult = await doDeserializeResponse(responseContent);
                globalResponse = deserializationResult.Item1;
                stat.ReceivedBytes = deserializationResult.Item2;
              }
              if (globalResponse == null)
              {
                // Compares MediaType only, so a charset parameter on the header does not cause a
                // rejection.
                if (responseContent.Headers.ContentType.MediaType != "application/json")
                  throw new ProjectStorageClientException("Unexpected ContentType: '{0}' (expected '{1}').", responseContent.Headers.ContentType.MediaType, "application/json");

                string dataStr = await responseContent.ReadAsStringAsync();
                // Counts bytes only when statistics are enabled and no hook has already set a
                // count. Content-Length is preferred; otherwise the string's character count is
                // used.
                if (stat.Enabled)
                  if (!stat.ReceivedBytes.HasValue)
                    if (!responseContent.Headers.ContentLength.HasValue)
                      stat.ReceivedBytes = dataStr.Length;
                    else
                      stat.ReceivedBytes = responseContent.Headers.ContentLength.Value;
                globalResponse = JsonConvert.DeserializeObject<GlobalResponse<TResp>>(dataStr);
                // A body without a Result part is treated as a parse failure, because the result
                // constructor reads Result.Code.
                if ((globalResponse == null) || (globalResponse.Result == null))
                  throw new ProjectStorageClientException("Result part not found in GlobalResponse.");
              }

              stat.Failed = false;
              return new ProjectStorageMethodClientResult<TResp>(globalResponse);
            }
            catch (Exception ex)
            {
              m_Logger?.LogError("{0}Response deserialization failed. {1}", LogPrefix, ex.Message);
              // Only ProjectStorageClientException messages reach the caller; other exceptions add
              // an empty suffix.
              var exMessage = ex is ProjectStorageClientException ? ((ProjectStorageClientException)ex).Message : string.Empty;
              return new ProjectStorageMethodClientResult<TResp>(RemoteMethodResultSource.Client, ProjectStorageResultCode.CommunicationError, "Response deserialization failed. " + exMessage);
            }
          }
        }
        catch (Exception ex)
        {
          // Cancellation from any step propagates; every other unexpected exception becomes a
          // Client CommunicationError result.
          if (ex.IsCanceledException())
          {
            m_Logger?.LogWarning("{0}Processing API method was cancelled.", LogPrefix);
            throw;
          }
          m_Logger?.LogError("{0}Unexpected exception in CallAPIMethodAsync of request type {1}. {2}", LogPrefix, typeof(TReq).Name, ex.Message);
          return new ProjectStorageMethodClientResult<TResp>(RemoteMethodResultSource.Client, ProjectStorageResultCode.CommunicationError, "Unexpected exception in CallAPIMethodAsync.");
        }
      }
    }

    /// <summary>
    /// Returns false for WebException statuses where the request was refused before or while it was
    /// sent (DNS, connect, send, TLS, trust, protocol, cache or proxy refusal). Returns true for
    /// any other status, and when no WebException is found in the exception.
    /// </summary>
    private bool CouldBeRemoteOperationProcessed(Exception ex, out string webStatus)
    {
      webStatus = null;
      var wex = ex.FindExceptionByType<WebException>();
      if (wex != null)
      {
        var wStatus = wex.Status;
        switch (wex.Status)
        {
          case WebExceptionStatus.ProtocolError:
          case WebExceptionStatus.ProxyNameResolutionFailure:
          case WebExceptionStatus.NameResolutionFailure:
          case WebExceptionStatus.ConnectFailure:
          case WebExceptionStatus.SendFailure:
          case WebExceptionStatus.SecureChannelFailure:
          case WebExceptionStatus.TrustFailure:
          case WebExceptionStatus.CacheEntryNotFound:
          case WebExceptionStatus.RequestProhibitedByCachePolicy:
          case WebExceptionStatus.RequestProhibitedByProxy:
            return false;
        }
      }
      return true;
    }

    #region IDisposable Members

    /// <summary>
    /// Releases only the HttpClient, so no calls may be made after this.
    /// </summary>
    public void Dispose()
    {
      if (m_HttpClient != null)
        m_HttpClient.Dispose();
    }

    #endregion

    /// <summary>
    /// Reads a JSON-plus-blob response fully into memory and lets ClientHelper split it into the
    /// GlobalResponse and a MemoryStream. A wrong media type yields null, while a parse failure
    /// throws ProjectStorageClientException carrying the parser's message.
    /// </summary>
    protected async Task<Tuple<GlobalResponse<TGlobalResponseData>, MemoryStream>> GetGlobalResponseWithFileStream<TGlobalResponseData>(HttpContent responseContent)
    {
      if (responseContent.Headers.ContentType.MediaType != "application/json.and.blob")
      {
        m_Logger?.LogWarning("Unexpected ContentType: '{0}' (expected '{1}').", responseContent.Headers.ContentType.MediaType, "application/json.and.blob");
        return null;
      }
      var responseBytes = await responseContent.ReadAsByteArrayAsync();

      if (!ClientHelper.ParseJsonWithFileStreamResponse<TGlobalResponseData>(responseBytes, out Tuple<GlobalResponse<TGlobalResponseData>, MemoryStream> parsedResponse, out string parseErrorMessage))
        throw new ProjectStorageClientException(parseErrorMessage);
      return parsedResponse;
    }

  }
}
