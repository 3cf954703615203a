/*
 * Sends typed requests to a remote structured-storage service as JSON HTTP POSTs and turns most
 * outcomes into a StructuredStorageMethodClientResult rather than an exception, rethrowing only
 * cancellation. Each call goes through CallAPIMethodAsync, which wraps the input in a
 * GlobalRequest, posts it, checks the status code and media type, and unwraps the GlobalResponse.
 * A statistics monitor surrounds every call, records sent and received sizes, and stays marked
 * failed unless the response yields a Result part. Transport failures are classified by searching
 * the exception chain for a WebException, whose status sets the result code and the log's note on
 * whether the server might still have processed the request. One HttpClient is created per
 * instance and released in Dispose.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

using RALROVO.Core.Extensions;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core.Rest.Utils;

using RALROVO.StatServer.Shared;

using RALROVO.StructuredStorage.Shared;

using RALROVO.Core2.Rest;
using RALROVO.Core2.Rest.Utils;

namespace RALROVO.StructuredStorage.Client
{
	public class ClientBase : IDisposable
	{
		private const String LogPrefix = "StructuredStorage - ";
		/// <summary>
		/// Service type tag handed to RateClientCall so these calls are grouped under one service
		/// in the statistics.
		/// </summary>
		private const String ServiceTypeForStats = "SS";

		private HttpClient m_HttpClient;
		private AsyncSleep m_TimeBase50ms;
		private AsyncSleep.Sleeper m_Sleeper;
		private ILoggerFactory m_LoggerFactory;
		private ILogger m_Logger;
		private IStatisticsService m_StatisticsService;

		public readonly String ServerId;
		public readonly String ServerBaseUrl;


		//constructor
		//===========
		public ClientBase(String serverBaseUrl, String serverId, ILoggerFactory loggerFactory, IStatisticsService statisticsService, Int32 timeoutInMiliseconds = 30000)
		{
			ServerId = serverId;
			// Stored without a trailing slash before CallAPIMethodAsync joins it with the "api"
			// segment and the call name.
			ServerBaseUrl = UriTools.RemoveTrailingSlash(serverBaseUrl);
			m_LoggerFactory = loggerFactory;
			// The logger factory is optional: a null factory leaves m_Logger null, and every log
			// call below is then skipped through the null-conditional operator.
			m_Logger = m_LoggerFactory?.CreateLogger<ClientBase>();
			m_StatisticsService = statisticsService;

			m_HttpClient = new HttpClient();
			// Defaults to 30000 ms and covers the whole request, from sending until the response
			// has been read.
			m_HttpClient.Timeout = TimeSpan.FromMilliseconds(timeoutInMiliseconds);
			// Raises the buffer limit so large responses read whole by ReadAsStringAsync are not
			// rejected for size.
			m_HttpClient.MaxResponseContentBufferSize = Int32.MaxValue; //~2 GB

			m_TimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));
			m_Sleeper = new AsyncSleep.Sleeper();
		}


		//Internals
		//=========
		internal async Task<StructuredStorageMethodClientResult<TResp>> CallAPIMethodAsync<TReq, TResp>(String callName, TReq input, CancellationToken cancellationToken)
		{
			// The monitor is disposed on every exit path, including the early returns and the
			// rethrown cancellation, so each call is counted once.
			using (IStatisticsMonitor monitor = m_StatisticsService.RateClientCall(ServiceTypeForStats, ServerId, ServerBaseUrl, callName))
			{
				// Starting as failed means each early return below counts as a failure; only the
				// successful deserialization path clears the flag.
				monitor.Failed = true; //assume call as failed, unless switch says otherwise
				try
				{
					// A null input is rejected before any network traffic and reported as a
					// client-side error.
					if (input == null)
					{
						m_Logger?.LogError("{0}Request object of type {1} cannot be null for calling StructuredStorage API.", LogPrefix, typeof(TReq).Name);
						return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClientCodeError, $"Request cannot be null.");
					}

					// The endpoint is the base URL followed by "api" and the call name, so
					// callName must match the server's route.
					String uri = UriTools.Join(ServerBaseUrl, "api", callName);
					if (String.IsNullOrWhiteSpace(uri))
					{
						m_Logger?.LogError("{0}Server address is empty.", LogPrefix);
						return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClientCodeError, "Server address is empty.");
					}

					//create request
					//--------------
					HttpContent requestContent = null;
					HttpResponseMessage responseMessage = null;
					try
					{
						String requestContentString;
						try
						{
							CommonRequest commonRequest = null;
							// The common part of the envelope is sent as null; only the caller's
							// input travels as payload.
							GlobalRequest<TReq> globalRequest = new GlobalRequest<TReq>(commonRequest, input);
							requestContentString = NewtonsoftHelper.SerializeToString(globalRequest, null);
							requestContent = new StringContent(requestContentString, System.Text.Encoding.UTF8, "application/json");

							// The length is taken from the serialized content headers before
							// sending and stays null if none is available.
							monitor.TransmittedBytes = requestContent.Headers.ContentLength ?? (Int64?)null;
						}
						catch (Exception ex)
						{
							m_Logger?.LogError("{0}Request serialization of type {1} failed. {2}", LogPrefix, typeof(TReq).Name, ex.Message);
							return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClientCodeError, "Request serialization failed.");
						}

						if (requestContent == null)
						{
							m_Logger?.LogError("{0}Request serialization of type {1} returned empty content.", LogPrefix, typeof(TReq).Name);
							return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClientCodeError, "Request serialization returned empty content.");
						}


						//send http post request
						//----------------------
						try
						{
							responseMessage = await m_HttpClient.PostAsync(uri, requestContent, cancellationToken);
						}
						catch (Exception ex)
						{
							// Cancellation becomes an OperationCanceledException, which reaches
							// the outer catch and is rethrown there instead of turning into a
							// result.
							if (ex.IsCanceledException())
							{
								throw new OperationCanceledException("Http Post was cancelled.", ex);
							}

							WebExceptionStatus? webExceptionStatus = GetWebExceptionStatus(ex);
							// With no WebException in the chain the status is unknown, so the log
							// assumes the server could have processed the request.
							Boolean couldBeRemoteOperationProcessed = (webExceptionStatus == null) || CouldBeRemoteOperationProcessed(webExceptionStatus.Value);
							String message = (webExceptionStatus != null) ? webExceptionStatus.Value.ToString() : ex.GetMessages(false).Replace("\r\n", String.Empty);

							m_Logger?.LogError("{0}Http POST request to uri '{1}' failed{2}. {3}", LogPrefix, uri, (webExceptionStatus != null) ? string.Format(" (Remote operation {0} be processed)", couldBeRemoteOperationProcessed ? "could" : "couldn't") : string.Empty, message);
							// The result code is the numeric WebExceptionStatus when one was
							// found, otherwise -92, always with source Comm.
							return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Comm, (webExceptionStatus != null) ? (Int32)webExceptionStatus : -92, $"Http POST error. {message}");
						}
					}
					finally
					{
						// The request body is released once the POST finishes or fails, before the
						// response is examined.
						if (requestContent != null)
						{
							requestContent.Dispose();
						}
					}

					//process response
					//----------------
					using (responseMessage)
					{
						// The response and its content are disposed after this block, on both
						// error and success returns.
						using (HttpContent responseContent = responseMessage.Content)
						{
							String deserializationProblemParameter = String.Empty;
							// Only 200 is accepted; any other status, including other 2xx codes,
							// becomes a Comm result carrying the HTTP status as its code.
							if (responseMessage.StatusCode != System.Net.HttpStatusCode.OK)
							{
								m_Logger?.LogError("{0}Unexpected http code: {1} ({2}).", LogPrefix, (Int32)responseMessage.StatusCode, responseMessage.StatusCode);
								return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Comm, (Int32)responseMessage.StatusCode, "Unexpected http code: " + responseMessage.StatusCode);
							}

							String expectedResponseMediaType = "application/json";
							// MediaType excludes parameters such as charset, so "application/json;
							// charset=utf-8" passes; a response without a Content-Type header
							// throws here and ends in the outer catch as ClientCodeError.
							if (responseContent.Headers.ContentType.MediaType != expectedResponseMediaType)
							{
								String message = $"Unexpected ContentType: '{responseContent.Headers.ContentType.MediaType}' (expected '{expectedResponseMediaType}').";
								m_Logger?.LogError(LogPrefix + message);
								return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Comm, (Int32)StructuredStorageResultCode.ClientCodeError, message);
							}

							try
							{
								String content = await responseContent.ReadAsStringAsync();
								// This counts characters of the decoded string, not bytes, so
								// multi-byte UTF-8 content is reported smaller than it was on the
								// wire.
								monitor.ReceivedBytes = (Int64?)content.Length;
								var resp = JsonConvert.DeserializeObject<GlobalResponse<TResp>>(content);
								// Both the envelope and its Result must exist; a body of literal
								// null deserializes to a null response and is rejected here.
								if ((resp == null) || (resp.Result == null))
								{
									String message = "Result part not found in GlobalResponse.";
									m_Logger?.LogError(LogPrefix + message);
									return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Comm, (Int32)StructuredStorageResultCode.ClientCodeError, message);
								}

								Int32 resultCode = resp.Result.Code;
								// The failed flag is cleared only while the monitor is enabled, so
								// a disabled monitor still ends with Failed set.
								if (monitor.Enabled)
								{
									if (monitor.ReceivedBytes == null)
									{
										monitor.ReceivedBytes = (responseContent.Headers.ContentLength != null) ? responseContent.Headers.ContentLength.Value : (Int64?)content.Length;
									}
									monitor.Failed = false;
								}
								// A server-side error code is still returned through this path,
								// and the monitor then counts the call as not failed.
								return new StructuredStorageMethodClientResult<TResp>(resp);
							}
							catch (Exception ex)
							{
								m_Logger?.LogError("{0}Response deserialization failed. {1}", LogPrefix, ex.Message);
								return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClientCodeError, "Response deserialization failed. " + deserializationProblemParameter);
							}
						}
					}

				}
				catch (Exception ex)
				{
					// Cancellation from any step, including the converted POST cancellation,
					// propagates to the caller; every other exception becomes a ClientCodeError
					// result.
					if (ex.IsCanceledException())
					{
						m_Logger?.LogWarning("{0}Processing API method was cancelled.", LogPrefix);
						throw;
					}
					else
					{
						m_Logger?.LogError("{0}Unexpected exception in CallAPIMethodAsync of request type {1}. {2}", LogPrefix, typeof(TReq).Name, ex.Message);
						return new StructuredStorageMethodClientResult<TResp>(StructuredStorageResultSource.Client, StructuredStorageResultCode.ClientCodeError, $"Unexpected exception in CallAPIMethodAsync.");
					}
				}
			}
		}

		private WebException FindWebException(Exception ex)
		{
			// Walks the InnerException chain from the outermost exception and returns the first
			// WebException, or null if none exists.
			for (Exception actEx = ex; actEx != null; actEx = actEx.InnerException)
			{
				if (actEx is WebException)
				{
					return actEx as WebException;
				}
			}

			return null;
		}

		private WebExceptionStatus? GetWebExceptionStatus(Exception ex)
		{
			WebException webEx = FindWebException(ex);
			if (webEx != null)
			{
				return webEx.Status;
			}

			return null;
		}

		/// <summary>
		/// Returns false for the listed statuses, where the request is treated as not having been
		/// processed remotely; every other status, Timeout included, returns true.
		/// </summary>
		private Boolean CouldBeRemoteOperationProcessed(WebExceptionStatus status)
		{
			//This list has been elaborated after thorough inspection of these explanations
			//https://msdn.microsoft.com/en-us/library/system.net.webexceptionstatus(v=vs.110).aspx
			//https://docs.microsoft.com/en-us/dotnet/api/system.net.webexceptionstatus?view=netcore-3.1


			switch (status)
			{
				case WebExceptionStatus.NameResolutionFailure:
                //The name resolver service could not resolve the host name.

                case WebExceptionStatus.ConnectFailure:
				//The remote service point could not be contacted at the transport level.

				case WebExceptionStatus.SendFailure:
				//A complete request could not be sent to the remote server.

				case WebExceptionStatus.ProtocolError:
				//The response received from the server was complete but indicated a protocol-level error. For example, an HTTP protocol error such as "401 Access Denied" would use this status.

				case WebExceptionStatus.TrustFailure:
				//A server certificate could not be validated. Webnstatus for more error information

				case WebExceptionStatus.SecureChannelFailure:
				//An error occurred while establishing a connection using SSL.

				case WebExceptionStatus.ProxyNameResolutionFailure:
				//The name resolver service could not resolve the proxy host name.

				case WebExceptionStatus.CacheEntryNotFound:
				//The specified cache entry was not found.

				case WebExceptionStatus.RequestProhibitedByCachePolicy:
				//The request was not permitted by the cache policy.

				case WebExceptionStatus.RequestProhibitedByProxy:
				//This request was not permitted by the proxy.
					{
						return false;
					}
			}

			return true;
		}


		//IDisposable
		public void Dispose()
		{
			// Releases only the HttpClient; calls made after Dispose will fail in the POST step
			// and be reported as Comm errors.
			if (m_HttpClient != null)
			{
				m_HttpClient.Dispose();
			}
		}
	}
}
