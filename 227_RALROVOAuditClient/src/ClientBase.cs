/*
 * Sends audit API calls to the server as JSON POST requests and turns every outcome into an
 * AuditMethodClientResult instead of throwing. Subclasses call CallAPIMethodAsync with a call name
 * and request. The request is wrapped in a GlobalRequest that carries this client's SourceType and
 * SourceId and is posted to "{base}/api/{callName}". The reply must be HTTP 200 with an
 * application/json body holding a GlobalResponse. Each call is timed through the statistics
 * service and logged under LogPrefix. The HttpClient is shared by all calls and released by
 * Dispose.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core.Rest.Utils;
using RALROVO.StatServer.Shared;
using RALROVO.Audit.Shared;


namespace RALROVO.Audit.Client
{
	public class ClientBase : IDisposable
	{
		protected const string LogPrefix = "AUDIT - ";

		private const string ServiceTypeForStats = "Audit";

		// Dependencies
		private HttpClient m_HttpClient;
		private ILoggerFactory m_LoggerFactory;
		private ILogger m_Logger;
		private IStatisticsService m_StatisticsService;

		// Local properties
		private bool m_Disposed;

		// Public properties
		public readonly string SourceType;
		public readonly string SourceId;													// Unique client ID
		public readonly string AuditServerBaseUrl;											// Base URL of Audit Server



		#region Constructor, Dispose

		/// <summary>
		/// A null loggerFactory leaves m_Logger null, and logging is then skipped through the ?.
		/// calls. statisticsService is dereferenced on every call without a check, so calls need a
		/// non-null one.
		/// </summary>
		public ClientBase(string auditServerBaseUrl, string sourceType, string sourceId, ILoggerFactory loggerFactory, IStatisticsService statisticsService)
		{
			SourceType = sourceType;
			SourceId = sourceId;
			// Trailing slash removed so UriTools.Join does not produce a doubled separator when
			// appending "api" and the call name.
			AuditServerBaseUrl = UriTools.RemoveTrailingSlash(auditServerBaseUrl);

			// Dependencies
			m_LoggerFactory = loggerFactory;
			m_Logger = loggerFactory?.CreateLogger<ClientBase>();
			m_StatisticsService = statisticsService;

			// Local objects
			m_HttpClient = new HttpClient();
			// Lets the client buffer response bodies of up to Int32.MaxValue bytes.
			m_HttpClient.MaxResponseContentBufferSize = Int32.MaxValue;
		}

		#endregion


		#region CallAPIMethod

		/// <summary>
		/// Result source tells where a failure arose. Client means a local check, serialization,
		/// deserialization, timeout or unexpected exception, and local checks use code 2. Comm
		/// means a transport or HTTP-level failure. Server means a parsed GlobalResponse, whose own
		/// code may still report an error. When canLogNow is false the logger is replaced by null,
		/// so nothing is logged.
		/// </summary>
		protected async Task<AuditMethodClientResult<TResp>> CallAPIMethodAsync<TReq, TResp>(string callName, TReq input, CancellationToken cancellationToken, bool canLogNow)
		{
			using (IStatisticsMonitor stat = m_StatisticsService.RateClientCall(ServiceTypeForStats, SourceId, AuditServerBaseUrl, callName))
			{
				// Marked failed up front so every early return counts as a failed call; only a
				// fully parsed response clears it.
				stat.Failed = true;

				try
				{
					if (input == null)
					{
						(canLogNow ? m_Logger : null)?.LogError("{0}Request object of type {1} cannot be null for calling API.", LogPrefix, typeof(TReq).Name);
						return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Client, 2, "Request cannot be null.");
					}

					string requestUri = UriTools.Join(AuditServerBaseUrl, "api", callName);

					if (String.IsNullOrWhiteSpace(requestUri))
					{
						(canLogNow ? m_Logger : null)?.LogError("{0}Server address is empty.", LogPrefix);
						return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Client, 2, "Server address is empty.");
					}

					#region Serialize request content. Create StringContent (ready to send) with JSON content type declared

					HttpContent requestContent = null;

					try
					{
						// The payload is the caller's input plus a CommonRequest identifying this
						// client, serialized as indented JSON with a UTF-8 encoding.
						requestContent = new StringContent(JsonConvert.SerializeObject(new GlobalRequest<TReq>(new CommonRequest { SourceType = SourceType, SourceId = SourceId }, input), Formatting.Indented), Encoding.UTF8, "application/json");
						stat.TransmittedBytes = requestContent.Headers.ContentLength;
					}
					catch (Exception ex)
					{
						(canLogNow ? m_Logger : null)?.LogError("{0}Request serialization of type {1} failed. {2}", LogPrefix, typeof(TReq).Name, ex.Message);
						return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Client, 2, "Request serialization failed.");
					}

					if (requestContent == null)
					{
						(canLogNow ? m_Logger : null)?.LogError("{0}Request serialization of type {1} returned empty content.", LogPrefix, typeof(TReq).Name);
						return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Client, 2, "Request serialization returned empty content.");
					}

					#endregion


					#region Make POST call to Audit server

					HttpResponseMessage response = null;

					try
					{
						response = await m_HttpClient.PostAsync(requestUri, requestContent, cancellationToken);
					}
					catch (Exception ex)
					{
						// Cancellation is rethrown rather than returned, so the outer catch
						// reports it as ClientTimeout.
						if (ex.IsCanceledException())
							throw new OperationCanceledException("Http Post exceeded timeout.", ex);

						// Looks through the InnerException chain for a WebException. With none
						// found the result code becomes -92, and the message then ends with an
						// empty status.
						WebExceptionStatus? statusCode = GetWebExceptionStatus(ex);
						// Used only for the log text. No status found means "could".
						bool couldOperationBeProcessed = !statusCode.HasValue || CouldBeRemoteOperationProcessed(statusCode.Value);

						(canLogNow ? m_Logger : null)?.LogError("{0}Http POST request to uri '{1}' failed. {2}. Remote operation {3} be processed.", LogPrefix, requestUri, statusCode.HasValue ? statusCode.Value.ToString() : ex.Message, couldOperationBeProcessed ? "could" : "couldn't");
						return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Comm, statusCode.HasValue ? (int)statusCode.Value : -92, $"Http POST error. {statusCode}");
					}

					#endregion


					#region Check result and Deserialize from outer content (JSON format) to GlobalResponse

					using (response)
						using (HttpContent responseContent = response.Content)
						{
							string extendedError = string.Empty;

							// Any status other than 200, including other 2xx codes, is a Comm
							// failure whose result code is the numeric HTTP status, for example
							// 503.
							if (response.StatusCode != HttpStatusCode.OK)
							{
								(canLogNow ? m_Logger : null)?.LogError("{0}Unexpected http code: {1} ({2}).", LogPrefix, (int)response.StatusCode, response.StatusCode);
								return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Comm, (int)response.StatusCode, "Unexpected http code: " + response.StatusCode.ToString());
							}

							string expectedResponseContentType = "application/json";

							if (responseContent.Headers.ContentType.MediaType != expectedResponseContentType)
							{
								string msg = $"Unexpected ContentType: '{responseContent.Headers.ContentType.MediaType}' (expected '{expectedResponseContentType}').";
								(canLogNow ? m_Logger : null)?.LogError(LogPrefix + msg);
								return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Comm, AuditResultCode.ErrorUnexpected, msg);
							}

							try
							{
								var content = await responseContent.ReadAsStringAsync();
								stat.ReceivedBytes = content.Length;

								GlobalResponse<TResp> globalResponse = JsonConvert.DeserializeObject<GlobalResponse<TResp>>(content);

								// Valid JSON without a Result part still cannot yield a server
								// result, because the Server constructor reads Result.Code.
								if (globalResponse == null || globalResponse.Result == null)
								{
									string msg = "Result part not found in GlobalResponse.";
									(canLogNow ? m_Logger : null)?.LogError(LogPrefix + msg);
									return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Comm, AuditResultCode.ErrorUnexpected, msg);
								}

								if (stat.Enabled)
								{
									if (stat.ReceivedBytes == null)
										if (responseContent.Headers.ContentLength == null)
											stat.ReceivedBytes = content.Length;
										else
											stat.ReceivedBytes = responseContent.Headers.ContentLength.Value;

									stat.Failed = false;
								}

								// Only this path produces a Server-sourced result, and its audit
								// code is cast from the server's numeric code.
								return new AuditMethodClientResult<TResp>(globalResponse);

							}
							catch (Exception ex)
							{
								(canLogNow ? m_Logger : null)?.LogError("{0}Response deserialization failed for API method '{1}'. {2}", LogPrefix, callName, ex.Message);
								return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Client, AuditResultCode.ErrorUnexpected, "Response deserialization failed. " + extendedError);
							}
						}

					#endregion
				}
				catch (Exception ex)
				{
					// Catches the OperationCanceledException rethrown after a cancelled POST, as
					// well as cancellation raised while reading the body.
					if (ex.IsCanceledException())
					{
						(canLogNow ? m_Logger : null)?.LogWarning("{0}API method '{1}' has exceeded timeout.", LogPrefix, callName);
						return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Client, AuditResultCode.ClientTimeout, "Processing API method has exceeded timeout.");
					}

					(canLogNow ? m_Logger : null)?.LogError("{0}Unexpected exception in API method '{1}'. {2}", LogPrefix, callName, ex.Message);
					return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Client, AuditResultCode.ErrorUnexpected, "Unexpected exception in CallAPIMethodAsync.");
				}
			}
		}

		#endregion


		#region Web exception status

		/// <summary>
		/// Walks from the outermost exception inward and returns the first WebException, or null if
		/// the chain has none.
		/// </summary>
		private WebException FindWebException(Exception ex)
		{
			Exception exOuter = ex;

			while (exOuter != null)
			{
				if (exOuter is WebException)
					return exOuter as WebException;

				exOuter = exOuter.InnerException;
			}

			return null;
		}

		private WebExceptionStatus? GetWebExceptionStatus(Exception ex)
		{
			WebException webEx = FindWebException(ex);

			if (webEx != null)
				return webEx.Status;

			return null;
		}

		/// <summary>
		/// The listed statuses are treated as the request not having been processed by the server.
		/// Every other status, including ones not listed, is treated as possibly processed.
		/// </summary>
		private bool CouldBeRemoteOperationProcessed(WebExceptionStatus status)
		{
			switch (status)
			{
				case WebExceptionStatus.ProtocolError:
				case WebExceptionStatus.ProxyNameResolutionFailure:
				case WebExceptionStatus.NameResolutionFailure:
				case WebExceptionStatus.SendFailure:
				case WebExceptionStatus.ConnectFailure:
				case WebExceptionStatus.TrustFailure:
				case WebExceptionStatus.SecureChannelFailure:
				case WebExceptionStatus.CacheEntryNotFound:
				case WebExceptionStatus.RequestProhibitedByCachePolicy:
				case WebExceptionStatus.RequestProhibitedByProxy:
					return false;
			}

			return true;
		}

		#endregion


		#region IDispose implementation

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// m_Disposed makes repeated calls do nothing. The HttpClient is released only when
		/// disposing is true.
		/// </summary>
		public virtual void Dispose(bool disposing)
		{
			if (!m_Disposed)
			{
				if (disposing)
				{
					if (m_HttpClient != null)
						m_HttpClient.Dispose();
				}

				m_Disposed = true;
			}
		}

		#endregion
	}
}
