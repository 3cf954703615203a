/*
 * Wraps one HttpClient to call a SCADA server's REST API. Nearly every call is a POST through the
 * core ExecuteRequestAsync pipeline. That pipeline first consults the static ServerAliveCheck
 * hook, then has a caller-supplied delegate write the body into a memory buffer. It buffers the
 * whole response and hands it to a deserializer only on HTTP 200, turning 500, 401 and every other
 * status into exceptions. The typed wrappers differ only in route, request format (DataContract
 * JSON, the project XML serializer, multipart form, or Newtonsoft JSON for v3) and the root
 * element they read back. The stored credentials are shared state:
 * CheckCredentialsAndUpdateTokenAsync replaces them, and overloads without a credentials argument
 * read them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Reflection;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core.Access;
using RALROVO.Core.Access.Client;
using NewtonsoftHelper = RALROVO.Core2.Rest.NewtonsoftHelper;
using RALROVO.Core2.Rest.Messages;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Utils;
using RALROVO.DomainWrapper.Client;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.SCADA.Shared.Events;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Shared.RemoteAccess.Client
{
  /// <summary>
  /// Holds a single HttpClient for its whole lifetime, so dispose the client to release the
  /// connection handler, which the HttpClient owns.
  /// </summary>
  public class ScadaClient : IDisposable
  {
    #region PRIVÁTNÍ PROMĚNNÉ A VLASTNOSTI

    /// <summary>
    /// Created once in the constructor with disposeHandler set to true, reused for every request,
    /// and disposed in Dispose.
    /// </summary>
    private readonly HttpClient m_HttpClient;
    /// <summary>
    /// Read by the overloads that take no credentials, by LogoutAsync(bool) and by SetChartAsync.
    /// It stays null until the Credentials setter or CheckCredentialsAndUpdateTokenAsync assigns
    /// it, and those overloads put whatever is stored into their request.
    /// </summary>
    private ServerCredentials m_Credentials;

    #endregion

    #region VLASTNOSTI, UDÁLOSTI

    /// <summary>
    /// Constructors without an id use the base URI's AbsoluteUri. The Id is what ServerAliveCheck
    /// receives and what its error message shows, so clients sharing a server can share an Id.
    /// </summary>
    public string Id { get; private set; }
    /// <summary>
    /// Always ends in exactly one slash (see the constructor), because request URLs are built by
    /// plain string concatenation of this value and a relative path.
    /// </summary>
    public Uri BaseUri { get; private set; }

    public ServerCredentials Credentials
    {
      get { return m_Credentials; }
      set { m_Credentials = value; }
    }

    /// <summary>
    /// Static, so one hook is shared by every client in the process. It is called with the client's
    /// Id before each request, and returning false makes that request throw without touching the
    /// network. Null disables the check.
    /// </summary>
    public static Func<string, bool> ServerAliveCheck { get; set; }

    #endregion

    #region KONSTRUKTORY

    /// <summary>
    /// Every convenience constructor chains to the full one. Those without an id take the base
    /// URI's AbsoluteUri as the Id, and any omitted proxy, proxy credentials or logger factory is
    /// passed on as null.
    /// </summary>
    public ScadaClient(Uri baseUri, IEnumerable<InitPluginParams>? initPlugins) :
      this(id: baseUri.AbsoluteUri, baseUri: baseUri, initPlugins: initPlugins, proxyUri: null, proxyCredentials: null, loggerFactory: null) { }

    public ScadaClient(Uri baseUri, IEnumerable<InitPluginParams> initPlugins, ILoggerFactory loggerFactory) :
      this(id: baseUri.AbsoluteUri, baseUri: baseUri, initPlugins: initPlugins, proxyUri: null, proxyCredentials: null, loggerFactory: loggerFactory) { }

    public ScadaClient(string id, Uri baseUri, IEnumerable<InitPluginParams>? initPlugins) :
      this(id: id, baseUri: baseUri, initPlugins: initPlugins, proxyUri: null, proxyCredentials: null, loggerFactory: null) { }

    public ScadaClient(string id, Uri baseUri, IEnumerable<InitPluginParams> initPlugins, ILoggerFactory loggerFactory) :
      this(id: id, baseUri: baseUri, initPlugins: initPlugins, proxyUri: null, proxyCredentials: null, loggerFactory: loggerFactory) { }

    public ScadaClient(Uri baseUri, IEnumerable<InitPluginParams>? initPlugins, Uri? proxyUri, ICredentials? proxyCredentials) :
      this(id: baseUri.AbsoluteUri, baseUri: baseUri, initPlugins: initPlugins, proxyUri: proxyUri, proxyCredentials: proxyCredentials, loggerFactory: null) { }

    public ScadaClient(Uri baseUri, IEnumerable<InitPluginParams> initPlugins, Uri? proxyUri, ICredentials? proxyCredentials, ILoggerFactory loggerFactory) :
      this(id: baseUri.AbsoluteUri, baseUri: baseUri, initPlugins: initPlugins, proxyUri: proxyUri, proxyCredentials: proxyCredentials, loggerFactory: loggerFactory) { }

    /// <summary>
    /// Plugins are loaded before the HTTP stack is built. Plugin failures are only logged, so
    /// construction never fails because of a bad plugin.
    /// </summary>
    public ScadaClient(string id, Uri baseUri, IEnumerable<InitPluginParams>? initPlugins, Uri? proxyUri, ICredentials? proxyCredentials, ILoggerFactory? loggerFactory)
    {
      InitPluginsForSerialization(initPlugins, loggerFactory);

      var handler = new HttpClientHandler();

      // The second WebProxy argument (true) bypasses the proxy for local addresses. Proxy
      // credentials are attached only when supplied, and with no proxyUri the handler keeps its
      // default proxy behaviour.
      if (proxyUri != null)
      {
        if (proxyCredentials != null)
          handler.Proxy = new WebProxy(proxyUri, true, null, proxyCredentials);
        else
          handler.Proxy = new WebProxy(proxyUri, true);
      }

      // Only Deflate is enabled. The handler then sends the matching Accept-Encoding header and
      // decompresses responses transparently, so deserializers always see plain bytes.
      if (handler.SupportsAutomaticDecompression)
        handler.AutomaticDecompression = DecompressionMethods.Deflate;

      m_HttpClient = new HttpClient(handler, true);

      Id = id;

      // Normalises the trailing slash so that a relative path like "api/get/alarms" appends after
      // it instead of gluing onto the last segment. A base ending in "scada", "scada/" or
      // "scada//" all end in "scada/", and a root-only base keeps its single slash.
      string uriString = baseUri.AbsoluteUri.TrimEnd('/') + "/";
      BaseUri = new Uri(uriString);
    }

    #endregion

    #region USTANOVITEL ČASOVÉHO LIMITU SPOJENÍ

    /// <summary>
    /// Applies to all later requests of this client. HttpClient throws InvalidOperationException if
    /// Timeout is changed after it has sent its first request, so call this right after
    /// construction.
    /// </summary>
    public void SetTimeout(TimeSpan timeSpan)
    {
      m_HttpClient.Timeout = timeSpan;
    }

    #endregion

    #region INICIALIZACE PLUGINŮ

    /// <summary>
    /// Static and public so plugins can be loaded without a client, and a null list does nothing. A
    /// path ending in .dll is loaded as one file. Any other path is treated as a directory whose
    /// top-level *.dll files are all loaded. Paths are resolved against the application base
    /// directory via Path.GetDirectoryName, which, for a base directory ending in a separator, only
    /// drops that separator.
    /// </summary>
    public static void InitPluginsForSerialization(IEnumerable<InitPluginParams>? initPlugins, ILoggerFactory? loggerFactory)
    {
      if (initPlugins != null)
      {
        // Logging is optional; without a factory the logger is null, and every plugin failure
        // below is swallowed silently.
        ILogger<ScadaClient>? logger = loggerFactory != null ? loggerFactory.CreateLogger<ScadaClient>() : null;

        foreach (InitPluginParams plugin in initPlugins)
        {
          try
          {
            // The comparison ignores case, so "Plugin.DLL" is also loaded as a single file rather
            // than searched as a directory.
            if (plugin.RelativePath.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase))
            {
              // Path.Combine returns plugin.RelativePath unchanged when it is an absolute path, so
              // absolute plugin paths also work here.
              LoadPluginAssembly(Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory)!, plugin.RelativePath), logger);
            }
            else
            {
              // GetFiles without a search option lists only the top level of the directory. A
              // missing directory throws DirectoryNotFoundException, which is caught below and
              // logged for this entry only.
              string[] files = Directory.GetFiles(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + Path.DirectorySeparatorChar + plugin.RelativePath, "*.dll");

              foreach (string file in files)
                LoadPluginAssembly(file, logger);
            }
          }
          catch (Exception ex)
          {
            // One failing entry is logged and the loop continues with the next plugin, so the
            // order of entries does not decide which of the others load.
            logger?.LogError("Init plugin " + plugin.RelativePath + " failed - exception: " + ex.GetMessages(true));
          }
        }
      }
    }

    /// <summary>
    /// A path that does not exist is skipped without any log entry. Load errors are caught per
    /// file, so one bad DLL in a directory does not stop the remaining files from loading.
    /// </summary>
    private static void LoadPluginAssembly(string assemblyPath, ILogger<ScadaClient>? logger)
    {
      if (File.Exists(assemblyPath))
      {
        try
        {
          // Assemblies are loaded into the process (.NET Framework has no AssemblyLoadContext: the
          // load-from context), so their types are visible to the rest of the process and can't be
          // unloaded.
          Assembly.LoadFrom(assemblyPath);
        }
        catch (Exception ex)
        {
          logger?.LogError("Assembly load failed " + assemblyPath + " - exception: " + ex.GetMessages(true));
        }
      }
    }

    #endregion

    #region VYKONÁNÍ ZADANÉHO POŽADAVKU NA ZÁKLADĚ ČTECHA RESPONSU

    /// <summary>
    /// Runs first in both the POST and GET paths, before any serialization or network I/O. When the
    /// hook reports the server down, it throws a KnownResponseException carrying 503 with a short
    /// public message and a longer one naming the Id and BaseUri.
    /// </summary>
    private void ThrowIfServerIsNotAlive()
    {
      if (ServerAliveCheck != null && !ServerAliveCheck(Id))
        throw new KnownResponseException(HttpStatusCode.ServiceUnavailable, "Scada server is temporarily unavailable.",
          string.Format("Scada server[{0}] is temporarily unavailable (Uri: {1}).", Id, BaseUri));
    }

    /// <summary>
    /// Sends the request as DataContract JSON. The serializer is built for the static type T, not
    /// for the runtime type of request. The response is still read by the caller's deserialize
    /// delegate, which for the older routes here parses XML because their path asks for format=xml.
    /// </summary>
    public Task<TR> ExecuteRequestAsync<TR, T>(T request, string relativePath, Func<Stream, TR>? deserialize)
    {
      return ExecuteRequestAsync<TR>(
        stream =>
        {
          var ser = new DataContractJsonSerializer(typeof(T));
          ser.WriteObject(stream, request);
        },
        "application/json", relativePath, deserialize);
    }

    /// <summary>
    /// This is the only GET path, and unlike the POST pipeline it ignores the status code. It
    /// passes the raw response to createResponse, which must finish reading it before its task
    /// completes, because the response is disposed as soon as this method returns. A null
    /// createResponse yields default(TR).
    /// </summary>
    public async Task<TR> ExecuteGetRequestAsync<TR>(string relativePath, Func<HttpResponseMessage, Task<TR>> createResponse, string? tokenToHeader = null)
    {
      ThrowIfServerIsNotAlive();

      // get call
      HttpRequestMessage requestMessage = new(HttpMethod.Get, BaseUri?.ToString() + relativePath);

      // The token goes into the custom auth-token header only when it is non-empty; otherwise the
      // request carries no token at all.
      if (!String.IsNullOrEmpty(tokenToHeader))
        requestMessage.Headers.Add("Ralrovo-AuthToken", tokenToHeader);

      using (HttpResponseMessage result = await m_HttpClient.SendAsync(requestMessage))
      {
        if (createResponse != null)
        {
          TR response = await createResponse(result);
          return response;
        }

        return default(TR)!;
      }
    }

    /// <summary>
    /// Only parses the content-type string and forwards it to the public overload.
    /// MediaTypeHeaderValue.Parse throws FormatException on a malformed type, before anything is
    /// sent.
    /// </summary>
    private async Task<TR> ExecuteRequestAsync<TR>(Action<Stream> requestSerializer, string contentType, string relativePath,
      Func<Stream, TR>? deserialize)
    {
      TR result = await ExecuteRequestAsync(
        requestSerializer: requestSerializer, contentType: MediaTypeHeaderValue.Parse(contentType), relativePath: relativePath, deserialize: deserialize);

      return result;
    }

    /// <summary>
    /// Core pipeline for every POST in this class: alive check, serialize to a buffer, post, buffer
    /// the response, then map the status code to a result or an exception.
    /// </summary>
    public async Task<TR> ExecuteRequestAsync<TR>(Action<Stream> requestSerializer, MediaTypeHeaderValue contentType, string relativePath, Func<Stream, TR>? deserialize)
    {
      ThrowIfServerIsNotAlive();

      // Declared outside the try so the finally block can dispose it; it stays null if PostAsync
      // throws, hence the null-conditional dispose.
      HttpResponseMessage result = null;

      // One buffer serves twice: first it holds the request body, then it is cleared and refilled
      // with the response body. Its 1024 is only an initial capacity.
      using (var ms = new MemoryStream(1024))
      {
        // The delegate must write the complete body synchronously before returning. Its exceptions
        // propagate to the caller before any request is sent.
        requestSerializer(ms);

        // ToArray copies the bytes, so clearing ms later for the response does not alter the
        // content being sent.
        using (var content = new ByteArrayContent(ms.ToArray()))
        {
          content.Headers.ContentType = contentType;

          try
          {
            try
            {
              // Network errors, cancellations and timeouts propagate to the caller unchanged,
              // without any status mapping.
              result = await m_HttpClient.PostAsync(BaseUri?.ToString() + relativePath, content);
            }
            catch (Exception)
            {
              throw;
            }

            // SetLength(0) discards the request bytes, the whole response body is copied in, and
            // the position is rewound. Without the rewind, both the deserializer and
            // GetExceptionMessage would start reading at the end and see nothing.
            ms.SetLength(0);
            await result.Content.CopyToAsync(ms);
            ms.Position = 0;

            // Only 200 counts as success. Any other 2xx, such as 201 or 204, falls to the default
            // branch and throws like an error.
            switch (result.StatusCode)
            {
              case System.Net.HttpStatusCode.OK:
                // The deserializer runs while the buffer is still alive and must not keep the
                // stream, because ms is disposed when this method returns. With no deserializer
                // the result is default(TR), and the body is ignored.
                return deserialize != null ? deserialize(ms) : default;
              case System.Net.HttpStatusCode.InternalServerError:
                // Status 500 becomes a CommunicationException and 401 an
                // UnauthorizedAccessException; every other status becomes a plain Exception. Each
                // carries the message extracted by GetExceptionMessage.
                throw new CommunicationException(GetExceptionMessage(ms, result.StatusCode));
              case System.Net.HttpStatusCode.Unauthorized:
                throw new UnauthorizedAccessException(GetExceptionMessage(ms, result.StatusCode));
              default:
                throw new Exception(GetExceptionMessage(ms, result.StatusCode));
            }
          }
          finally
          {
            // Disposed manually rather than with using, because result is still null when
            // PostAsync itself throws.
            result?.Dispose();
          }
        }
      }
    }

    /// <summary>
    /// First tries to read the body as the server's XML error document and returns its Message. If
    /// that fails for any reason, it returns the status name plus the raw body, e.g. "HttpResult:
    /// BadRequest; Message: " followed by the body text.
    /// </summary>
    private string GetExceptionMessage(MemoryStream ms, HttpStatusCode hsc)
    {
      try
      {
        ms.Position = 0;
        IReader reader = new RalrovoXmlSerializer(ms);
        ErrorResult er = reader.ReadRoot<ErrorResult>("http://dev.vendor.example/scada/error-reporting", "errorResult");

        return er.Message;
      }
      catch
      {
        // Rewinds because the failed XML read may have moved the position. Disposing the
        // StreamReader also disposes ms; the caller only throws afterwards, and its using block
        // disposes the MemoryStream again, which MemoryStream tolerates.
        ms.Position = 0;
        string result = "";

        using (StreamReader sr = new StreamReader(ms))
        {
          result = string.Format("HttpResult: {0}; Message: {1}", hsc.ToString(), sr.ReadToEnd());
        }

        return result;
      }
    }
    #endregion

    #region DOWNLOADY

    #region STARÉ KONCEPCE

    /// <summary>
    /// Sends the given credentials as DataContract JSON and reads an XML project list. Non-200
    /// statuses throw through the core pipeline.
    /// </summary>
    public async Task<ProjectList> DownloadProjectListAsync(ServerCredentials credentials)
    {
      var request = new GetProjectListRequest
      {
        Credentials = credentials
      };

      var ppl = await ExecuteRequestAsync(request, "api/get/projectList?format=xml",
        stream =>
        {
          var reader = new RalrovoXmlSerializer(stream);
          return reader.ReadRoot<ProjectList>("http://dev.vendor.example/scada/projects", "getProjectListResult");
        });

      return ppl;
    }

    /// <summary>
    /// includeServerMonitoring is only forwarded as a request flag; the stats come back as XML
    /// under the server-stats root.
    /// </summary>
    public async Task<ServerStats> DownloadServerStatsAsync(ServerCredentials credentials, bool includeServerMonitoring)
    {
      GetServerStatsRequest request = new GetServerStatsRequest
      {
        Credentials = credentials,
        IncludeServerMonitoring = includeServerMonitoring
      };

      ServerStats serverStats = await ExecuteRequestAsync(request, "api/get/serverStats?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<ServerStats>("http://dev.vendor.example/scada/srv-stats", "getServerStatsResult");
      });

      return serverStats;
    }

    /// <summary>
    /// Kontrola hodnoty přihlašovacího klíče. Výsledek kontroly a parametry impersonace (pokud je povolena) jsou vráceny ve výsledném objektu.
    /// </summary>
    public Task<AuthenticationResponse> CheckCredentialsAsync(ServerCredentials credentials)
    {
      // Uses only the credentials passed in and leaves the stored credentials untouched; compare
      // CheckCredentialsAndUpdateTokenAsync.
      CheckCredentialsRequest request = new CheckCredentialsRequest
      {
        Credentials = credentials
      };

      return CheckCredentialsAsync(request);
    }

    /// <summary>
    /// Kontrola hodnoty přihlašovacího klíče. Výsledek kontroly a parametry impersonace (pokud je povolena) jsou vráceny ve výsledném objektu. Zároveň jsou přihlašovací parametry v klientovi aktualizovány (pokud je odpověď OK).
    /// </summary>
    public async Task<AuthenticationResponse> CheckCredentialsAndUpdateTokenAsync(ServerCredentials credentials)
    {
      CheckCredentialsRequest request = new CheckCredentialsRequest
      {
        Credentials = credentials
      };

      AuthenticationResponse response = await CheckCredentialsAsync(request);
      // Replaces the stored credentials with a token-only set built from the response. Later
      // overloads without credentials and LogoutAsync(bool) then use this token. The replacement
      // happens on every 200 response, whatever Token holds, and a failed call throws before this
      // line, leaving the old credentials in place.
      m_Credentials = new ServerCredentials(response.Token);

      return response;
    }

    /// <summary>
    /// Shared by both credential checks above; the response is read from the checkCredentialsResult
    /// root in the auth namespace.
    /// </summary>
    public

      async Task<AuthenticationResponse> CheckCredentialsAsync(CheckCredentialsRequest request)
    {
      AuthenticationResponse response = await ExecuteRequestAsync(request, "api/checkCredentials?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<AuthenticationResponse>("http://dev.vendor.example/auth", "checkCredentialsResult");
      });

      return response;
    }

    /// <summary>
    /// Kontrola hodnoty přihlašovacího klíče (vč. impersonace daného klíče - je serverem simulováno přihlášení za uživatele uvedeného v klíči). Výsledek kontroly a parametry impersonace (pokud je povolena) jsou vráceny ve výsledném objektu.
    /// </summary>
    public async Task<AuthenticationResponse> CheckCredentialsImpersonAsync(CheckCredentialsImpersonRequest request)
    {
      // Reads the same response root as the plain check, but posts to the impersonation route.
      AuthenticationResponse response = await ExecuteRequestAsync(request, "api/checkCredentialsImperson?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<AuthenticationResponse>("http://dev.vendor.example/auth", "checkCredentialsResult");
      });

      return response;
    }

    /// <summary>
    /// Invalidace přihlašovacího klíče - přihlašovací klíč bude následně na serveru neplatný.
    /// </summary>
    public Task<bool> InvalidateCredentialsAsync(ServerCredentials credentials)
    {
      InvalidateCredentialsRequest request = new InvalidateCredentialsRequest
      {
        Credentials = credentials
      };
      return InvalidateCredentialsAsync(request);
    }

    /// <summary>
    /// Invalidace přihlašovacího klíče - přihlašovací klíč bude následně na serveru neplatný.
    /// </summary>
    public async Task<bool> InvalidateCredentialsAsync(InvalidateCredentialsRequest request)
    {
      // The deserializer ignores the body and returns true, so every 200 answer gives true. Any
      // other status throws, so this method never returns false.
      bool returnValue = await ExecuteRequestAsync(request, "api/invalidateCredentials?format=xml", stream =>
      {
        return true;
      });

      return returnValue;
    }

    /// <summary>
    /// Explicitní logout na serveru
    /// </summary>
    public async Task LogoutAsync(LogoutRequest request)
    {
      // No deserializer is given, so the response body is ignored; only a non-200 status is
      // reported, as an exception.
      _ = await ExecuteRequestAsync<object, LogoutRequest>(request, "api/logout?format=xml", null);
    }

    /// <summary>
    /// Explicitní logout na serveru (použije předchvíli realizované přihlašovací údaje)
    /// </summary>
    public async Task LogoutAsync(bool isTimeoutLogout)
    {
      // Sends whatever the last CheckCredentialsAndUpdateTokenAsync or Credentials setter stored,
      // so the token and the timeout flag travel together in one request.
      var request = new LogoutRequest
      {
        Credentials = m_Credentials,
        IsTimeoutLogout = isTimeoutLogout
      };
      await LogoutAsync(request);
    }

    public Task<ProjectCollection> DownloadProjectsAsync(ServerCredentials credentials)
    {
      GetProjectsRequest request = new GetProjectsRequest()
      {
        Credentials = credentials
      };

      return DownloadProjectsAsync(request);
    }

    /// <summary>
    /// Reads the stored credentials at call time, so results depend on the most recent token
    /// update.
    /// </summary>
    public Task<ProjectCollection> DownloadProjectsAsync()
    {
      GetProjectsRequest request = new GetProjectsRequest()
      {
        Credentials = m_Credentials
      };

      return DownloadProjectsAsync(request);
    }

    public async Task<ProjectCollection> DownloadProjectsAsync(GetProjectsRequest request)
    {
      ProjectCollection projects = await ExecuteRequestAsync(request, "api/get/projects?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<ProjectCollection>("http://dev.vendor.example/scada/projects", "getProjectsResult");
      });

      return projects;
    }

    public async Task<ProjectStats> DownloadProjectStatsAsync(GetProjectStatsRequest request)
    {
      ProjectStats projectStats = await ExecuteRequestAsync(request, "api/get/projectStats?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<ProjectStats>("http://dev.vendor.example/scada/proj-stats", "getProjectStatsResult");
      });

      return projectStats;
    }

    /// <summary>
    /// Stažení popisovačů datových bodů projektu (bez hodnot). Požadavek je realizován postupným stažením po částech.
    /// </summary>
    /// <param name="credentials">Kredenciály.</param>
    /// <param name="projectId">Identifikační klíč projektu.</param>
    /// <returns>Vrací Task, jehož výsledek jsou popisovače datových bodů projektu.</returns>
    public async Task<DataPointDescriptor[]> DownloadProjectDataPointsAsync(ServerCredentials credentials, Guid projectId)
    {
      // Requests pages of 2000 data point descriptors, starting from the request's default Offset,
      // and feeds each response's NextOffset into the next request.
      GetProjectByPartsRequest request = new GetProjectByPartsRequest
      {
        Credentials = credentials,
        ProjectId = projectId,
        Count = 2000,
        Part = GetProjectByPartsRequest.PartType.DataPoints
      };

      List<DataPointDescriptor> result = new List<DataPointDescriptor>(100);
      ProjectByPartsResult partOfData;

      // The loop stops when NextOffset is zero or negative. If the server answers with NextOffset
      // 2000, then 4000, then 0, three calls are made, and all three pages are appended in the
      // order received.
      do
      {
        partOfData = await ExecuteRequestAsync(request, "api/get/projectByParts?format=xml",
          stream =>
          {
            var reader = new RalrovoXmlSerializer(stream);
            return reader.ReadRoot<ProjectByPartsResult>("http://dev.vendor.example/scada/datapoints", "getProjectByPartsResult");
          });

        // Every page must carry a non-null DpDescriptors, because AddRange throws
        // ArgumentNullException on null.
        result.AddRange(partOfData.DpDescriptors);

        // Mutating the same request object is what advances the paging; no new request is built
        // per page.
        request.Offset = partOfData.NextOffset;
      }

      while (partOfData.NextOffset > 0);

      return result.ToArray();
    }

    /// <summary>
    /// Stažení části obsahu definice projektu.
    /// </summary>
    /// <param name="request">Požadavek.</param>
    /// <returns>Vrací Task, jehož výsledek je vrácená část jednotlivých seznamů.</returns>
    public async Task<ProjectByPartsResult> DownloadProjectByPartsAsync(GetProjectByPartsRequest request)
    {
      // Fetches a single page with no looping; the caller pages by copying NextOffset into Offset
      // itself.
      ProjectByPartsResult result = await ExecuteRequestAsync(request, "api/get/projectByParts?format=xml",
        stream =>
        {
          var reader = new RalrovoXmlSerializer(stream);
          return reader.ReadRoot<ProjectByPartsResult>("http://dev.vendor.example/scada/datapoints", "getProjectByPartsResult");
        });

      return result;
    }

    /// <summary>
    /// Uses the admin route with the stored credentials and reads the data points as XML.
    /// </summary>
    public async Task<DataPointsCollection> DownloadProjectDataAsync(Guid projectId)
    {
      var request = new GetProjectDataRequest
      {
        Credentials = m_Credentials,
        ProjectId = projectId
      };

      DataPointsCollection dataPoints = await ExecuteRequestAsync(request, "api/admin/get/projectData?format=xml",
        stream =>
        {
          var reader = new RalrovoXmlSerializer(stream);
          return reader.ReadRoot<DataPointsCollection>("http://dev.vendor.example/scada/datapoints", "getProjectDataResult");
        });

      return dataPoints;
    }

    public async Task<ChartTemplate> DownloadChartAsync(GetChartRequest request)
    {
      ChartTemplate chartResult = await ExecuteRequestAsync(request, "api/get/chart?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<ChartTemplate>("http://dev.vendor.example/scada/charts", "chartTemplate");
      });

      return chartResult;
    }

    /// <summary>
    /// Alarms are read from the datapoints namespace with the root element "alarms".
    /// </summary>
    public async Task<CurrentAlarms> DownloadAlarmsAsync(GetAlarmsRequest request)
    {
      var alarm = await ExecuteRequestAsync(request, "api/get/alarms?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<CurrentAlarms>("http://dev.vendor.example/scada/datapoints", "alarms");
      });

      return alarm;
    }

    /// <summary>
    /// Unlike the helpers above, it writes the request body with the project XML serializer and
    /// sends it as text/xml. The typed result is returned as object.
    /// </summary>
    private async Task<object?> DDPInternalHelperAsync(IRalrovoSerializable request)
    {
        FilteredDataPoints result = await ExecuteRequestAsync(
          requestSerializer: stream =>
          {
            var writer = new RalrovoXmlSerializer(stream);
            writer.WriteRoot("http://dev.vendor.example/scada/request", "getDataPointsFilterByRequest", request);
          },
          contentType: "text/xml",
          relativePath: "api/get/dataPoints/filterBy?format=xml",
          deserialize: stream =>
          {
            var reader = new RalrovoXmlSerializer(stream);
            return reader.ReadRoot<FilteredDataPoints>("http://dev.vendor.example/scada/datapoints", "dps");
          }
        );

        return result;
    }

    public async Task<AlarmHistory> DownloadAlarmHistoryAsync(GetAlarmHistoryRequest request)
    {
      AlarmHistory hist = await ExecuteRequestAsync(request, "api/get/alarmHistory?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<AlarmHistory>("http://dev.vendor.example/scada/alarms", "getAlarmHistoryResult");
      });

      return hist;
    }

    /// <summary>
    /// ReadAbstractRoot lets the root element resolve to a concrete property type. If the result is
    /// not a DPValueProperty, the as-cast yields null instead of throwing.
    /// </summary>
    public async Task<DPValueProperty> DownloadHistoryAsync(GetHistoryRequest request)
    {
      DPValueProperty dpHistory = await ExecuteRequestAsync(request, "api/get/history?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        var propertyValue = reader.ReadAbstractRoot("http://dev.vendor.example/scada/history", "getHistoryResult", new object[1]);
        return propertyValue as DPValueProperty;
      });

      return dpHistory;
    }

    /// <summary>
    /// Posts a delete request to the remove route; no deserializer is given, so only a non-200
    /// status surfaces, as an exception.
    /// </summary>
    public async Task DownloadRemoveHistoryAsync(DeleteHistoryRequest request)
    {
      _ = await ExecuteRequestAsync<object, DeleteHistoryRequest>(request, "api/remove/history?format=xml", null);
    }

    /// <summary>
    /// Returns a collection rather than a single property, read from the root
    /// getHistorySpecificResult.
    /// </summary>
    public async Task<DPValuePropertyCollection> DownloadHistorySpecificAsync(GetHistorySpecificRequest request)
    {
      DPValuePropertyCollection dpHistory = await ExecuteRequestAsync(request, "api/get/history/specific?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        DPValuePropertyCollection propertyValue = reader.ReadRoot<DPValuePropertyCollection>("http://dev.vendor.example/scada/history",
          "getHistorySpecificResult");
        return propertyValue;
      });

      return dpHistory;
    }

    public async Task<DPValuePropertyCollection> DownloadHistoryTransformedAsync(GetHistoryTransformedRequest request)
    {
      DPValuePropertyCollection dpHistory = await ExecuteRequestAsync(request,
        "api/get/history/transformed?format=xml",
        stream =>
        {
          var reader = new RalrovoXmlSerializer(stream);
          DPValuePropertyCollection propertyValue = reader.ReadRoot<DPValuePropertyCollection>("http://dev.vendor.example/scada/history",
            "getHistoryTransformedResult");
          return propertyValue;
        });

      return dpHistory;
    }

    public async Task<EventHistory> DownloadEventHistoryAsync(GetEventHistoryRequest request)
    {
      EventHistory hist = await ExecuteRequestAsync(request, "api/get/eventHistory?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<EventHistory>("http://dev.vendor.example/scada/events", "getEventHistoryResult");
      });

      return hist;
    }

    /// <summary>
    /// Asks for at most 2000 values from the given offset with the stored credentials; callers page
    /// by calling again with a larger offset.
    /// </summary>
    public Task<DataPointValues> DownloadValuesAsync(Guid projectId, int offset)
    {
      GetValuesRequest request = new GetValuesRequest
      {
        Credentials = m_Credentials,
        ProjectId = projectId,
        Offset = offset,
        Count = 2000
      };

      return DownloadValuesAsync(request);
    }

    public async Task<DataPointValues> DownloadValuesAsync(GetValuesRequest request)
    {
      DataPointValues values = await ExecuteRequestAsync(request, "api/get/values?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<DataPointValues>("http://dev.vendor.example/scada/datapoints", "values");
      });

      return values;
    }

    /// <summary>
    /// Validates before any network call: a null array throws ArgumentNullException and an empty
    /// one throws ArgumentOutOfRangeException.
    /// </summary>
    public Task<ExplicitDataPointValues> DownloadValuesAsync(ServerCredentials credentials, DataPointsOfProject[] dataPoints, string[] propNamesToSerialize, int offset, int count)
    {
      if (dataPoints == null)
        throw new ArgumentNullException("data");

      if (dataPoints.Length == 0)
        throw new ArgumentOutOfRangeException("data", "At least one item must be specified.");

      GetValuesRequest request = new GetValuesRequest
      {
        Credentials = credentials,
        DataPoints = dataPoints,
        PropNamesToSerialize = propNamesToSerialize,
        Offset = offset,
        Count = count
      };

      return DownloadValuesExplicitlyAsync(request);
    }

    public Task<ExplicitDataPointValues> DownloadValuesExplicitlyAsync(GetValuesRequest request)
    {
      return DownloadValuesExplicitlyAsync(request, "api/get/values?format=xml");
    }

    /// <summary>
    /// Lets a caller reuse the same request and the same XML reading against a different route.
    /// </summary>
    public Task<ExplicitDataPointValues> DownloadValuesExplicitlyAsync(GetValuesRequest request, string relativePath)
    {
      return ExecuteRequestAsync(request, relativePath, stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<ExplicitDataPointValues>("http://dev.vendor.example/scada/datapoints", "values");
      });
    }
    #endregion

    #endregion

    #region UPLOADY

    /// <summary>
    /// Pairs the actions with the stored credentials read at call time.
    /// </summary>
    public Task ExecuteActionsAsync(ActionDefinitions actions)
    {
      ExecuteActionsRequest request = new ExecuteActionsRequest(m_Credentials, actions);
      return ExecuteActionsAsync(request);
    }

    public Task ExecuteActionsAsync(ExecuteActionsRequest request)
    {
      return ExecuteActionsAsync(request, "api/set/executeActions?format=xml");
    }

    /// <summary>
    /// The request is written as XML and sent as text/xml; the response body is ignored, and only a
    /// non-200 status throws.
    /// </summary>
    public async Task ExecuteActionsAsync(ExecuteActionsRequest request, string relativePath)
    {
      _ = await ExecuteRequestAsync<object>(stream =>
      {
        var writer = new RalrovoXmlSerializer(stream);
        writer.WriteRoot("http://dev.vendor.example/scada/action-defs", "executeActionsRequest", request);
      }, "text/xml", relativePath, null);
    }

    /// <summary>
    /// Builds the request from the stored credentials and the values, sent as XML to the set-values
    /// route, with no response read back.
    /// </summary>
    public async Task SetPropertiesDirectlyAsync(DataPointValues dataPointValues)
    {
      SetValuesRequest request = new SetValuesRequest(m_Credentials, dataPointValues);

      _ = await ExecuteRequestAsync<object>(stream =>
      {
        var writer = new RalrovoXmlSerializer(stream);
        writer.WriteRoot("http://dev.vendor.example/scada/datapoints", "setValuesRequest", request);
      }, "text/xml", "api/set/values?format=xml", null);
    }

    public Task ExecuteAlarmOperationsAsync(AlarmOperations alarmOperations)
    {
      ExecuteAlarmOperationsRequest request = new ExecuteAlarmOperationsRequest(m_Credentials, alarmOperations);
      return ExecuteAlarmOperationsAsync(request);
    }

    /// <summary>
    ///Provedení operací nad alarmy.
    /// </summary>
    public async Task ExecuteAlarmOperationsAsync(ExecuteAlarmOperationsRequest request)
    {
      _ = await ExecuteRequestAsync<object>(stream =>
      {
        var writer = new RalrovoXmlSerializer(stream);
        writer.WriteRoot("http://dev.vendor.example/scada/alarm-ops", "executeAlarmOpsRequest", request);
      }, "text/xml", "api/set/executeAlarmOps?format=xml", null);
    }

    public Task SetProjectStateAsync(Guid projectId, ProjectStateCommand command)
    {
      SetProjectStateRequest request = new SetProjectStateRequest
      {
        Credentials = m_Credentials,
        ProjectId = projectId,
        Command = command
      };

      return SetProjectStateAsync(request);
    }

    /// <summary>
    /// Nastavení požadovaného stavu projektu
    /// </summary>
    public async Task SetProjectStateAsync(SetProjectStateRequest request)
    {
      _ = await ExecuteRequestAsync<object, SetProjectStateRequest>(request, "api/admin/set/projectState?format=xml", null);
    }

    public async Task SetProjectDataAsync(SetProjectDataRequest request)
    {
      _ = await ExecuteRequestAsync<object>(stream =>
      {
        var writer = new RalrovoXmlSerializer(stream);
        writer.WriteRoot("http://dev.vendor.example/scada/datapoints", "setProjectDataRequest", request);
      }, "text/xml", "api/admin/set/projectData?format=xml", null);
    }

    /// <summary>
    /// Copies the caller's parts, so the caller's array is not changed, and appends the stored
    /// token as a form field named token. It then encodes everything as multipart with the given
    /// encoding and posts it with the encoder's content type. Credentials must be set first,
    /// because Credentials.Token is read directly.
    /// </summary>
    public async Task<SetChartResult> SetChartAsync(HttpMultipartFormData[] chartData, Encoding encoding)
    {
      List<HttpMultipartFormData> chartData2 = new List<HttpMultipartFormData>(chartData);
      chartData2.Add(new HttpMultipartFormData() { Name = "token", ContentType = "text", Content = encoding.GetBytes(Credentials.Token) });

      // Only contentType is passed on; the boundary output is not used further in this method.
      var requestStream = HttpMultipartFormParser.Encode(chartData2.ToArray(), encoding, out var boundary, out var contentType);

      SetChartResult result = await ExecuteRequestAsync(stream =>
      {
        // Copies requestStream from its current position into the pipeline's buffer.
        requestStream.CopyTo(stream);
      }, contentType, "api/set/chart?format=xml",
      responseStream =>
      {
        var reader = new RalrovoXmlSerializer(responseStream);
        return reader.ReadRoot<SetChartResult>("http://dev.vendor.example/scada/charts", "setChartResult");
      });

      return result;
    }

    /// <summary>
    /// Builds a prototype of valuePropertyType by calling its constructor with one null argument.
    /// The prototype's history value writer is handed to the XML serializer under the histValWriter
    /// key before the request is written.
    /// </summary>
    public async Task UploadHistoryAsync(SetHistoryRequest request, Type valuePropertyType)
    {
      if (valuePropertyType == null)
        throw new ArgumentNullException(nameof(valuePropertyType));

      DPValueProperty? propertyPrototype;

      try
      {
        // Any failure here becomes one ArgumentException: no matching constructor, a throwing
        // constructor, or a type that is not a DPValueProperty. The inner null check is caught and
        // rethrown the same way.
        propertyPrototype = Activator.CreateInstance(valuePropertyType, new object?[] { null }) as DPValueProperty;

        if (propertyPrototype == null)
          throw new ArgumentNullException(nameof(propertyPrototype));
      }
      catch
      {
        throw new ArgumentException("Unable to create property prototype.");
      }

      _ = await ExecuteRequestAsync<object>(
        stream =>
        {
          var writer = new RalrovoXmlSerializer(stream);
          writer.SerializationParameters.SetData("histValWriter", propertyPrototype.GetHistoryValueWriterPublic());
          writer.WriteRoot("http://dev.vendor.example/scada/history", "setHistoryRequest", request);
        }, "text/xml", "api/set/history?format=xml", null);
    }

    /// <summary>
    /// Same prototype and writer setup as UploadHistoryAsync; only the root element and the route
    /// differ.
    /// </summary>
    public async Task UploadReplaceHistoryAsync(ReplaceHistoryRequest request, Type valuePropertyType)
    {
      if (valuePropertyType == null)
        throw new ArgumentNullException(nameof(valuePropertyType));

      DPValueProperty? propertyPrototype;

      try
      {
        propertyPrototype = Activator.CreateInstance(valuePropertyType, new object?[] { null }) as DPValueProperty;

        if (propertyPrototype == null)
          throw new ArgumentNullException(nameof(propertyPrototype));
      }
      catch
      {
        throw new ArgumentException("Unable to create property prototype.");
      }

      _ = await ExecuteRequestAsync<object>(
        stream =>
        {
          var writer = new RalrovoXmlSerializer(stream);
          writer.SerializationParameters.SetData("histValWriter", propertyPrototype.GetHistoryValueWriterPublic());
          writer.WriteRoot("http://dev.vendor.example/scada/history", "replaceHistoryRequest", request);
        }, "text/xml", "api/replace/history?format=xml", null);
    }

    public async Task RemoveChartAsync(RemoveChartRequest request)
    {
      _ = await ExecuteRequestAsync<object, RemoveChartRequest>(request, "api/remove/chart?format=xml", null);
    }

    public async Task RemoveAllChartsAsync(RemoveAllChartsRequest request)
    {
      _ = await ExecuteRequestAsync<object, RemoveAllChartsRequest>(request, "api/remove/allCharts?format=xml", null);
    }

    /// <summary>
    /// Generic form of the older routes: the request is sent as DataContract JSON, and the response
    /// is read as XML from the namespace and root element the caller names.
    /// </summary>
    public async Task<TRES> DownloadGeneralRequestAsync<TREQ, TRES>(TREQ request, string uriPostfix, string rootNamespace,
      string rootElement)
      where TREQ : RequestBase
      where TRES : IRalrovoSerializable
    {
      TRES result = await ExecuteRequestAsync(request, uriPostfix, stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<TRES>(rootNamespace, rootElement);
      });

      return result;
    }

    /// <summary>
    /// Reads user-store records from the XML root getUserStoreRecordsResult; the v2 variant below
    /// wraps the same result in a GlobalResponse.
    /// </summary>
    public async Task<UserStoreResult> DownloadUserStoreRecords(UserStoreGetRecordsV2 request)
    {
      var history = await ExecuteRequestAsync(request, "api/userStore/get/records?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<UserStoreResult>("http://dev.vendor.example/scada/user-store", "getUserStoreRecordsResult");
      });

      return history;
    }

    #endregion

    #region RezimUvolnovani

    /// <summary>
    /// After Dispose, requests fail because the HttpClient is disposed. Exceptions during disposal
    /// are swallowed.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// With disposing false nothing happens; only the managed HttpClient is released.
    /// </summary>
    protected void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          m_HttpClient.Dispose();
        }
        catch { }
      }
    }
    #endregion
    #region DOMAIN WRAPPER METODY

    /// <summary>
    /// Public mutable struct whose only field is a stream.
    /// </summary>
    public struct GeneralDataResponse
    {
      public System.IO.Stream Content;
    }

    /// <summary>
    /// Tries the v2 authenticate route first. Any exception from it, including non-200 statuses and
    /// deserialization errors, falls back to the older checkCredentials route with request.Data.
    /// The fallback reports code 0 "OK" with Login, Token and Username (taken from Login) only when
    /// both Token and Login are non-null, and code 1000 "ERROR" with null Data otherwise.
    /// Exceptions from the fallback propagate.
    /// </summary>
    public async Task<GlobalResponse<RALROVO.DomainWrapper.Client.DomainWrapperClient.Ds2AuthenticateResult>> V2AuthenticateAsync(GlobalRequest<CheckCredentialsRequest> request)
    {
      try
      {
        var result = await ExecuteRequestAsync(request, "api/v2/get/authenticate?format=xml", stream =>
        {
          var reader = new RalrovoXmlSerializer(stream);
          return reader.ReadRoot<GlobalResponse<RALROVO.DomainWrapper.Client.DomainWrapperClient.Ds2AuthenticateResult>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot);
        });
        return result;
      }
      catch
      {
        var result = await CheckCredentialsAsync(request.Data);
        var response = result.Token != null && result.Login != null;
        return new GlobalResponse<RALROVO.DomainWrapper.Client.DomainWrapperClient.Ds2AuthenticateResult>() { Result = new Result() { Code = response? 0: 1000, CodeTxt = response? "OK": "ERROR" },
          Data = response ? new RALROVO.DomainWrapper.Client.DomainWrapperClient.Ds2AuthenticateResult() { Login = result.Login, Token = result.Token, Username = result.Login }: null };
      }
    }

    /// <summary>
    /// Every v2 route wraps its payload in a GlobalResponse envelope read from one shared namespace
    /// and the default root name.
    /// </summary>
    public async Task<GlobalResponse<RALROVO.DomainWrapper.Client.DomainWrapperClient.Ds2AuthInfoResult>> V2AuthInfoAsync(GlobalRequest<GetAuthInfoRequestV2> request)
    {
      var result = await ExecuteRequestAsync(request, "api/v2/get/authInfo?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<GlobalResponse<RALROVO.DomainWrapper.Client.DomainWrapperClient.Ds2AuthInfoResult>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot);
      });

      return result;
    }

    /// <summary>
    /// Uses the same envelope with EmptyData; the outcome is in the envelope's result, not in a
    /// payload.
    /// </summary>
    public async Task<GlobalResponse<EmptyData>> V2ChangePasswordAsync(GlobalRequest<ChangePasswordRequest> request)
    {
      var result = await ExecuteRequestAsync(request, "api/v2/get/changePassword?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<GlobalResponse<EmptyData>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot);
      });

      return result;
    }

    public async Task<GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>> V2GetDomainAuthPolicyAsync(GlobalRequest<GetDomainAuthPolicyRequestV2> request)
    {
      var result = await ExecuteRequestAsync(request, "api/v2/get/domainAuthPolicy?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot);
      });

      return result;
    }

    /// <summary>
    /// The v2 history reply arrives inside the envelope rather than as the older getHistoryResult
    /// root.
    /// </summary>
    public async Task<GlobalResponse<GetHistoryResponseV2>> V2DownloadHistoryAsync(GlobalRequest<GetHistoryRequestV2> request)
    {
      GlobalResponse<GetHistoryResponseV2> result = await ExecuteRequestAsync(request, "api/v2/get/history?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<GlobalResponse<GetHistoryResponseV2>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot);
      });

      return result;
    }

    /// <summary>
    /// Reads the same payload type as DownloadUserStoreRecords, but wrapped in the v2 envelope.
    /// </summary>
    public async Task<GlobalResponse<UserStoreResult>> V2DownloadUserStoreRecords(GlobalRequest<UserStoreGetRecordsV2> request)
    {
      var history = await ExecuteRequestAsync(request, "api/v2/userStore/get/records?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<GlobalResponse<UserStoreResult>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<UserStoreResult>.DefaultNameForRoot);
      });

      return history;
    }

    /// <summary>
    /// Reads the v2 envelope of project stats, with the root name taken from
    /// GlobalResponse&lt;ProjectStats&gt;.
    /// </summary>
    public async Task<GlobalResponse<ProjectStats>> V2DownloadProjectStatsAsync(GlobalRequest<GetProjectStatsRequest> request)
    {
      GlobalResponse<ProjectStats> result = await ExecuteRequestAsync(request, "api/v2/get/projectStats?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<GlobalResponse<ProjectStats>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<ProjectStats>.DefaultNameForRoot);
      });

      return result;
    }

    /// <summary>
    /// The admin project routes below (stop, reload properties, reload data, start, unload) all
    /// return an EmptyData envelope and differ only in route.
    /// </summary>
    public async Task<GlobalResponse<EmptyData>> V2StopProjectAsync(GlobalRequest<StopProjectRequestV2> request)
    {
      GlobalResponse<EmptyData> result = await ExecuteRequestAsync(request, "api/v2/admin/stopproject?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<GlobalResponse<EmptyData>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot);
      });

      return result;
    }

    public async Task<GlobalResponse<EmptyData>> V2ReloadProjectPropertiesAsync(GlobalRequest<ReloadProjectPropertiesRequestV2> request)
    {
      GlobalResponse<EmptyData> result = await ExecuteRequestAsync(request, "api/v2/admin/reloadprojectproperties?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<GlobalResponse<EmptyData>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot);
      });

      return result;
    }

    public async Task<GlobalResponse<EmptyData>> V2ReloadProjectDataAsync(GlobalRequest<ReloadProjectDataRequestV2> request)
    {
      GlobalResponse<EmptyData> result = await ExecuteRequestAsync(request, "api/v2/admin/reloadprojectdata?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<GlobalResponse<EmptyData>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot);
      });

      return result;
    }

    public async Task<GlobalResponse<EmptyData>> V2StartProjectAsync(GlobalRequest<StartProjectRequestV2> request)
    {
      GlobalResponse<EmptyData> result = await ExecuteRequestAsync(request, "api/v2/admin/startproject?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<GlobalResponse<EmptyData>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot);
      });

      return result;
    }

    public async Task<GlobalResponse<EmptyData>> V2UnloadProjectAsync(GlobalRequest<UnloadProjectRequestV2> request)
    {
      GlobalResponse<EmptyData> result = await ExecuteRequestAsync(request, "api/v2/admin/unloadproject?format=xml", stream =>
      {
        var reader = new RalrovoXmlSerializer(stream);
        return reader.ReadRoot<GlobalResponse<EmptyData>>("http://dev.vendor.example/core/globalRequestResponse", GlobalResponse<EmptyData>.DefaultNameForRoot);
      });

      return result;
    }

    /// <summary>
    /// v3 calls send and read JSON through the Newtonsoft helper, but still use the same core
    /// pipeline and status mapping as the XML routes.
    /// </summary>
    public async Task<ResponseV3<PingOutputV3>> V3PingAsync(RequestV3<PingInputV3> request)
    {
      var result = await V3ExecuteRequestAsync(request, "api/v3/ping?format=json", stream =>
      {
        return NewtonsoftHelper.DeserializeFromStream<ResponseV3<PingOutputV3>>(stream);
      });

      return result;
    }

    /// <summary>
    /// Reads the v3 history reply as JSON.
    /// </summary>
    public async Task<ResponseV3<GetHistoryResponseV3>> V3DownloadHistoryAsync(RequestV3<GetHistoryRequestV3> request)
    {
      var result = await V3ExecuteRequestAsync(request, "api/v3/get/history?format=json", stream =>
      {
        return NewtonsoftHelper.DeserializeFromStream<ResponseV3<GetHistoryResponseV3>>(stream);
      });

      return result;
    }

    public async Task<ResponseV3<GetHistoryTransformedResponseV3>> V3DownloadHistoryTransformedAsync(RequestV3<GetHistoryTransformedRequestV3> request)
    {
      var result = await V3ExecuteRequestAsync(request, "api/v3/get/history/transformed?format=json", stream =>
      {
        return NewtonsoftHelper.DeserializeFromStream<ResponseV3<GetHistoryTransformedResponseV3>>(stream);
      });

      return result;
    }

    /// <summary>
    /// The request carries only the base v3 data.
    /// </summary>
    public async Task<ResponseV3<GetLicenceInfoResponseV3>> V3DownloadLicenceInfoAsync(RequestV3<BaseRequestDataV3> request)
    {
      var result = await V3ExecuteRequestAsync(request, "api/v3/get/licenceInfo?format=json", stream =>
      {
        return NewtonsoftHelper.DeserializeFromStream<ResponseV3<GetLicenceInfoResponseV3>>(stream);
      });

      return result;
    }

    /// <summary>
    /// Same as the DataContract overload, but serializes with the Newtonsoft helper. On a non-200
    /// status, the message still comes from GetExceptionMessage, which falls back to the raw body
    /// when it is not the XML error document.
    /// </summary>
    public Task<TR> V3ExecuteRequestAsync<TR, T>(T request, string relativePath, Func<Stream, TR>? deserialize)
    {
      return ExecuteRequestAsync<TR>(
        stream =>
        {
          NewtonsoftHelper.SerializeToStream(request, stream);
        },
        "application/json", relativePath, deserialize);
    }

    /// <summary>
    /// Asynchronous like the others, despite having neither a V3 prefix nor an Async suffix.
    /// </summary>
    public async Task<ResponseV3<GetNewVersionInfoResponseV3>> GetNewVersionInfo(RequestV3<GetNewVersionInfoRequestV3> request)
    {
      var result = await V3ExecuteRequestAsync(request, "api/v3/get/newVersionInfo?format=json", stream =>
      {
        return NewtonsoftHelper.DeserializeFromStream<ResponseV3<GetNewVersionInfoResponseV3>>(stream);
      });

      return result;
    }

    /// <summary>
    /// Reads the favourites list as a v3 JSON response.
    /// </summary>
    public async Task<ResponseV3<GetFavoritesResponseV3>> V3DownloadGetFavoritesAsync(RequestV3<GetFavoritesRequestV3> request)
    {
      var result = await V3ExecuteRequestAsync(request, "api/v3/get/favorites?format=json", stream =>
      {
        return NewtonsoftHelper.DeserializeFromStream<ResponseV3<GetFavoritesResponseV3>>(stream);
      });

      return result;
    }

    /// <summary>
    /// Changes state on the server, but its JSON response is still deserialized and returned to the
    /// caller.
    /// </summary>
    public async Task<ResponseV3<ModifyFavoritesResponseV3>> V3UploadModifyFavoritesAsync(RequestV3<ModifyFavoritesRequestV3> request)
    {
      var result = await V3ExecuteRequestAsync(request, "api/v3/modify/favorites?format=json", stream =>
      {
        return NewtonsoftHelper.DeserializeFromStream<ResponseV3<ModifyFavoritesResponseV3>>(stream);
      });

      return result;
    }
    #endregion
  }
}
