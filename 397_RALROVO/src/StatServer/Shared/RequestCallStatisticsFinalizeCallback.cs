/*
 * Turns one finished API call into statistics entries appended to the call's message. FinalizeCall
 * reads the start info and rating objects that the middleware placed in HttpContext.Items. It adds
 * request count, rate, maximum and average duration entries, both globally and per call name. It
 * adds received and transmitted kilobyte entries when the lengths are known, and concurrency
 * entries when start info exists. It then appends the messages collected in StatMessagesScope
 * during the request and returns a text summary of the lengths and the client IP.
 */
using RALROVO.Core.Rest;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.StatServer.Shared
{
	/// <summary>
	/// Holds only the request's HttpContext; the middleware passes this struct's FinalizeCall as
	/// the envelope's closing delegate.
	/// </summary>
	public struct RequestCallStatisticsFinalizeCallback
	{
		private const string ApiCallPrefix = "/apiCall/";
		private const string CorePrefix = "/core/";

		internal const string ServerMonitoringRequestsTotalCountPath = ApiCallPrefix + "requestsTotalCount";
		internal const string ServerMonitoringRequestsPerMinuteRatePath = ApiCallPrefix + "requestsPerMinute";
		internal const string ServerMonitoringMaxRequestTimeRatePath = ApiCallPrefix + "maxRequestTime";
        internal const string ServerMonitoringAverageRequestTimeRatePath = ApiCallPrefix + "averageRequestTime";
        internal const string ServerMonitoringBytesReceivedPerMinuteRatePath = ApiCallPrefix + "kilobytesReceivedPerMinute";
        internal const string ServerMonitoringBytesReceivedTotalCountPath = ApiCallPrefix + "kilobytesReceivedTotalCount";
        internal const string ServerMonitoringBytesTransmittedPerMinuteRatePath = ApiCallPrefix + "kilobytesTransmittedPerMinute";
        internal const string ServerMonitoringBytesTransmittedTotalCountPath = ApiCallPrefix + "kilobytesTransmittedTotalCount";

        internal const string CoreMonitoringConcurrentRequestCountAveragePath = CorePrefix + "averageConcurrentRequests";
        internal const string CoreMonitoringConcurrentRequestCountMaxPath = CorePrefix + "maxConcurrentRequests";

        private HttpContext m_HttpContext;

        public RequestCallStatisticsFinalizeCallback(HttpContext httpContext)
        {
            m_HttpContext = httpContext;
        }

		/// <summary>
		/// Returns null when the stream is null or its Length getter throws, so callers can fall
		/// back to another source with ??.
		/// </summary>
		private static long? TryGetStreamLength(Stream stream) 
		{
			try
			{
				return stream?.Length;
			}
			catch
			{
				return null;		// This is to avoid NotSupportedException or NullReferenceException for streams that are not implementing 'Length' property
			}
		}

        public string FinalizeCall(RatingEnvelope envelope)
        {
			// Items lookups use the type as the key, matching how the middleware stores these
			// objects; a missing or differently typed entry gives null.
			var startInfo = m_HttpContext.Items.TryGetValue(typeof(RALROVO.Core.Rest.RequestScope_StartInfo), out var objStartInfo) ? objStartInfo as RALROVO.Core.Rest.RequestScope_StartInfo : null;
			var rating = m_HttpContext.Items.TryGetValue(typeof(RALROVO.Core.Rest.RequestScope_Rating), out var objRating) ? objRating as RALROVO.Core.Rest.RequestScope_Rating : null;

            // A missing rating is replaced by an empty one, so the later checks see null lengths
            // and skip the byte metrics.
            rating = rating ?? new RALROVO.Core.Rest.RequestScope_Rating();

            // The first non-null source wins, in this order: a length already set on the rating,
            // then the body stream length, then the Content-Length header.
            rating.RequestLength = rating.RequestLength ?? TryGetStreamLength(m_HttpContext?.Request?.Body) ?? m_HttpContext?.Request?.ContentLength;

            var messageData = envelope.Message.MessageData;
			// Per-call paths are the global path plus "_/" and the call name; for example, call
			// name orders gives /apiCall/requestsTotalCount_/orders.
			var path = "_/" + envelope.CallName;
            // The duration in milliseconds feeds both the maximum and the average request time
            // entries.
            var metric = envelope.Duration.TotalMilliseconds;
            {
                // Create metrics
                messageData.Add(new MessageData(ServerMonitoringRequestsTotalCountPath, 1, MessageOperation.INCREMENT, Units.req.ToString()));
                // Each metric is added twice, once globally and once per call, so totals and
                // per-call breakdowns stay in step.
                messageData.Add(new MessageData(ServerMonitoringRequestsTotalCountPath + path, 1, MessageOperation.INCREMENT, Units.req.ToString()));

                messageData.Add(new MessageData(ServerMonitoringRequestsPerMinuteRatePath, 1, MessageOperation.RATE, Units.req.ToString()));
                messageData.Add(new MessageData(ServerMonitoringRequestsPerMinuteRatePath + path, 1, MessageOperation.RATE, Units.req.ToString()));

                messageData.Add(new MessageData(ServerMonitoringMaxRequestTimeRatePath, metric, MessageOperation.RATE_MAX, Units.ms.ToString()));
                messageData.Add(new MessageData(ServerMonitoringMaxRequestTimeRatePath + path, metric, MessageOperation.RATE_MAX, Units.ms.ToString()));

                messageData.Add(new MessageData(ServerMonitoringAverageRequestTimeRatePath, metric, MessageOperation.RATE_AVERAGE, Units.ms.ToString()));
                messageData.Add(new MessageData(ServerMonitoringAverageRequestTimeRatePath + path, metric, MessageOperation.RATE_AVERAGE, Units.ms.ToString()));


				if (rating.RequestLength != null)
				{
					// Bytes are divided by 1000, not 1024; for example, 2500 bytes gives 2.5 kB.
					var kilobytesReceived = (double)(rating.RequestLength.Value / 1000.0);

					messageData.Add(new MessageData(ServerMonitoringBytesReceivedPerMinuteRatePath, kilobytesReceived, MessageOperation.RATE, Units.kB.ToString()));
					messageData.Add(new MessageData(ServerMonitoringBytesReceivedPerMinuteRatePath + path, kilobytesReceived, MessageOperation.RATE, Units.kB.ToString()));

					messageData.Add(new MessageData(ServerMonitoringBytesReceivedTotalCountPath, kilobytesReceived, MessageOperation.INCREMENT, Units.kB.ToString()));
					messageData.Add(new MessageData(ServerMonitoringBytesReceivedTotalCountPath + path, kilobytesReceived, MessageOperation.INCREMENT, Units.kB.ToString()));
				}
				// This method never sets ResponseLength, so these entries appear only if other
				// code filled it on the rating stored in Items.
				if (rating.ResponseLength != null)
				{
					var kilobytesTransmitted = (double)(rating.ResponseLength.Value / 1000.0);

					messageData.Add(new MessageData(ServerMonitoringBytesTransmittedPerMinuteRatePath, kilobytesTransmitted, MessageOperation.RATE, Units.kB.ToString()));
					messageData.Add(new MessageData(ServerMonitoringBytesTransmittedPerMinuteRatePath + path, kilobytesTransmitted, MessageOperation.RATE, Units.kB.ToString()));

					messageData.Add(new MessageData(ServerMonitoringBytesTransmittedTotalCountPath, kilobytesTransmitted, MessageOperation.INCREMENT, Units.kB.ToString()));
					messageData.Add(new MessageData(ServerMonitoringBytesTransmittedTotalCountPath + path, kilobytesTransmitted, MessageOperation.INCREMENT, Units.kB.ToString()));
				}
				if (startInfo != null)
				{
                    // Concurrency is the count taken when the request started, reported as both an
                    // average and a maximum with no unit.
                    messageData.Add(new MessageData(CoreMonitoringConcurrentRequestCountAveragePath, (double)startInfo.ConcurrentRequests, MessageOperation.RATE_AVERAGE, null));
                    messageData.Add(new MessageData(CoreMonitoringConcurrentRequestCountMaxPath, (double)startInfo.ConcurrentRequests, MessageOperation.RATE_MAX, null));
                }
            }

            // Handle message in the message scope gathered during request lifetime
            {
                // Scope messages are appended after the built-in entries; a request that never
                // added any gets null here and is skipped.
                var scopeMessageDataList = StatMessagesScope.GetFromScope(m_HttpContext);
                if (scopeMessageDataList != null)
                {
                    messageData.AddRange(scopeMessageDataList);
                }
            }

            var addRemoteAddress = m_HttpContext.Features.Get<IHttpConnectionFeature>()?.RemoteIpAddress?.ToString();
            // A missing length or client address is shown as N/A.
            return $"RequestLength: {(rating.RequestLength.HasValue ? rating.RequestLength.Value.ToString() : "N/A")}, ResponseLength: {(rating.ResponseLength.HasValue ? rating.ResponseLength.Value.ToString() : "N/A")}, ClientIP: {addRemoteAddress ?? "N/A"}";
        }
	}
}
