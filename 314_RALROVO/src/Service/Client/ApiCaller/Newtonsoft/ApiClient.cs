/*
 * Wraps one HttpClient bound to a service base URI; ApiCallerAbstract uses it to build request
 * URIs, send requests, rate calls for statistics, log, and classify transport errors.
 * ApiClientSettings supplies the service names, the base URI, an optional existing HttpClient, a
 * logger factory and a statistics service. An HttpClient is created here when none is supplied.
 */
#nullable enable
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.ClientAccess;
using RALROVO.Core.Rest.Utils;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;

namespace RALROVO.Service.Client.ApiCaller.Newtonsoft
{
    public class ApiClientSettings
    {
        public string ServiceId;                 // It can be null only if there is no need to log server API traffic
        public string ServiceShortName;
        public string ServiceLongName;
        public string ServiceBaseUri;
        public HttpClient? CustomHttpClient;
        public bool DisposeCustomHttpClient; // When the custom http client is NOT owned by an object, is there any need to dispose it? (.NET Core 3.1 => false)
        public ILoggerFactory? LoggerFactory;
        public IStatisticsService? StatisticsService;
    }
    
    public class ApiClient
        : IDisposable, IApiClientStatus
    {
        public readonly string ServiceId;
        public readonly string ServerBaseUri;
        public readonly string ServiceShortName;
        public readonly string ServiceLongName;
        /// <summary>
        /// Logger named after the service short name; null when no logger factory was given, which
        /// the log helpers in ApiCallerAbstract allow for.
        /// </summary>
        public readonly ILogger? m_Logger;
        protected readonly bool m_DisposeCustomHttpClient;
        protected readonly HttpClient m_HttpClient;
        protected readonly ILoggerFactory? m_LoggerFactory;
        protected readonly IStatisticsService? m_StatisticsService;
                
        public ApiClient(ApiClientSettings settings)
        {
            ServiceShortName = settings.ServiceShortName;
            ServiceLongName = settings.ServiceLongName;
            ServiceId = settings.ServiceId;
            ServerBaseUri = UriTools.RemoveTrailingSlash(settings.ServiceBaseUri); // Just safely to avoid the leading '//' after joining ...
            m_LoggerFactory = settings.LoggerFactory;
            m_Logger = m_LoggerFactory?.CreateLogger(settings.ServiceShortName);
            m_StatisticsService = settings.StatisticsService;
            m_DisposeCustomHttpClient = settings.DisposeCustomHttpClient;
            if (settings.CustomHttpClient is not null)
            {
                m_HttpClient = settings.CustomHttpClient;
            }
            else
            {
                m_HttpClient = new HttpClient();
            }
            // Runs for supplied and created clients alike; as a virtual call from the constructor,
            // a derived override runs before the derived constructor body, so it may rely only on
            // base state.
            ModifyHttpClient();
        }
        
        protected virtual void ModifyHttpClient()
        {
            m_HttpClient.MaxResponseContentBufferSize = int.MaxValue;
        }
        
        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // ResponseHeadersRead completes once the headers arrive and leaves the body to be
            // streamed; the caller owns the returned response and must dispose it.
            return await m_HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        }

        public string GetFullRequestUri(string relativeRequestUri)
        {
            return UriTools.Join(ServerBaseUri,relativeRequestUri);
        }

        public IStatisticsMonitor RateClientCall(string relativeUri)
        {
            return m_StatisticsService.RateClientCall(ServiceShortName, ServiceId, ServerBaseUri, relativeUri);            
        }

        /// <summary>
        /// Walks the InnerException chain and returns the first WebException, e.g. the inner one
        /// when an HttpRequestException wraps it, or null when there is none.
        /// </summary>
        public WebException? FindWebException(Exception ex)
        {
            System.Exception? e = ex;
            while (e is not null)
            {
                if (e is WebException we)
                {
                    return we;
                }
                e = e.InnerException;
            }
            return null;
        }

        public WebExceptionStatus? GetWebExceptionStatus(Exception ex)
        {
            var webException = FindWebException(ex);
            return webException?.Status;
        }

        /// <summary>
        /// Returns false for the listed statuses and true for every other one, e.g. ConnectFailure
        /// gives false and Timeout gives true; the answer only changes the wording of the error log
        /// in ApiCallerAbstract.
        /// </summary>
        public bool CouldBeRemoteOperationProcessed(WebExceptionStatus status)
        {
            switch (status)
            {
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.SendFailure:
                case WebExceptionStatus.ProtocolError: // 403
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure:
                case WebExceptionStatus.ProxyNameResolutionFailure:
                case WebExceptionStatus.CacheEntryNotFound:
                case WebExceptionStatus.RequestProhibitedByCachePolicy:
                case WebExceptionStatus.RequestProhibitedByProxy:
                    return false;
            }
            return true;
        }
        
        #region IDisposable Support 
        public void Dispose()
        {
            Dispose(true); // release native resources if there are any
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The HttpClient is disposed only when DisposeCustomHttpClient is set, whether it
                // was supplied or created in the constructor.
                if(m_DisposeCustomHttpClient && m_HttpClient is not null)
                    m_HttpClient.Dispose();
            }
        }
        #endregion // IDisposable Support         

        /// <summary>
        /// IApiClientStatus
        /// </summary>
        /// <inheritdoc cref="IApiClientStatus.IsApplicationSettingsOk"/>
        public bool IsApplicationSettingsOk()
        {
            // Settings count as valid when the base URI parses as an absolute Uri; the Uri(string)
            // constructor throws on relative, malformed or null text, which is logged and reported
            // as false.
            try
            {
                new Uri(ServerBaseUri);
                return true;
            }
            catch (Exception ex)
            {
                m_Logger?.LogError("Parse server base uri failed " + ex.GetMessages(true));
                return false;
            }
        }
    }
}
