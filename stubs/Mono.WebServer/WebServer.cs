// Stand-in for Mono's XSP (Mono.WebServer2) and the two Mono.Security.Protocol.Tls types its secure
// web source takes: only the members the web panel service (216) calls. An HttpListener takes the
// requests (on loopback only) and hands each, with its verb, headers and body, to an ASP.NET
// application host made for the application's directory (which must hold this assembly in bin/).
// The secure (TLS) source is not served by this stand-in: it throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Hosting;

namespace Mono.Security.Protocol.Tls
{
    public delegate AsymmetricAlgorithm PrivateKeySelectionCallback(X509Certificate certificate, string targetHost);

    public enum SecurityProtocolType { Default = unchecked((int)0xf0) }
}

namespace Mono.WebServer
{
    public abstract class WebSource
    {
        internal int Port;
    }

    public class XSPWebSource : WebSource
    {
        /// <summary>
        /// The address is ignored, because ApplicationServer always listens on 127.0.0.1. XSP binds
        /// its socket to the address given here.
        /// </summary>
        public XSPWebSource(IPAddress address, int port) { Port = port; }

        public XSPWebSource(IPAddress address, int port, Mono.Security.Protocol.Tls.SecurityProtocolType protocol, X509Certificate cert,
            Mono.Security.Protocol.Tls.PrivateKeySelectionCallback keyCB, bool allowClientCert, bool requireClientCert)
        {
            throw new NotSupportedException("The XSP stand-in serves no TLS");
        }
    }

    public class ApplicationServer
    {
        private readonly WebSource m_source;
        private HttpListener m_listener;
        private string m_vpath, m_dir;
        private AppHost m_host;

        public ApplicationServer(WebSource source) { m_source = source; }

        /// <summary>
        /// vhost and vport are ignored, and a second call replaces the first application. XSP keeps
        /// every added application and matches each request to one by host, port and path.
        /// </summary>
        public void AddApplication(string vhost, int vport, string vpath, string fullPath) { m_vpath = vpath; m_dir = fullPath; }

        /// <summary>
        /// bgThread is ignored, and requests always arrive on thread-pool callbacks from
        /// BeginGetContext. In XSP this flag chooses whether its listening thread is a background
        /// thread.
        /// </summary>
        public bool Start(bool bgThread)
        {
            m_host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), m_vpath, m_dir);
            m_listener = new HttpListener();
            m_listener.Prefixes.Add("http://127.0.0.1:" + m_source.Port + "/");
            m_listener.Start();
            m_listener.BeginGetContext(OnRequest, null);
            return true;
        }

        /// <summary>Stops listening and ends the hosted application (its Application_End runs), as XSP unloads its hosts.</summary>
        public void Stop()
        {
            m_listener.Close();
            // The application ends on a pool thread, then its domain unloads: wait for that (bounded), the process may end right after.
            Signal unloaded = new Signal();
            m_host.Unload(unloaded);
            unloaded.Event.WaitOne(20000);
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext c;
            try { c = m_listener.EndGetContext(ar); m_listener.BeginGetContext(OnRequest, null); }
            catch (Exception) { return; }
            try
            {
                MemoryStream body = new MemoryStream();
                c.Request.InputStream.CopyTo(body);
                List<string> headers = new List<string>();
                foreach (string name in c.Request.Headers)
                    headers.Add(name + "\n" + c.Request.Headers[name]);
                Response r = m_host.Process(c.Request.HttpMethod, c.Request.Url.AbsolutePath, c.Request.Url.Query.TrimStart('?'), headers.ToArray(), body.ToArray());
                c.Response.StatusCode = r.Status;
                foreach (string h in r.Headers)
                {
                    string[] nv = h.Split('\n');
                    if (nv[0] == "Content-Length") continue;
                    c.Response.Headers.Add(nv[0], nv[1]);
                }
                c.Response.OutputStream.Write(r.Body, 0, r.Body.Length);
            }
            catch (Exception e) { c.Response.StatusCode = 500; Console.WriteLine(e); }
            c.Response.Close();
        }
    }

    /// <summary>Set from the application's domain when it unloads.</summary>
    internal class Signal : MarshalByRefObject
    {
        public readonly System.Threading.ManualResetEvent Event = new System.Threading.ManualResetEvent(false);
        public override object InitializeLifetimeService() { return null; }
        public void Set() { Event.Set(); }
    }

    [Serializable]
    internal class Response { public int Status = 200; public List<string> Headers = new List<string>(); public byte[] Body; }

    /// <summary>Lives in the application's domain; runs one request at a time through ASP.NET.</summary>
    internal class AppHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        public void Unload(Signal unloaded)
        {
            AppDomain.CurrentDomain.DomainUnload += (s, e) => unloaded.Set();
            HttpRuntime.UnloadAppDomain();
        }

        public Response Process(string verb, string path, string query, string[] headers, byte[] body)
        {
            Response r = new Response();
            MemoryStream output = new MemoryStream();
            string page = path.Substring(HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/').Length).TrimStart('/');
            WorkerRequest w = new WorkerRequest(page, query, verb, headers, body, r, output);
            HttpRuntime.ProcessRequest(w);
            w.Done.WaitOne(30000);
            r.Body = output.ToArray();
            return r;
        }
    }

    internal class WorkerRequest : SimpleWorkerRequest
    {
        private readonly string m_verb;
        private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly byte[] m_body;
        private readonly Response m_response;
        private readonly MemoryStream m_output;
        internal readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);

        public WorkerRequest(string page, string query, string verb, string[] headers, byte[] body, Response response, MemoryStream output)
            : base(page, query, TextWriter.Null)
        {
            m_verb = verb;
            foreach (string h in headers) { string[] nv = h.Split('\n'); m_headers[nv[0]] = nv[1]; }
            m_body = body;
            m_response = response;
            m_output = output;
        }

        public override string GetHttpVerbName() { return m_verb; }
        public override string GetKnownRequestHeader(int index) { return GetUnknownRequestHeader(GetKnownRequestHeaderName(index)); }
        public override string GetUnknownRequestHeader(string name) { string v; return m_headers.TryGetValue(name, out v) ? v : null; }
        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> l = new List<string[]>();
            foreach (KeyValuePair<string, string> h in m_headers)
                if (GetKnownRequestHeaderIndex(h.Key) < 0) l.Add(new[] { h.Key, h.Value });
            return l.ToArray();
        }
        public override byte[] GetPreloadedEntityBody() { return m_body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override void SendStatus(int statusCode, string statusDescription) { m_response.Status = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { m_response.Headers.Add(GetKnownResponseHeaderName(index) + "\n" + value); }
        public override void SendUnknownResponseHeader(string name, string value) { m_response.Headers.Add(name + "\n" + value); }
        public override void SendResponseFromMemory(byte[] data, int length) { m_output.Write(data, 0, length); }
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream f = File.OpenRead(filename)) { f.Seek(offset, SeekOrigin.Begin); byte[] b = new byte[length < 0 ? f.Length - offset : length]; f.Read(b, 0, b.Length); m_output.Write(b, 0, b.Length); }
        }
        public override void EndOfRequest() { Done.Set(); }
    }
}
