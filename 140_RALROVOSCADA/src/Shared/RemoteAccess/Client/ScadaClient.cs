/*
 * Wraps one SCADA server's HTTP API as typed async calls, with one HttpClient per instance. Nearly
 * every call goes through ExecuteRequestAsync, which buffers the request body, POSTs it to BaseUri
 * plus a relative path and maps the response status to a result or an exception. Request bodies
 * are written either as DataContract JSON, as Newtonsoft JSON (the V3 calls) or as XML by
 * RalrovoXmlSerializer, and replies are mostly read back as XML. Overloads that take no
 * credentials read the shared m_Credentials, which CheckCredentialsAndUpdateTokenAsync or the
 * Credentials setter must fill first. The static ServerAliveCheck gates every request of every
 * instance.
 */
using RALROVO.Core.Access.Client;
using DomainWrapperClient = RALROVO.DomainWrapper.Client.DomainWrapperClient;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.Rest;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core2.Rest;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Data.Rest;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.UserManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.RemoteAccess.Client
{
	/// <summary>
	/// Owns the HttpClient created in the constructor, so an instance must be disposed once it is
	/// no longer needed; instances can be kept and reused for many calls.
	/// </summary>
	public class ScadaClient : IDisposable
	{
		/// <summary>
		/// Created once per instance with its own handler; Dispose releases it together with the
		/// handler.
		/// </summary>
		private HttpClient m_HttpClient;

		/// <summary>
		/// Shared session credentials used by every overload that does not take credentials
		/// explicitly; stays null until it is set or refreshed from a token.
		/// </summary>
		private ServerCredentials m_Credentials;

		/// <summary>
		/// Key passed to ServerAliveCheck; either given explicitly or the absolute base URI.
		/// </summary>
		public string Id
		{
			get;
			private set;
		}

		/// <summary>
		/// Always ends with exactly one slash, so relative paths such as "api/get/values" are
		/// appended as child paths.
		/// </summary>
		public Uri BaseUri
		{
			get;
			private set;
		}

		/// <summary>
		/// Plain access to m_Credentials; setting it changes what all credential-less overloads and
		/// SetChartAsync send.
		/// </summary>
		public ServerCredentials Credentials
		{
			get
			{
				return m_Credentials;
			}
			set
			{
				m_Credentials = value;
			}
		}

		/// <summary>
		/// Static, so one check is shared by every instance in the process; it receives the
		/// instance Id and returning false blocks the request before any network traffic, while
		/// null disables the check.
		/// </summary>
		public static Func<string, bool> ServerAliveCheck
		{
			get;
			set;
		}

		/// <summary>
		/// Without an explicit id, the whole base URI serves as the Id, so servers on different
		/// hosts get different Ids in ServerAliveCheck.
		/// </summary>
		public ScadaClient(Uri baseUri, IEnumerable<InitPluginParams> initPlugins)
			: this(baseUri.AbsoluteUri, baseUri, initPlugins, null, null, null)
		{
		}

		/// <summary>
		/// Same as the two-argument form, but passes the logger factory on to plugin loading.
		/// </summary>
		public ScadaClient(Uri baseUri, IEnumerable<InitPluginParams> initPlugins, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
			: this(baseUri.AbsoluteUri, baseUri, initPlugins, null, null, loggerFactory)
		{
		}

		/// <summary>
		/// Uses the caller's id instead of the base URI, so several clients can share one
		/// alive-check key or differ on the same host.
		/// </summary>
		public ScadaClient(string id, Uri baseUri, IEnumerable<InitPluginParams> initPlugins)
			: this(id, baseUri, initPlugins, null, null, null)
		{
		}

		public ScadaClient(string id, Uri baseUri, IEnumerable<InitPluginParams> initPlugins, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
			: this(id, baseUri, initPlugins, null, null, loggerFactory)
		{
		}

		/// <summary>
		/// Routes traffic through the given proxy without a logger.
		/// </summary>
		public ScadaClient(Uri baseUri, IEnumerable<InitPluginParams> initPlugins, Uri proxyUri, ICredentials proxyCredentials)
			: this(baseUri.AbsoluteUri, baseUri, initPlugins, proxyUri, proxyCredentials, null)
		{
		}

		public ScadaClient(Uri baseUri, IEnumerable<InitPluginParams> initPlugins, Uri proxyUri, ICredentials proxyCredentials, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
			: this(baseUri.AbsoluteUri, baseUri, initPlugins, proxyUri, proxyCredentials, loggerFactory)
		{
		}

		/// <summary>
		/// Plugin types are loaded first so that the XML serializer can resolve abstract types
		/// before any response is read.
		/// </summary>
		public ScadaClient(string id, Uri baseUri, IEnumerable<InitPluginParams> initPlugins, Uri proxyUri, ICredentials proxyCredentials, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
		{
			InitPluginsForSerialization(initPlugins, loggerFactory);
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			// No proxy URI leaves the handler's default proxy settings untouched, and proxy
			// credentials alone are ignored.
			if (proxyUri != null)
			{
				if (proxyCredentials != null)
				{
					// BypassOnLocal true sends requests to local addresses directly, not through
					// the proxy.
					httpClientHandler.Proxy = new WebProxy(proxyUri, BypassOnLocal: true, null, proxyCredentials);
				}
				else
				{
					httpClientHandler.Proxy = new WebProxy(proxyUri, BypassOnLocal: true);
				}
			}
			// Only deflate is requested; gzip-encoded responses would arrive undecoded.
			if (httpClientHandler.SupportsAutomaticDecompression)
			{
				httpClientHandler.AutomaticDecompression = DecompressionMethods.Deflate;
			}
			// disposeHandler true ties the handler's lifetime to the client, so Dispose releases
			// both.
			m_HttpClient = new HttpClient(httpClientHandler, disposeHandler: true);
			Id = id;
			// Normalises the trailing slash: a base ending in "app" and one ending in "app/" both
			// become ".../app/", and a base ending in "app//" is trimmed to the same form.
			string baseAddress = baseUri.AbsoluteUri.TrimEnd('/') + "/";
			BaseUri = new Uri(baseAddress);
		}

		/// <summary>
		/// HttpClient accepts a new Timeout only before its first request is sent, so this must be
		/// called right after construction.
		/// </summary>
		public void SetTimeout(TimeSpan timeSpan)
		{
			m_HttpClient.Timeout = timeSpan;
		}

		/// <summary>
		/// Static and process-wide: every instance, and any other caller, shares the loaded types
		/// and the identification table it refreshes.
		/// </summary>
		public static void InitPluginsForSerialization(IEnumerable<InitPluginParams> initPlugins, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
		{
			// A null list returns before anything is loaded, so the identification table is not
			// rebuilt either.
			if (initPlugins == null)
			{
				return;
			}
			// When the base directory ends with a separator, GetDirectoryName drops only that
			// separator and the next line adds it back, giving "<base>/" + RelativePath.
			string directoryName = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
			string baseDirectory = directoryName + Path.DirectorySeparatorChar;
			foreach (InitPluginParams initPlugin in initPlugins)
			{
				// Searches each plugin folder for "*.dll" and loads the implementing types found
				// there.
				RALROVO.SCADA.Shared.Plugins.Loader<object>.LoadImplementingTypes(baseDirectory + initPlugin.RelativePath, "*.dll", loggerFactory);
			}
			// Runs after all plugins are loaded so that types from the new assemblies are included
			// in the table used to read abstract XML roots.
			RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable(AppDomain.CurrentDomain);
		}

		/// <summary>
		/// Called at the start of every request path, so a dead server fails fast with a 503-style
		/// KnownResponseException that names the Id and BaseUri.
		/// </summary>
		private void ThrowIfServerIsNotAlive()
		{
			if (ServerAliveCheck != null && !ServerAliveCheck(Id))
			{
				throw new KnownResponseException(HttpStatusCode.ServiceUnavailable, "Scada server is temporarily unavailable.", $"Scada server[{Id}] is temporarily unavailable (Uri: {BaseUri}).");
			}
		}

		/// <summary>
		/// Serialises the request with DataContractJsonSerializer as application/json; only the
		/// request body is JSON, and the reply is read by whatever deserialize delegate the caller
		/// passes, which in most callers here is an XML reader.
		/// </summary>
		public Task<TR> ExecuteRequestAsync<TR, T>(T request, string relativePath, Func<Stream, TR> deserialize)
		{
			return ExecuteRequestAsync(delegate (Stream stream)
			{
				new DataContractJsonSerializer(typeof(T)).WriteObject(stream, request);
			}, "application/json", relativePath, deserialize);
		}

		/// <summary>
		/// Unlike the POST path, this never inspects the status code; createResponse gets the raw
		/// message, and default(TR) is returned when it is null.
		/// </summary>
		public async Task<TR> ExecuteGetRequestAsync<TR>(string relativePath, Func<HttpResponseMessage, Task<TR>> createResponse)
		{
			ThrowIfServerIsNotAlive();
			// The response is disposed when the using block ends, so createResponse must finish
			// reading the content before its task completes.
			using (HttpResponseMessage hrm = await m_HttpClient.GetAsync($"{BaseUri}{relativePath}"))
			{
				if (createResponse != null)
				{
					return await createResponse(hrm);
				}
				return default(TR);
			}
		}

		/// <summary>
		/// Parses the content-type string into a header value; an invalid string throws here,
		/// before the alive check runs.
		/// </summary>
		private async Task<TR> ExecuteRequestAsync<TR>(Action<Stream> requestSerializer, string contentType, string relativePath, Func<Stream, TR> deserialize)
		{
			return await ExecuteRequestAsync(requestSerializer, MediaTypeHeaderValue.Parse(contentType), relativePath, deserialize);
		}

		/// <summary>
		/// Central POST path: the caller's serializer fills a memory buffer, the buffer is sent as
		/// the body, and the same buffer is then reused for the response.
		/// </summary>
		public async Task<TR> ExecuteRequestAsync<TR>(Action<Stream> requestSerializer, MediaTypeHeaderValue contentType, string relativePath, Func<Stream, TR> deserialize)
		{
			ThrowIfServerIsNotAlive();
			using (MemoryStream ms = new MemoryStream(1024))
			{
				// The serializer writes into an in-memory buffer, so the full body is known before
				// sending and is copied into a byte array.
				requestSerializer(ms);
				using (ByteArrayContent content = new ByteArrayContent(ms.ToArray()))
				{
					content.Headers.ContentType = contentType;
					using (HttpResponseMessage httpResponseMessage = await m_HttpClient.PostAsync($"{BaseUri}{relativePath}", content))
					{
						// Clears the request bytes so the buffer holds only the response body once
						// the copy finishes.
						ms.SetLength(0L);
						await httpResponseMessage.Content.CopyToAsync(ms);
						// Rewinds the buffer so both deserialize and GetExceptionMessage read the
						// response from its first byte.
						ms.Position = 0L;
						switch (httpResponseMessage.StatusCode)
						{
							case HttpStatusCode.OK:
								// The buffer is disposed when this method returns, so deserialize
								// must consume the stream synchronously; a null delegate yields
								// default(TR) for fire-and-forget calls.
								return (deserialize != null) ? deserialize(ms) : default(TR);
							case HttpStatusCode.InternalServerError:
								// Status 500 becomes CommunicationException, 401 becomes
								// UnauthorizedAccessException, and any other non-200 code,
								// including other 2xx codes, becomes a plain Exception.
								throw new CommunicationException(GetExceptionMessage(ms, httpResponseMessage.StatusCode));
							case HttpStatusCode.Unauthorized:
								throw new UnauthorizedAccessException(GetExceptionMessage(ms, httpResponseMessage.StatusCode));
							default:
								throw new Exception(GetExceptionMessage(ms, httpResponseMessage.StatusCode));
						}
					}
				}
			}
		}

		/// <summary>
		/// First tries the server's structured ErrorResult XML; if that fails for any reason,
		/// returns the status name plus the raw body text.
		/// </summary>
		private string GetExceptionMessage(MemoryStream ms, HttpStatusCode hsc)
		{
			try
			{
				ms.Position = 0L;
				return new RalrovoXmlSerializer(ms).ReadRoot<ErrorResult>("http://dev.jalmedor.eu/scada/error-reporting", "errorResult").Message;
			}
			catch
			{
				// Rewinds again because the failed XML read may have advanced the stream.
				ms.Position = 0L;
				string message = "";
				using (StreamReader streamReader = new StreamReader(ms))
				{
					message = string.Format("HttpResult: {0}; Message: {1}", hsc.ToString(), streamReader.ReadToEnd());
				}
				return message;
			}
		}

		/// <summary>
		/// Path placeholders are filled by Replace, so "api/get/projectList?format={format}" is
		/// sent as "api/get/projectList?format=xml".
		/// </summary>
		public async Task<ProjectList> DownloadProjectListAsync(ServerCredentials credentials)
		{
			return await ExecuteRequestAsync(new GetProjectListRequest
			{
				Credentials = credentials
			}, "api/get/projectList?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<ProjectList>("http://dev.jalmedor.eu/scada/projects", "getProjectListResult"));
		}

		public async Task<ServerStats> DownloadServerStatsAsync(ServerCredentials credentials, bool includeServerMonitoring)
		{
			return await ExecuteRequestAsync(new GetServerStatsRequest
			{
				Credentials = credentials,
				IncludeServerMonitoring = includeServerMonitoring
			}, "api/get/serverStats?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<ServerStats>("http://dev.jalmedor.eu/scada/srv-stats", "getServerStatsResult"));
		}

		public Task<AuthenticationResponse> CheckCredentialsAsync(ServerCredentials credentials)
		{
			return CheckCredentialsAsync(new CheckCredentialsRequest
			{
				Credentials = credentials
			});
		}

		/// <summary>
		/// On success the session credentials are replaced with token-only credentials built from
		/// the response, so later credential-less calls use the token; if the check throws,
		/// m_Credentials is left unchanged.
		/// </summary>
		public async Task<AuthenticationResponse> CheckCredentialsAndUpdateTokenAsync(ServerCredentials credentials)
		{
			AuthenticationResponse authenticationResponse = await CheckCredentialsAsync(new CheckCredentialsRequest
			{
				Credentials = credentials
			});
			// Runs only after a 200 reply, because any other status threw in ExecuteRequestAsync.
			m_Credentials = new ServerCredentials(authenticationResponse.Token);
			return authenticationResponse;
		}

		public async Task<AuthenticationResponse> CheckCredentialsAsync(CheckCredentialsRequest request)
		{
			return await ExecuteRequestAsync(request, "api/checkCredentials?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<AuthenticationResponse>("http://dev.jalmedor.eu/auth", "checkCredentialsResult"));
		}

		public async Task<AuthenticationResponse> CheckCredentialsImpersonAsync(CheckCredentialsImpersonRequest request)
		{
			return await ExecuteRequestAsync(request, "api/checkCredentialsImperson?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<AuthenticationResponse>("http://dev.jalmedor.eu/auth", "checkCredentialsResult"));
		}

		public Task<bool> InvalidateCredentialsAsync(ServerCredentials credentials)
		{
			return InvalidateCredentialsAsync(new InvalidateCredentialsRequest
			{
				Credentials = credentials
			});
		}

		/// <summary>
		/// The reply body is ignored; a 200 reply yields true and every failure throws, so false is
		/// never returned.
		/// </summary>
		public async Task<bool> InvalidateCredentialsAsync(InvalidateCredentialsRequest request)
		{
			return await ExecuteRequestAsync(request, "api/invalidateCredentials?format={format}".Replace("{format}", "xml"), (Stream stream) => true);
		}

		/// <summary>
		/// Passing null as deserialize means only the status code matters.
		/// </summary>
		public async Task LogoutAsync(LogoutRequest request)
		{
			await ExecuteRequestAsync<object, LogoutRequest>(request, "api/logout?format={format}".Replace("{format}", "xml"), null);
		}

		/// <summary>
		/// Logs out the session held in m_Credentials without clearing it afterwards.
		/// </summary>
		public async Task LogoutAsync(bool isTimeoutLogout)
		{
			await LogoutAsync(new LogoutRequest
			{
				Credentials = m_Credentials,
				IsTimeoutLogout = isTimeoutLogout
			});
		}

		public Task<ProjectCollection> DownloadProjectsAsync(ServerCredentials credentials)
		{
			return DownloadProjectsAsync(new GetProjectsRequest
			{
				Credentials = credentials
			});
		}

		/// <summary>
		/// Uses the shared session credentials, so it sends null credentials until they are set.
		/// </summary>
		public Task<ProjectCollection> DownloadProjectsAsync()
		{
			return DownloadProjectsAsync(new GetProjectsRequest
			{
				Credentials = m_Credentials
			});
		}

		public async Task<ProjectCollection> DownloadProjectsAsync(GetProjectsRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/projects?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<ProjectCollection>("http://dev.jalmedor.eu/scada/projects", "getProjectsResult"));
		}

		public async Task<ProjectStats> DownloadProjectStatsAsync(GetProjectStatsRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/projectStats?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<ProjectStats>("http://dev.jalmedor.eu/scada/proj-stats", "getProjectStatsResult"));
		}

		/// <summary>
		/// Pages through descriptors 2000 at a time, reusing one request object and advancing its
		/// Offset to the server-supplied NextOffset.
		/// </summary>
		public async Task<DataPointDescriptor[]> DownloadProjectDataPointsAsync(ServerCredentials credentials, Guid projectId)
		{
			GetProjectByPartsRequest projectByPartsRequest = new GetProjectByPartsRequest
			{
				Credentials = credentials,
				ProjectId = projectId,
				Count = 2000,
				Part = GetProjectByPartsRequest.PartType.DataPointDescriptors
			};
			List<DataPointDescriptor> result = new List<DataPointDescriptor>(100);
			ProjectByPartsResult pbr;

			// Example: a reply with NextOffset 2000 sends the next request with Offset 2000, and
			// the loop ends on the first reply whose NextOffset is 0 or less; that last page is
			// still added.
			do
			{
				pbr= await ExecuteRequestAsync(projectByPartsRequest, "api/get/projectByParts?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<ProjectByPartsResult>("http://dev.jalmedor.eu/scada/datapoints", "getProjectByPartsResult"));
				// Each page's descriptors are appended in the order the pages arrive.
				result.AddRange(pbr.DpDescriptors);
				projectByPartsRequest.Offset = pbr.NextOffset;
			} while (pbr.NextOffset > 0);
			return result.ToArray();
		}

		public async Task<ProjectByPartsResult> DownloadProjectByPartsAsync(GetProjectByPartsRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/projectByParts?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<ProjectByPartsResult>("http://dev.jalmedor.eu/scada/datapoints", "getProjectByPartsResult"));
		}

		/// <summary>
		/// Uses the admin path and the shared session credentials.
		/// </summary>
		public async Task<DataPointsCollection> DownloadProjectDataAsync(Guid projectId)
		{
			return await ExecuteRequestAsync(new GetProjectDataRequest
			{
				Credentials = m_Credentials,
				ProjectId = projectId
			}, "api/admin/get/projectData?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<DataPointsCollection>("http://dev.jalmedor.eu/scada/datapoints", "getProjectDataResult"));
		}

		public async Task<RALROVO.SCADA.Shared.History.Chart.ChartTemplate> DownloadChartAsync(GetChartRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/chart?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<RALROVO.SCADA.Shared.History.Chart.ChartTemplate>("http://dev.jalmedor.eu/scada/charts", "chartTemplate"));
		}

		public async Task<GetUsersAndGroupsResponse> DownloadUsersAndGroupsAsync()
		{
			return await ExecuteRequestAsync(new GetUsersAndGroupsRequest
			{
				Credentials = m_Credentials
			}, "api/userMgmnt/get/usersAndGroups?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GetUsersAndGroupsResponse>("http://dev.jalmedor.eu/scada/user-mgmnt", "getUsersAndGroupsResult"));
		}

		public async Task<CurrentAlarms> DownloadAlarmsAsync(GetAlarmsRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/alarms?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<CurrentAlarms>("http://dev.jalmedor.eu/scada/datapoints", "alarms"));
		}

		/// <summary>
		/// Unlike the JSON-bodied calls, this writes the request as an XML root under a fixed
		/// element name and posts it as text/xml, returning the filtered data points as object.
		/// </summary>
		private async Task<object> DDPInternalHelperAsync(IRalrovoSerializable request)
		{
			return await ExecuteRequestAsync((Stream stream) => new RalrovoXmlSerializer(stream).WriteRoot("http://dev.jalmedor.eu/scada/request", "getDataPointsFilterByRequest", request), "text/xml", "api/get/dataPoints/filterBy?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<FilteredDataPoints>("http://dev.jalmedor.eu/scada/datapoints", "dps"));
		}

		public async Task<AlarmHistory> DownloadAlarmHistoryAsync(GetAlarmHistoryRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/alarmHistory?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<AlarmHistory>("http://dev.jalmedor.eu/scada/alarms", "getAlarmHistoryResult"));
		}

		/// <summary>
		/// The root is read as an abstract type, which depends on the identification table filled
		/// by InitPluginsForSerialization.
		/// </summary>
		public async Task<DPValueProperty> DownloadHistoryAsync(GetHistoryRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/history?format={format}".Replace("{format}", "xml"), delegate (Stream stream)
			{
				RalrovoXmlSerializer ralrovoXmlSerializer = new RalrovoXmlSerializer(stream);
				// The constructor argument array holds one null element; a root that is not a
				// DPValueProperty yields null instead of throwing.
				return ralrovoXmlSerializer.ReadAbstractRoot("http://dev.jalmedor.eu/scada/history", "getHistoryResult", new object[1]) as DPValueProperty;
			});
		}

		/// <summary>
		/// Issues a removal request despite its name and returns nothing on success.
		/// </summary>
		public async Task DownloadRemoveHistoryAsync(DeleteHistoryRequest request)
		{
			await ExecuteRequestAsync<object, DeleteHistoryRequest>(request, "api/remove/history?format={format}".Replace("{format}", "xml"), null);
		}

		public async Task<DPValuePropertyCollection> DownloadHistorySpecificAsync(GetHistorySpecificRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/history/specific?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<DPValuePropertyCollection>("http://dev.jalmedor.eu/scada/history", "getHistorySpecificResult"));
		}

		public async Task<DPValuePropertyCollection> DownloadHistoryTransformedAsync(GetHistoryTransformedRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/history/transformed?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<DPValuePropertyCollection>("http://dev.jalmedor.eu/scada/history", "getHistoryTransformedResult"));
		}

		public async Task<EventHistory> DownloadEventHistoryAsync(GetEventHistoryRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/eventHistory?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<EventHistory>("http://dev.jalmedor.eu/scada/events", "getEventHistoryResult"));
		}

		/// <summary>
		/// Uses the session credentials and a fixed page size of 2000 starting at the given offset.
		/// </summary>
		public Task<DataPointValues> DownloadValuesAsync(Guid projectId, int offset)
		{
			return DownloadValuesAsync(new GetValuesRequest
			{
				Credentials = m_Credentials,
				ProjectId = projectId,
				Offset = offset,
				Count = 2000
			});
		}

		public async Task<DataPointValues> DownloadValuesAsync(GetValuesRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/values?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<DataPointValues>("http://dev.jalmedor.eu/scada/datapoints", "values"));
		}

		/// <summary>
		/// Validates before any request is sent: null throws ArgumentNullException and an empty
		/// array throws ArgumentOutOfRangeException.
		/// </summary>
		public Task<ExplicitDataPointValues> DownloadValuesAsync(ServerCredentials credentials, DataPointsOfProject[] dataPoints, string[] propNamesToSerialize, int offset, int count)
		{
			if (dataPoints == null)
			{
				throw new ArgumentNullException("data");
			}
			if (dataPoints.Length == 0)
			{
				throw new ArgumentOutOfRangeException("data", "At least one item must be specified.");
			}
			return DownloadValuesExplicitlyAsync(new GetValuesRequest
			{
				Credentials = credentials,
				DataPoints = dataPoints,
				PropNamesToSerialize = propNamesToSerialize,
				Offset = offset,
				Count = count
			});
		}

		/// <summary>
		/// Posts to the same path as DownloadValuesAsync but reads the reply as
		/// ExplicitDataPointValues.
		/// </summary>
		public async Task<ExplicitDataPointValues> DownloadValuesExplicitlyAsync(GetValuesRequest request)
		{
			return await ExecuteRequestAsync(request, "api/get/values?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<ExplicitDataPointValues>("http://dev.jalmedor.eu/scada/datapoints", "values"));
		}

		/// <summary>
		/// Wraps the actions together with the session credentials.
		/// </summary>
		public Task ExecuteActionsAsync(ActionDefinitions actions)
		{
			ExecuteActionsRequest executeActionsRequest = new ExecuteActionsRequest(m_Credentials, actions);
			return ExecuteActionsAsync(executeActionsRequest);
		}

		/// <summary>
		/// Written as an XML root and posted as text/xml, unlike the JSON-bodied requests.
		/// </summary>
		public async Task ExecuteActionsAsync(ExecuteActionsRequest request)
		{
			await ExecuteRequestAsync<object>(delegate (Stream stream)
			{
				new RalrovoXmlSerializer(stream).WriteRoot("http://dev.jalmedor.eu/scada/action-defs", "executeActionsRequest", request);
			}, "text/xml", "api/set/executeActions?format={format}".Replace("{format}", "xml"), null);
		}

		/// <summary>
		/// Builds the XML request from the session credentials and the given values, then posts it
		/// with no reply parsing.
		/// </summary>
		public async Task SetPropertiesDirectlyAsync(DataPointValues dataPointValues)
		{
			SetValuesRequest request = new SetValuesRequest(m_Credentials, dataPointValues);
			await ExecuteRequestAsync<object>(delegate (Stream stream)
			{
				new RalrovoXmlSerializer(stream).WriteRoot("http://dev.jalmedor.eu/scada/datapoints", "setValuesRequest", request);
			}, "text/xml", "api/set/values?format={format}".Replace("{format}", "xml"), null);
		}

		public Task ExecuteAlarmOperationsAsync(AlarmOperations alarmOperations)
		{
			ExecuteAlarmOperationsRequest executeAlarmOperationsRequest = new ExecuteAlarmOperationsRequest(m_Credentials, alarmOperations);
			return ExecuteAlarmOperationsAsync(executeAlarmOperationsRequest);
		}

		/// <summary>
		/// Same XML-root pattern as ExecuteActionsAsync, with alarm operations as the payload.
		/// </summary>
		public async Task ExecuteAlarmOperationsAsync(ExecuteAlarmOperationsRequest request)
		{
			await ExecuteRequestAsync<object>(delegate (Stream stream)
			{
				new RalrovoXmlSerializer(stream).WriteRoot("http://dev.jalmedor.eu/scada/alarm-ops", "executeAlarmOpsRequest", request);
			}, "text/xml", "api/set/executeAlarmOps?format={format}".Replace("{format}", "xml"), null);
		}

		/// <summary>
		/// Sends the command for one project with the session credentials.
		/// </summary>
		public Task SetProjectStateAsync(Guid projectId, ProjectStateCommand command)
		{
			return SetProjectStateAsync(new SetProjectStateRequest
			{
				Credentials = m_Credentials,
				ProjectId = projectId,
				Command = command
			});
		}

		public async Task SetProjectStateAsync(SetProjectStateRequest request)
		{
			await ExecuteRequestAsync<object, SetProjectStateRequest>(request, "api/admin/set/projectState?format={format}".Replace("{format}", "xml"), null);
		}

		public async Task SetProjectDataAsync(SetProjectDataRequest request)
		{
			await ExecuteRequestAsync<object>(delegate (Stream stream)
			{
				new RalrovoXmlSerializer(stream).WriteRoot("http://dev.jalmedor.eu/scada/datapoints", "setProjectDataRequest", request);
			}, "text/xml", "api/admin/set/projectData?format={format}".Replace("{format}", "xml"), null);
		}

		/// <summary>
		/// Builds a multipart form from the caller's parts plus a "token" part; the input array is
		/// copied, so it is not modified.
		/// </summary>
		public async Task<SetChartResult> SetChartAsync(HttpMultipartFormData[] chartData, Encoding encoding)
		{
			List<HttpMultipartFormData> list = new List<HttpMultipartFormData>(chartData);
			list.Add(new HttpMultipartFormData
			{
				Name = "token",
				ContentType = "text",
				Content = encoding.GetBytes(Credentials.Token)
			});
			MediaTypeHeaderValue contentType = null;
			int boundaryLen = 0;
			// Encode returns the whole multipart body and the content type, which carries the
			// boundary, so the header must be passed as a MediaTypeHeaderValue and not parsed from
			// a plain string.
			Stream requestStream = HttpMultipartFormParser.Encode(list.ToArray(), encoding, out boundaryLen, out contentType);
			return await ExecuteRequestAsync(delegate (Stream stream)
			{
				// Copies from the encoded stream's current position into the request buffer.
				requestStream.CopyTo(stream);
			}, contentType, "api/set/chart?format={format}".Replace("{format}", "xml"), delegate (Stream responseStream)
			{
				return new RalrovoXmlSerializer(responseStream).ReadRoot<SetChartResult>("http://dev.jalmedor.eu/scada/charts", "setChartResult");
			});
		}

		/// <summary>
		/// Needs a concrete DPValueProperty type because its instance supplies the history value
		/// writer used during serialization.
		/// </summary>
		public async Task UploadHistoryAsync(SetHistoryRequest request, Type valuePropertyType)
		{
			DPValueProperty propertyPrototype;
			if (valuePropertyType == null)
			{
				throw new ArgumentNullException("valuePropertyType");
			}
			// Any failure here, whether a missing constructor, a constructor that throws or a type
			// that is not a DPValueProperty, is rethrown as an ArgumentException.
			try
			{
				// The argument array holds one null element, so the type needs a public
				// one-argument constructor that accepts null.
				propertyPrototype = (Activator.CreateInstance(valuePropertyType, new object[1]) as DPValueProperty);
				if (propertyPrototype == null)
				{
					throw new ArgumentNullException("propertyPrototype");
				}
			}
			catch
			{
				throw new ArgumentException("Unable to create property prototype.");
			}
			await ExecuteRequestAsync<object>(delegate (Stream stream)
			{
				RalrovoXmlSerializer ralrovoXmlSerializer = new RalrovoXmlSerializer(stream);
				// The writer must be registered on the serializer before WriteRoot so the history
				// values in the request are written with it.
				ralrovoXmlSerializer.SerializationParameters.SetData("histValWriter", propertyPrototype.GetHistoryValueWriterPublic());
				ralrovoXmlSerializer.WriteRoot("http://dev.jalmedor.eu/scada/history", "setHistoryRequest", request);
			}, "text/xml", "api/set/history?format={format}".Replace("{format}", "xml"), null);
		}

		public async Task RemoveChartAsync(RemoveChartRequest request)
		{
			await ExecuteRequestAsync<object, RemoveChartRequest>(request, "api/remove/chart?format={format}".Replace("{format}", "xml"), null);
		}

		/// <summary>
		/// Lets callers reach endpoints without a dedicated method; the caller supplies the
		/// relative path and the XML root namespace and element of the reply.
		/// </summary>
		public async Task<TRES> DownloadGeneralRequestAsync<TREQ, TRES>(TREQ request, string uriPostfix, string rootNamespace, string rootElement)
			where TREQ : RequestBase where TRES : IRalrovoSerializable
		{
			return await ExecuteRequestAsync(request, uriPostfix, (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<TRES>(rootNamespace, rootElement));
		}

		public async Task<UserStoreResult> DownloadUserStoreRecords(UserStoreGetRecordsV2 request)
		{
			return await ExecuteRequestAsync(request, "api/userStore/get/records?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<UserStoreResult>("http://dev.jalmedor.eu/scada/user-store", "getUserStoreRecordsResult"));
		}

		/// <summary>
		/// No finalizer is defined, so the HttpClient is released only when Dispose is called.
		/// </summary>
		public void Dispose()
		{
			Dispose(disposing: true);
		}

		protected void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}
			// Any exception from disposing the client is swallowed, so calling Dispose more than
			// once does not throw.
			try
			{
				m_HttpClient.Dispose();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Tries the v2 authentication endpoint and, if it fails for any reason, falls back to the
		/// v1 credential check and wraps its result in the v2 response shape.
		/// </summary>
		public async Task<GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>> V2AuthenticateAsync(GlobalRequest<CheckCredentialsRequest> request)
		{
			try
			{
				var resJson1 = await ExecuteRequestAsync(request, "api/v2/get/authenticate?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot));
				return resJson1;
			}
			catch
			{
				try
				{
					// Sends only the inner Data of the v2 request to the v1 endpoint.
					var resJson1 = await CheckCredentialsAsync(request.Data);
					// Counts as success only when both Token and Login are non-empty.
					var resJson = !string.IsNullOrEmpty(resJson1.Token) && !string.IsNullOrEmpty(resJson1.Login);
					var res = new GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>();
					// Success gives result code 0 with "OK"; otherwise code 1000 with "ERROR" and
					// Data left null.
					res.Result = new Result(resJson ? 0 : 1000, resJson ? "OK" : "ERROR");
					if (resJson)
					{
						res.Data = new DomainWrapperClient.Ds2AuthenticateResult();
						res.Data.Login = resJson1.Login;
						res.Data.Token = resJson1.Token;
						// The v1 reply has no separate user name, so Login fills Username as well.
						res.Data.Username = resJson1.Login;
					}
					return res;
				}
				catch
				{
				}
				// Reached only when both the v2 call and the v1 fallback failed; callers must
				// handle a null result.
				return null;
			}
		}

		/// <summary>
		/// Every failure, including network errors and error statuses, is swallowed and returned as
		/// null.
		/// </summary>
		public async Task<GlobalResponse<DomainWrapperClient.Ds2AuthInfoResult>> V2AuthInfoAsync(GlobalRequest<GetAuthInfoRequestV2> request)
		{
			try
			{
				var resJson1 = await ExecuteRequestAsync(request, "api/v2/get/authInfo?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<DomainWrapperClient.Ds2AuthInfoResult>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot));
				return resJson1;
			}
			catch
			{
				return null;
			}
		}

		public async Task<GlobalResponse<EmptyData>> V2ChangePasswordAsync(GlobalRequest<ChangePasswordRequest> request)
		{
			return await ExecuteRequestAsync(request, "api/v2/get/changePassword?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<EmptyData>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot));
		}

		/// <summary>
		/// Like V2AuthInfoAsync, this returns null instead of throwing on any failure.
		/// </summary>
		public async Task<GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>> V2GetDomainAuthPolicyAsync(GlobalRequest<GetDomainAuthPolicyRequestV2> request)
		{
			try
			{
				var resJson1 = await ExecuteRequestAsync(request, "api/v2/get/domainAuthPolicy?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot));
				return resJson1;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Unlike the calls above, the remaining V2 methods let exceptions from ExecuteRequestAsync
		/// reach the caller.
		/// </summary>
		public async Task<GlobalResponse<RALROVO.SCADA.Shared.Data.Rest.GetHistoryResponseV2>> V2DownloadHistoryAsync(GlobalRequest<GetHistoryRequestV2> request)
		{
			return await ExecuteRequestAsync(request, "api/v2/get/history?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<RALROVO.SCADA.Shared.Data.Rest.GetHistoryResponseV2>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot));
		}

		public async Task<GlobalResponse<UserStoreResult>> V2DownloadUserStoreRecords(GlobalRequest<UserStoreGetRecordsV2> request)
		{
			return await ExecuteRequestAsync(request, "api/v2/userStore/get/records?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<UserStoreResult>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<UserStoreResult>.DefaultNameForRoot));
		}

		public async Task<GlobalResponse<ProjectStats>> V2DownloadProjectStatsAsync(GlobalRequest<GetProjectStatsRequest> request)
		{
			return await ExecuteRequestAsync(request, "api/v2/get/projectStats?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<ProjectStats>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<ProjectStats>.DefaultNameForRoot));
		}

		public async Task<GlobalResponse<EmptyData>> V2StopProjectAsync(GlobalRequest<StopProjectRequestV2> request)
		{
			return await ExecuteRequestAsync(request, "api/v2/admin/stopproject?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<EmptyData>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot));
		}

		public async Task<GlobalResponse<EmptyData>> V2ReloadProjectPropertiesAsync(GlobalRequest<ReloadProjectPropertiesRequestV2> request)
		{
			return await ExecuteRequestAsync(request, "api/v2/admin/reloadprojectproperties?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<EmptyData>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot));
		}

		public async Task<GlobalResponse<EmptyData>> V2ReloadProjectDataAsync(GlobalRequest<ReloadProjectDataRequestV2> request)
		{
			return await ExecuteRequestAsync(request, "api/v2/admin/reloadprojectdata?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<EmptyData>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot));
		}

		public async Task<GlobalResponse<EmptyData>> V2StartProjectAsync(GlobalRequest<StartProjectRequestV2> request)
		{
			return await ExecuteRequestAsync(request, "api/v2/admin/startproject?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<EmptyData>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot));
		}

		public async Task<GlobalResponse<EmptyData>> V2UnloadProjectAsync(GlobalRequest<UnloadProjectRequestV2> request)
		{
			return await ExecuteRequestAsync(request, "api/v2/admin/unloadproject?format={format}".Replace("{format}", "xml"), (Stream stream) => new RalrovoXmlSerializer(stream).ReadRoot<GlobalResponse<EmptyData>>("http://dev.jalmedor.eu/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot));
		}

		/// <summary>
		/// V3 calls send JSON bodies and request format=json, and the reply is read by
		/// NewtonsoftHelper instead of the XML serializer.
		/// </summary>
		public async Task<ResponseV3<BaseResponseDataV3>> V3PingAsync(RequestV3<BaseRequestDataV3> request)
		{
			return await V3ExecuteRequestAsync(request, "api/v3/ping?format={format}".Replace("{format}", "json"), delegate (Stream stream)
			{
				ResponseV3<BaseResponseDataV3> result = NewtonsoftHelper.DeserializeFromStream<ResponseV3<BaseResponseDataV3>>(stream);
				return result;
			});
		}

		public async Task<ResponseV3<GetHistoryResponseV3>> V3DownloadHistoryAsync(RequestV3<GetHistoryRequestV3> request)
		{
			return await V3ExecuteRequestAsync(request, "api/v3/get/history?format={format}".Replace("{format}", "json"), delegate (Stream stream)
			{
				ResponseV3<GetHistoryResponseV3> result = NewtonsoftHelper.DeserializeFromStream<ResponseV3<GetHistoryResponseV3>>(stream);
				return result;
			});
		}

		public async Task<ResponseV3<GetLicenceInfoResponseV3>> V3DownloadLicenceInfoAsync(RequestV3<BaseRequestDataV3> request)
		{
			return await V3ExecuteRequestAsync(request, "api/v3/get/licenceInfo?format={format}".Replace("{format}", "json"), delegate (Stream stream)
			{
				ResponseV3<GetLicenceInfoResponseV3> result = NewtonsoftHelper.DeserializeFromStream<ResponseV3<GetLicenceInfoResponseV3>>(stream);
				return result;
			});
		}

		/// <summary>
		/// Same as the DataContract JSON path except that the body is written by NewtonsoftHelper;
		/// status handling and the alive check are shared with all other calls.
		/// </summary>
		public Task<TR> V3ExecuteRequestAsync<TR, T>(T request, string relativePath, Func<Stream, TR> deserialize)
		{
			return ExecuteRequestAsync(delegate (Stream stream)
			{
				NewtonsoftHelper.SerializeToStream(request, stream);
			}, "application/json", relativePath, deserialize);
		}

		/// <summary>
		/// Follows the same V3 JSON pattern as the calls above.
		/// </summary>
		public async Task<ResponseV3<GetNewVersionInfoResponseV3>> GetNewVersionInfo(RequestV3<GetNewVersionInfoRequestV3> request)
		{
			return await V3ExecuteRequestAsync(request, "api/v3/get/newVersionInfo?format={format}".Replace("{format}", "json"), delegate (Stream stream)
			{
				ResponseV3<GetNewVersionInfoResponseV3> result = NewtonsoftHelper.DeserializeFromStream<ResponseV3<GetNewVersionInfoResponseV3>>(stream);
				return result;
			});
		}

		public async Task<ResponseV3<GetFavoritesResponseV3>> V3DownloadGetFavoritesAsync(RequestV3<GetFavoritesRequestV3> request)
		{
			return await V3ExecuteRequestAsync(request, "api/v3/get/favorites?format={format}".Replace("{format}", "json"), delegate (Stream stream)
			{
				ResponseV3<GetFavoritesResponseV3> result = NewtonsoftHelper.DeserializeFromStream<ResponseV3<GetFavoritesResponseV3>>(stream);
				return result;
			});
		}

		/// <summary>
		/// Sends the favorites change as a V3 JSON request and returns the parsed JSON reply.
		/// </summary>
		public async Task<ResponseV3<ModifyFavoritesResponseV3>> V3UploadModifyFavoritesAsync(RequestV3<ModifyFavoritesRequestV3> request)
		{
			return await V3ExecuteRequestAsync(request, "api/v3/modify/favorites?format={format}".Replace("{format}", "json"), delegate (Stream stream)
			{
				ResponseV3<ModifyFavoritesResponseV3> result = NewtonsoftHelper.DeserializeFromStream<ResponseV3<ModifyFavoritesResponseV3>>(stream);
				return result;
			});
		}

		public struct GeneralDataResponse
		{
			public Stream Content;
		}
	}
}
