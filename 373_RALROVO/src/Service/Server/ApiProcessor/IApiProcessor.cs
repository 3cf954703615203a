/*
 * Exposes to request-handling code an API processor's HTTP context, cancellation token and
 * per-request item bag. It also offers scoped logging, creation of response exceptions from result
 * codes or validation problems, and recording of named durations.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Validation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace RALROVO.Service.Server.ApiProcessor
{
	public interface IApiProcessor
	{
		HttpContext HttpContext { get; }
		/// <summary>
		/// Depending on processor options, this is either the request-abort token or the
		/// application-stopping token.
		/// </summary>
		CancellationToken CancellationToken { get; }
		Dictionary<string, object> Items { get; }

		void LogCritical(string message, params object[] args);
		void LogError(string message, params object[] args);
		void LogError(Exception ex, string message, params object[] args);
		void LogWarning(string message, params object[] args);
		void LogInformation(string message, params object[] args);
		void LogDebug(string message, params object[] args);
		void LogTrace(string message, params object[] args);
		bool LogLevelEnabled(LogLevel logLevel);

		/// <summary>
		/// Returns the exception rather than throwing it, so callers write "throw
		/// processor.CreateResponseException(...)".
		/// </summary>
		Exception CreateResponseException(V3BaseResultCode resultCode, string responseMessage, params object[] messageArgs);
		Exception CreateResponseException(Exception ex, V3BaseResultCode resultCode, string responseMessage, params object[] messageArgs);
		Exception CreateResponseValidationException(RalrovoValidationProblems problems);

		/// <summary>
		/// Adds elapsed milliseconds to the running total kept under the given title.
		/// </summary>
		void DurationInc(string actionTitle, long elapsedMilliseconds);
	}
}
