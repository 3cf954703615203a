/*
 * Wraps every request to count concurrent requests. When the statistics service reports an enabled
 * client, it also opens a RatingEnvelope for the call, named by the request path with slashes
 * trimmed and an optional configured prefix removed, with
 * RequestCallStatisticsFinalizeCallback.FinalizeCall as its closing delegate. Start info holding
 * the concurrency count always goes into HttpContext.Items, and an empty rating does too when
 * statistics are enabled, for that callback to read. After the rest of the pipeline runs, a
 * finally block disposes the envelope and decrements the counter.
 */
using RALROVO.Core.Rest;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace RALROVO.StatServer.Shared
{
    public class StatisticsMiddleware
    {
        private readonly RequestDelegate m_Next;
        private object m_Lock;
        private ILoggerFactory m_LoggerFactory;
        private ILogger m_Logger;
        /// <summary>
        /// This is an instance counter, changed only through Interlocked so that parallel requests
        /// see consistent counts.
        /// </summary>
        private int m_ConcurrentRequests = 0;
        private string m_RequestPathBeginningToOmit;
        public StatisticsMiddleware(RequestDelegate next, ILoggerFactory loggerFactory)
        {
            m_Next = next ?? throw new ArgumentNullException(nameof(next));
            m_Lock = new object();
            m_LoggerFactory = loggerFactory;
            m_Logger = m_LoggerFactory?.CreateLogger<StatisticsMiddleware>();
            // The static prefix is copied once, with slashes trimmed, so it can match the trimmed
            // request path.
            if (RequestPathBeginningToOmit != null)
            {
                m_RequestPathBeginningToOmit = RequestPathBeginningToOmit.Trim('/');
            }
        }

        public static string RequestPathBeginningToOmit;

        public async Task Invoke(
            HttpContext httpContext, IOptionsSnapshot<StatisticsMiddlewareOptions> options,
            Microsoft.AspNetCore.Mvc.Infrastructure.IActionDescriptorCollectionProvider actionProvider,
            IStatisticsService statisticsService)
        {
            // The value after incrementing includes this request; for example, it is 3 when two
            // other requests are still running.
            var concurrentRequests = System.Threading.Interlocked.Increment(ref m_ConcurrentRequests);

            RatingEnvelope? rating = null;

            var clientInfo = statisticsService?.GetCurrentClientInfo();
            if (clientInfo != null && clientInfo.Enabled)
            {
                var path = httpContext.Request.Path.Value.Trim('/');
 
                // For example, prefix "/api/" is stored as "api". Path "/api/orders/" trims to
                // "api/orders", loses "api" to become "/orders", and trims again to "orders".
                if (m_RequestPathBeginningToOmit != null && path.StartsWith(m_RequestPathBeginningToOmit, StringComparison.InvariantCultureIgnoreCase))
                {
                    path = path.Substring(m_RequestPathBeginningToOmit.Length).Trim('/');
                }

                rating = new RatingEnvelope(path,
                    new RatingEnvelope.ClosingDelegate(new RequestCallStatisticsFinalizeCallback(httpContext).FinalizeCall),
                    clientInfo.Client,
                    DateTime.UtcNow,
                    clientInfo.InstanceName, clientInfo.DataSource, clientInfo.ContextData);
                // An empty rating is stored so that later code can fill in lengths before
                // FinalizeCall reads them.
                httpContext.Items.Add(typeof(RequestScope_Rating), new RequestScope_Rating());
            }

            httpContext.Items.Add(typeof(RequestScope_StartInfo), new RequestScope_StartInfo
            {
                ConcurrentRequests = concurrentRequests
            });

            try
            {
                await this.m_Next(httpContext);
            }
            finally
            {
                // This block runs even when the pipeline throws, so an opened envelope is disposed
                // and the counter goes back down.
                if (rating.HasValue)
                {
                    rating.Value.Dispose();
                }

                int concur = System.Threading.Interlocked.Decrement(ref m_ConcurrentRequests);
                // Logs at trace level only when the last concurrent request finishes.
                if (concur == 0 && m_Logger != null)
                {
                    m_Logger.LogTrace("REQ concur: {0}", concur);
                }
            }
        }
    }
}
