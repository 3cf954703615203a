/*
 * Middleware that, when Trace logging is enabled, logs each request body with the password value
 * masked. It then buffers the response produced by the rest of the pipeline, logs that response,
 * and copies it to the real response stream. When Trace logging is disabled, requests pass
 * straight through.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using RALROVO.Core.BackgroundWorker;
using RALROVO.Core.Ntp;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IO;

namespace RALROVO.Service.Server.Middleware
{
	public class RequestResponseLoggingMiddleware
	{
		private readonly bool m_LogEnabled;
		private readonly ILogger m_Logger;
		private readonly RequestDelegate m_Next;
		private readonly RecyclableMemoryStreamManager m_RecyclableMemoryStreamManager;


		public RequestResponseLoggingMiddleware(RequestDelegate next, ILoggerFactory loggerFactory)
		{
			m_Next = next;
			m_Logger = loggerFactory?.CreateLogger<RequestResponseLoggingMiddleware>();
			// Trace enablement is checked once at construction, so changing the log level later
			// has no effect on this instance.
			m_LogEnabled = m_Logger?.IsEnabled(LogLevel.Trace) ?? false;

			if (m_LogEnabled)
			{
				m_RecyclableMemoryStreamManager = new RecyclableMemoryStreamManager();
			}
		}

		public async Task Invoke(HttpContext context)
		{
			if (m_LogEnabled)
			{

				// The request must be logged before LogResponse, because LogResponse invokes the
				// rest of the pipeline.
				await LogRequest(context);
				await LogResponse(context);
			}
			else
			{
				//logging may be turned off but we need to pass the request through to the api.
				await m_Next(context);
			}
		}

		private async Task LogRequest(HttpContext context)
		{
			// Buffering makes the request body seekable, so it can be read here and read again
			// downstream.
			context.Request.EnableBuffering();

			using var requestStream = m_RecyclableMemoryStreamManager.GetStream();
			await context.Request.Body.CopyToAsync(requestStream);

			requestStream.Seek(0, SeekOrigin.Begin);
			string requestBody;
			using (StreamReader sr = new StreamReader(requestStream))
			{
				requestBody = sr.ReadToEnd();
			}

			string traceWithoutColons = context.TraceIdentifier?.Replace(":", "");

			requestBody = HidePropertyValue(requestBody, "password");

			m_Logger.LogTrace($"REQ[{traceWithoutColons},{context.Request.Path}]: Request body\r\n{requestBody}");

			// Rewinding the request body lets later handlers read it from the start.
			context.Request.Body.Position = 0;
		}

		private async Task LogResponse(HttpContext context)
		{
			var originalResponseBodyReference = context.Response.Body;

			using var responseBody = m_RecyclableMemoryStreamManager.GetStream();

			// Handlers write into the memory stream so the output can be read before it is sent.
			context.Response.Body = responseBody;

			try
			{
				await m_Next(context);
			}
			finally
			{
				// The original stream is restored even on exceptions; in that case the buffered
				// output is not copied to the client, and the exception propagates.
				context.Response.Body = originalResponseBodyReference;
			}

			responseBody.Seek(0, SeekOrigin.Begin);
			var responseBodyText = await new StreamReader(responseBody).ReadToEndAsync();

			responseBody.Seek(0, SeekOrigin.Begin);

			string traceWithoutColons = context.TraceIdentifier?.Replace(":", "");

			m_Logger.LogTrace($"REQ[{traceWithoutColons},{context.Request.Path}]: Response body\r\n{responseBodyText}");

			// Rewinding the buffer before this copy is required; otherwise nothing would reach the
			// client.
			await responseBody.CopyToAsync(originalResponseBodyReference);
		}

		/// <summary>
		/// Masks only the first occurrence of the property, removing the value's quotes. For
		/// example, {"password":"abc"} becomes {"password":HIDDEN}.
		/// </summary>
		private string HidePropertyValue(string request, string property)
		{
			if (request != null)
			{
				string searchPattern = '"' + property + '"';

				var propertyIndex = request.IndexOf(searchPattern);

				if (propertyIndex >= 0)
				{
					var propertyBeginIndex = request.IndexOf("\"", propertyIndex + searchPattern.Length);
					if (propertyBeginIndex >= 0)
					{
						var endIndex = request.IndexOf("\"", propertyBeginIndex + 1);
						if (endIndex >= 0)
						{
							request = request.Substring(0, propertyBeginIndex) + "HIDDEN" + request.Substring(endIndex + 1);
						}
					}
				}
			}

			return request;
		}
	}
}
