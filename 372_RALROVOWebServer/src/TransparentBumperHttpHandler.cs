/*
 * Acts as an asynchronous reverse proxy inside ASP.NET. Each GET or POST is matched against the
 * configured forwarding rules by port and path prefix, rebuilt as an HttpClient request to the
 * chosen target, and the target's status, headers and body are copied back. POST bodies are
 * buffered in memory before sending. When an <apiGuardian> section exists, a shared Guardian can
 * stop a request before it is forwarded. Configuration is read once per type for monitoring and
 * protection, and once per handler instance for the URL mapping.
 */
using RALROVO.WebServer.Protection;
using RALROVO.WebServer.Status;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace RALROVO.WebServer {

    public sealed class TransparentBumperHttpHandler : HttpTaskAsyncHandler {
        /// <summary>
        /// Http header names for content. (Needs to copy to http content instead of headers for request.)
        /// </summary>
        static readonly string[] m_ContentHeaderNames = { "Allow", "Content-Disposition", "Content-Encoding", "Content-Language", "Content-Length", "Content-Location", "Content-MD5", "Content-Range", "Content-Type", "Expires", "Last-Modified" };

        /// <summary>
        /// Path handed to the monitoring callback.
        /// </summary>
        const string MonitoringPath = "/transparentBumper/";

        /// <summary>
        /// Shared by all instances. It stays null when no apiGuardian configuration exists.
        /// </summary>
        static readonly MonitoringStatusCallback m_Monitor;

        /// <summary>
        /// When this is null, ProcessRequestAsync skips the blocking check for both GET and POST.
        /// </summary>
        static readonly Guardian m_Guardian;

        /// <summary>
        /// Built in the constructor in configuration order. CreateClient relies on that order
        /// because the first matching rule wins.
        /// </summary>
        FwdItemFast[] m_UriMapping;

        /// <summary>
        /// 50,000 bytes, used as the starting capacity of the POST body buffer. The MemoryStream
        /// grows past it for larger bodies.
        /// </summary>
        const int BufferSize = 50 * 1000;
        readonly byte[] m_Buffer;

        /// <summary>
        /// The static constructor is to create a ip addresss blocker after reading the configuration from the config section.
        /// </summary>
        static TransparentBumperHttpHandler() {
            // Reads Data, so the section has to be loaded before any handler is used.
            var smConfig = TransparentBumperConfigSection.Data.ServerMonitoring;
            var agConfig = TransparentBumperConfigSection.Data.ApiGuardian;
            // to avoid "Could not create SSL/TLS secure channel" http error
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Monitoring is created before Guardian because the Guardian constructor takes it.
            if (agConfig != null) {
                m_Monitor = new MonitoringStatusCallback(MonitoringPath, smConfig, agConfig.RalrovoDbAccess, null);
                m_Guardian = new Guardian(m_Monitor, agConfig);
            }
        }

        public TransparentBumperHttpHandler() {
            m_Buffer = new byte[BufferSize];
            // Each instance builds its own mapping and load balancers, so round-robin counters are
            // not shared between instances.
            m_UriMapping = CreateUrlMapping();
        }

        /// <summary>
        ///  Process api call asynchronously.
        /// </summary>
        public override async Task ProcessRequestAsync(HttpContext context) {
            Uri fwdUri;
            // The method is uppercased so that a lowercase "post" or "get" still matches below.
            var method = context.Request.HttpMethod.ToUpper();
            // Host and port of the incoming URL, for example "host:8080". Guardian receives this
            // together with the method.
            var domainPort = $"{context.Request.Url.Host}:{context.Request.Url.Port}";
            // post request
            if (method == "POST") {
                // check protection only for post request, new logins or api requests
                if (m_Guardian != null && m_Guardian.IsRequestBlocked(method, domainPort, "No request path for http requests"))
                    return;
                // store post data in a temporary memory stream
                using (Stream tmpStream = new MemoryStream(BufferSize)) {
                    // Reads the raw body into memory so that it has a known length and can be
                    // replayed by StreamContent.
                    await context.Request.GetBufferlessInputStream().CopyToAsync(tmpStream);
                    // The copy leaves the position at the end. Without this reset the forwarded
                    // body would be empty.
                    tmpStream.Position = 0;
                    // send request
                    using (var rqContent = new StreamContent(tmpStream)) {
                        // CreateClient picks the target URI and also copies the request headers
                        // onto rqContent, so it must run before PostAsync.
                        using (var client = CreateClient(context.Request, rqContent, out fwdUri)) {
                            using (var forwardingResponse = await client.PostAsync(fwdUri, rqContent)) {
                                // Headers and the status code are set before any body bytes are
                                // written to the output.
                                CopyHeaders(context.Response, forwardingResponse);
                                context.Response.StatusCode = (int)forwardingResponse.StatusCode;
                                // Buffers the whole target response in memory before it is copied
                                // to the client.
                                await forwardingResponse.Content.LoadIntoBufferAsync();
                                await forwardingResponse.Content.CopyToAsync(context.Response.OutputStream);
                            }
                        }
                    }
                }
            // get request
            } else if(method == "GET") {
                // check protection only for get request and monitoring request
                if (m_Guardian != null && m_Guardian.IsRequestBlocked(method, domainPort, "No request path for http requests"))
                    return;
                // No content is passed here, so CreateClient drops any incoming content headers
                // for GET.
                using (var client = CreateClient(context.Request, null, out fwdUri)) {
                    using (var forwardingResponse = await client.GetAsync(fwdUri)) {
                        CopyHeaders(context.Response, forwardingResponse);
                        context.Response.StatusCode = (int)forwardingResponse.StatusCode;
                        await forwardingResponse.Content.LoadIntoBufferAsync();
                        await forwardingResponse.Content.CopyToAsync(context.Response.OutputStream);
                    }
                }
            } else {
                // Only GET and POST are forwarded. Any other method ends in this exception.
                throw new ArgumentException("Unsupported HTTP method: " + context.Request.HttpMethod);
            }
        }

        /// <summary>
        /// Rebuilds each incoming cookie for the handler's container with the target host as its
        /// domain, so the cookies are sent to the forwarded URI.
        /// </summary>
        private static void CopyCookies(string domain, HttpClientHandler handler, HttpRequest httpRequest) {
            var cookies = httpRequest.Cookies;
            if (cookies == null)
                return;
            for (int i = 0; i < cookies.Count; i++) {
                var httpCookie = cookies[i];
                var cookie = new Cookie();
                cookie.Domain = domain;
                cookie.Expires = httpCookie.Expires;
                cookie.HttpOnly = httpCookie.HttpOnly;
                cookie.Name = httpCookie.Name;
                cookie.Path = httpCookie.Path;
                cookie.Secure = httpCookie.Secure;
                cookie.Value = httpCookie.Value;
                try {
                    handler.CookieContainer.Add(cookie);
                } catch (CookieException) {
                    // value not accepted by the container, this cookie is not forwarded
                }
            }
        }

        /// <summary>
        /// Copy headers from a <code>HttpResponseMessage</code> to a <code>HttpResponse</code>.
        /// Transfer-Encoding and Content-Length still need to be handled manually.
        /// </summary>
        /// <param name="httpResponse">The response to apply header information to.</param>
        /// <param name="forwardingResponse">A single <code>HttpResponseMessage</code> instance.</param>
        private static void CopyHeaders(HttpResponse httpResponse, HttpResponseMessage forwardingResponse) {
            // set headers
            foreach (var pair in forwardingResponse.Headers) {
                // Header names are compared in lowercase so that any capitalization is caught.
                // Content-Type comes from the content headers further down.
                switch (pair.Key.ToLower()) {
                    case "server":
                    case "content-type":
                    case "content-length":
                    case "transfer-encoding":
                        // do not use for write header to the response
                        break;
                    default:
                        try {
                            // AddHeader keeps http status OK in any case
                            if (string.Equals(pair.Key, "Set-Cookie", StringComparison.OrdinalIgnoreCase)) {
                                foreach (var cookieValue in pair.Value) {
                                    httpResponse.AddHeader(pair.Key, cookieValue);
                                }
                            } else {
                                // Multi-valued headers are joined with commas, for example ["a",
                                // "b"] becomes "a,b".
                                httpResponse.AddHeader(pair.Key, CreateHeaderStringFromCollection(pair.Value));
                            }
                        } catch {
                            // header already exists
                        }
                        break;
                }
            }
            // set content headers if there is any
            try {
                // Throws when the target sent no Content-Type. The catch then also skips the
                // Content-Encoding and Content-Disposition lines that follow.
                httpResponse.ContentType = forwardingResponse.Content.Headers.ContentType.MediaType;
                httpResponse.AddHeader("Content-Encoding", CreateHeaderStringFromCollection(forwardingResponse.Content.Headers.ContentEncoding));
                if (forwardingResponse.Content.Headers.TryGetValues("Content-Disposition", out var cdis)) {
                    httpResponse.AddHeader("Content-Disposition", CreateHeaderStringFromCollection(cdis));
                }
            } catch {
                // header already exists
            }
        }

        /// <summary>
        /// Joins the values with commas and no spaces. An empty collection gives an empty string.
        /// </summary>
        private static string CreateHeaderStringFromCollection(System.Collections.Generic.IEnumerable<string> collection) {
            string hdrValue = string.Empty;
            bool fst = true;
            foreach (var item in collection) {
                if (fst) {
                    fst = false;
                } else {
                    hdrValue += ",";
                }
                hdrValue += item;
            }
            return hdrValue;
        }

        /// <summary>
        /// Builds a fresh handler and client for each request. The client owns the handler
        /// (disposeHandler is true), and the caller disposes the client. The method resolves the
        /// target URI from the mapping, copies cookies and request headers, and returns the client
        /// ready to send.
        /// </summary>
        private HttpClient CreateClient(HttpRequest httpRequest, HttpContent content, out Uri forwardingUri) {
            string fwdPath = null;
            var handler = new HttpClientHandler();
            var client = new HttpClient(handler, true);

            var path = httpRequest.Url.AbsolutePath;
            var port = httpRequest.Url.Port;
            // The first rule whose port matches and whose prefix begins the path is chosen, so a
            // broad prefix listed earlier hides a narrower one listed later.
            for (int i = 0; i < m_UriMapping.Length; i++) {
                var fwd = m_UriMapping[i];
                if (fwd.PortMatch(port) && path.StartsWith(fwd.PathPrefix)) {
                    // Example: prefix "/api/", target base "B/" and path "/api/users" give
                    // "B/users".
                    fwdPath = fwd.FwdPathProvider.GetFwdPath() + path.Substring(fwd.PathPrefix.Length);
                    break;
                }
            }
            // No rule matched. The path is logged, together with the POST body read as text, and
            // the request fails with an ArgumentException.
            if (fwdPath == null) {
                if (content == null) {
                    WebServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Uknown forwarding for {0}. Without content.", path);
                } else {
                    WebServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Uknown forwarding for {0}. Request content: {1}", path, content.ReadAsStringAsync().Result);
                }
                throw new ArgumentException("Uknown forwarding for " + path);
            }
            // The original query string is appended unchanged, so "B/users" with "?id=1" becomes
            // "B/users?id=1".
            fwdPath = $"{fwdPath}{httpRequest.Url.Query}";
            forwardingUri = new Uri(fwdPath);

            // This has to come after the URI is built, because cookies are scoped to its host.
            CopyCookies(forwardingUri.Host, handler, httpRequest);

            if (content != null) {
                try {
                    // Sets the request Content-Type, which carries the body charset when the client
                    // sent one. A failure to add is ignored.
                    content.Headers.Add("Content-Type", httpRequest.ContentType);
                } catch {
                    // header already exists
                }
            }
            foreach (string key in httpRequest.Headers.AllKeys) {
                string value = httpRequest.Headers[key];
                // copy headers to request
                try {
                    // Skipped headers are set by HttpClient itself or do not apply to the new
                    // connection. Content-Length is left to StreamContent, which computes it from
                    // the seekable buffer.
                    switch (key.ToLower()) {
                        case "user-agent":
                        case "cookies":
                        case "content-length":
                        case "keep-alive":
                        case "host":
                        case "expect":
                        case "connection":
                            break;
                        default:
                            // Content headers can only be placed on HttpContent. For GET, where
                            // content is null, they are dropped.
                            if (IsContentHeader(key)) {
                                if (content != null) {
                                    content.Headers.Add(key, value);
                                }
                            } else {
                                // Headers that HttpClient refuses, and duplicates such as the
                                // Content-Type added above, throw here and are ignored by the
                                // catch.
                                client.DefaultRequestHeaders.Add(key, value);
                            }
                            break;
                    }
                } catch {
                    // header already exists
                }
            }
            return client;
        }

        /// <summary>
        /// An exact, case-sensitive match against the fixed list.
        /// </summary>
        private static bool IsContentHeader(string header) {
            if (header != null) {
                for (int i = 0; i < m_ContentHeaderNames.Length; i++) {
                    if (m_ContentHeaderNames[i] == header)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True lets ASP.NET reuse an instance across requests, together with its mapping and
        /// load-balancer state.
        /// </summary>
        public override bool IsReusable {
            get { return true; }
        }

        /// <summary>
        /// Process api call synchronically. This method class an exception in every case, since only an async call can handle api calls.
        /// </summary>
        public override void ProcessRequest(HttpContext context) {
            // Only the async path is supported, so a synchronous call always ends in this
            // exception.
            throw new Exception("The ProcessRequest method has no implementation.");
        }

        /// <summary>
        /// Converts each configured FwdItem into a FwdItemFast with its own path provider, keeping
        /// configuration order. Any invalid item throws and stops the handler from being
        /// constructed.
        /// </summary>
        FwdItemFast[] CreateUrlMapping() {
            var fwdItems = new System.Collections.Generic.List<FwdItemFast>();
            foreach (var fwdItemConfig in TransparentBumperConfigSection.Data.FwdItems) {
                var fwdItem = fwdItemConfig as FwdItem;
                if (fwdItem == null)
                    continue;
                TransparentBumperLoadBalancer fwdPathProvider = null;
                // load balancing
                if (fwdItem.UseLoadBalancing) {
                    if (fwdItem.LoadBalancing == null) {
                        throw new ArgumentNullException("Load balancing must be specified.");
                    } else if (fwdItem.LoadBalancing.Forwarding == null || fwdItem.LoadBalancing.Forwarding.Count < 1) {
                        throw new ArgumentNullException("Forwarding must be specified.");
                    }
                    if (fwdItem.LoadBalancing.Forwarding.Algorithm == LoadBalancingAlgorithm.RoundRobin) {
                        fwdPathProvider = new RoundRobinLoadBalancer(fwdItem.LoadBalancing.Forwarding);
                    } else {
                        throw new ArgumentException("Invalid forwarding algorithm specified.");
                    }
                } else {
                    // Without load balancing, every match resolves to the item's single fwdPath.
                    fwdPathProvider = new NoLoadBalancer(fwdItem.FwdPath);
                }
                // FwdItemFast parses the port list here. A malformed list throws an
                // ArgumentException that propagates out of the constructor.
                fwdItems.Add(new FwdItemFast(fwdItem.Ports, fwdItem.PathPrefix, fwdPathProvider));
            }
            return fwdItems.ToArray();
        }
    }
}
