/*
 * Produces the statistics for one finished request. FinalizeCall reads the rating and start
 * records that StatisticsMiddleware placed in HttpContext.Items. It appends counters, per-minute
 * rates, maxima and averages to the envelope's message data, each once as a global metric and once
 * as a per-call metric suffixed with the call name. It then adds concurrency figures and any
 * messages collected through StatMessagesScope, and returns a summary of request length, response
 * length and client IP.
 */
using RALROVO.Core.Rest;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.StatServer.Shared
{
	public struct RequestCallStatisticsFinalizeCallback
	{
		/// <summary>
		/// The two prefixes separate per-call API metrics from core-level metrics.
		/// </summary>
		const string ApiCallPrefix = "/apiCall/";
		const string CorePrefix = "/core/";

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
		/// Returns null for a null or non-seekable stream, or when reading Length throws, so the
		/// caller can fall back to the Content-Length header.
		/// </summary>
		private static long? TryGetStreamLength(Stream stream)
		{
			if (stream == null || !stream.CanSeek)
				return default;

			try
			{
				return stream?.Length;
			}
			catch (Exception)
			{
				return default;
			}
		}

		public string FinalizeCall(RatingEnvelope envelope)
		{
			var startInfo = m_HttpContext.Items.TryGetValue(typeof(RequestScope_StartInfo), out var o) ? o as RequestScope_StartInfo : null;
			var rs = m_HttpContext.Items.TryGetValue(typeof(RequestScope_Rating), out object rsObj) ? rsObj as RequestScope_Rating : null;

			rs = rs ?? new RequestScope_Rating();
			// A length already on the record wins over the body stream length, which wins over
			// Content-Length; a missing record is replaced by a fresh one so this line never reads
			// through null.
			rs.RequestLength = rs.RequestLength ?? TryGetStreamLength(m_HttpContext?.Request?.Body) ?? m_HttpContext?.Request?.ContentLength;
			
			// calculate RalrovoMonitoring messages
			var msgData = envelope.Message.MessageData;
			// For call name users/get the per-call total path is
			// /apiCall/requestsTotalCount_/users/get.
			var suffix = "_/" + envelope.CallName;
			var duration = envelope.Duration.TotalMilliseconds;

			// Each metric is added twice, once global and once per call, so both views get the
			// same value.
			msgData.Add(new MessageData(ServerMonitoringRequestsTotalCountPath,
				1, MessageOperation.Increment, Units.None.ToString()));
			msgData.Add(new MessageData(ServerMonitoringRequestsTotalCountPath + suffix,
				1, MessageOperation.Increment, Units.None.ToString()));

			msgData.Add(new MessageData(ServerMonitoringRequestsPerMinuteRatePath,
				1, MessageOperation.Rate_PerMinute, Units.None.ToString()));
			msgData.Add(new MessageData(ServerMonitoringRequestsPerMinuteRatePath + suffix,
				1, MessageOperation.Rate_PerMinute, Units.None.ToString()));

			msgData.Add(new MessageData(ServerMonitoringMaxRequestTimeRatePath,
				duration, MessageOperation.Maximum, Units.Milliseconds.ToString()));
			msgData.Add(new MessageData(ServerMonitoringMaxRequestTimeRatePath + suffix,
				duration, MessageOperation.Maximum, Units.Milliseconds.ToString()));

			msgData.Add(new MessageData(ServerMonitoringAverageRequestTimeRatePath,
				duration, MessageOperation.Average, Units.Milliseconds.ToString()));
			msgData.Add(new MessageData(ServerMonitoringAverageRequestTimeRatePath + suffix,
				duration, MessageOperation.Average, Units.Milliseconds.ToString()));


			if (rs.RequestLength != null)
			{
				// Byte counts are divided by 1000, so 2500 bytes is reported as 2.5 in the
				// KiloBytes unit.
				var len = (double)rs.RequestLength.Value / 1000;
				msgData.Add(new MessageData(ServerMonitoringBytesReceivedPerMinuteRatePath,
					len, MessageOperation.Rate_PerMinute, Units.KiloBytes.ToString()));
				msgData.Add(new MessageData(ServerMonitoringBytesReceivedPerMinuteRatePath + suffix,
					len, MessageOperation.Rate_PerMinute, Units.KiloBytes.ToString()));

				msgData.Add(new MessageData(ServerMonitoringBytesReceivedTotalCountPath,
					len, MessageOperation.Increment, Units.KiloBytes.ToString()));
				msgData.Add(new MessageData(ServerMonitoringBytesReceivedTotalCountPath + suffix,
					len, MessageOperation.Increment, Units.KiloBytes.ToString()));
			}

			// These metrics are added only when the rating record already carries a response
			// length.
			if (rs.ResponseLength != null)
			{
				var len = (double)rs.ResponseLength.Value / 1000;
				msgData.Add(new MessageData(ServerMonitoringBytesTransmittedPerMinuteRatePath,
					len, MessageOperation.Rate_PerMinute, Units.KiloBytes.ToString()));
				msgData.Add(new MessageData(ServerMonitoringBytesTransmittedPerMinuteRatePath + suffix,
					len, MessageOperation.Rate_PerMinute, Units.KiloBytes.ToString()));

				msgData.Add(new MessageData(ServerMonitoringBytesTransmittedTotalCountPath,
					len, MessageOperation.Increment, Units.KiloBytes.ToString()));
				msgData.Add(new MessageData(ServerMonitoringBytesTransmittedTotalCountPath + suffix,
					len, MessageOperation.Increment, Units.KiloBytes.ToString()));
			}

			// calculate CoreMonitoring messages
			if (startInfo != null)
			{
				// The value is the concurrency count taken when this request entered the
				// middleware; it feeds both an average and a maximum and carries no unit.
				msgData.Add(new MessageData(CoreMonitoringConcurrentRequestCountAveragePath,
					startInfo.ConcurrentRequests, MessageOperation.Average, null));
				msgData.Add(new MessageData(CoreMonitoringConcurrentRequestCountMaxPath,
					startInfo.ConcurrentRequests, MessageOperation.Maximum, null));
			}

			// add any manually added messages
			var messagesFromScope = StatMessagesScope.GetFromScope(m_HttpContext);
			// Messages added during the request through StatMessagesScope.AddToScope come after
			// the built-in ones.
			if (messagesFromScope != null)
				msgData.AddRange(messagesFromScope);

			var remoteIp = m_HttpContext.Features.Get<IHttpConnectionFeature>()?.RemoteIpAddress?.ToString();
			// With 2500 request bytes, no response length and no connection feature this reads
			// "RequestLength: 2500, ResponseLength: N/A, ClientIP: N/A".
			string limiterMessage = $"RequestLength: {(rs.RequestLength != null ? rs.RequestLength.Value.ToString() : "N/A")}, " +
				$"ResponseLength: {(rs.ResponseLength != null ? rs.ResponseLength.Value.ToString() : "N/A")}, ClientIP: {remoteIp ?? "N/A"}";
			return limiterMessage;
		}
	}
}
