/*
 * Middleware that counts concurrent requests and, when the statistics service reports an enabled
 * client, creates a RatingEnvelope whose finalize callback builds the request's statistics. Before
 * calling the next middleware it stores in HttpContext.Items a rating record, only when statistics
 * are enabled, and a start record holding the concurrency count. RequestLogScope and
 * RequestCallStatisticsFinalizeCallback read these records. Afterwards it disposes the envelope
 * and decrements the count.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Http.Features;
using System;
using Microsoft.Extensions.Options;
using RALROVO.Core.Rest;

namespace RALROVO.StatServer.Shared
{
	public class StatisticsMiddleware
	{
		private readonly RequestDelegate m_Next;
		private object m_Lock;
		private ILoggerFactory m_LoggerFactory;
		private ILogger m_Logger;
		private int m_ConcurrentRequests;

		/// <summary>
		/// Copied from the static field when the instance is constructed, with surrounding slashes
		/// trimmed, so the static must be set before the middleware is built.
		/// </summary>
		private string m_RequestPathBeginningToOmit;
		public static string RequestPathBeginningToOmit = null;

		public StatisticsMiddleware(RequestDelegate next, ILoggerFactory loggerFactory)
		{
			m_Next = next ?? throw new ArgumentNullException(nameof(next));

			m_Lock = new object();
			m_LoggerFactory = loggerFactory;
			m_Logger = m_LoggerFactory?.CreateLogger<StatisticsMiddleware>();

			if (RequestPathBeginningToOmit != null)
				m_RequestPathBeginningToOmit = RequestPathBeginningToOmit.Trim('/');
		}

		public async Task Invoke(HttpContext httpContext, IOptionsSnapshot<StatisticsMiddlewareOptions> options, IActionDescriptorCollectionProvider actionProvider,
			IStatisticsService statisticsService)			
		{
			// The count includes this request, so of two overlapping requests the first sees 1 and
			// the second 2.
			int concurrentRequests = Interlocked.Increment(ref m_ConcurrentRequests);
			RatingEnvelope? ratingEnvelope = null;
			var clientInfo = statisticsService?.GetCurrentClientInfo();
			if (clientInfo != null && clientInfo.Enabled)
			{
				// With omit prefix api and path /api/users/get/, the call name becomes users/get;
				// the prefix match ignores case.
				string callName = httpContext.Request.Path.Value.Trim('/');
				if (m_RequestPathBeginningToOmit != null && callName.StartsWith(m_RequestPathBeginningToOmit, StringComparison.InvariantCultureIgnoreCase))
					callName = callName.Substring(m_RequestPathBeginningToOmit.Length).Trim('/');	

				ratingEnvelope = new RatingEnvelope(
					callName, 
					new RequestCallStatisticsFinalizeCallback(httpContext).FinalizeCall, 
					clientInfo.Client,
					DateTime.UtcNow, 
					clientInfo.InstanceName, 
					clientInfo.DataSource, 
					clientInfo.ContextData
				);

				var rs = new RequestScope_Rating();
				httpContext.Items.Add(typeof(RequestScope_Rating), rs);
			}

			httpContext.Items.Add(typeof(RequestScope_StartInfo), new RequestScope_StartInfo()
			{
				ConcurrentRequests = concurrentRequests
			});

			try
			{
				await m_Next(httpContext);
			}
			finally
			{
				// Both steps sit in finally so they run even when later middleware throws.
				ratingEnvelope?.Dispose();

				int concurrentRequests2 = Interlocked.Decrement(ref m_ConcurrentRequests);
				// Tracing happens only when the count returns to 0, that is, when no request is in
				// flight.
				if (concurrentRequests2 == 0)
					m_Logger?.LogTrace("REQ concur: {0}", concurrentRequests2);
			}
		}
	}
}
