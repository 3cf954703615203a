/*
 * Integration tests that host the shipped web.config sample in its own ASP.NET application domain
 * and send requests through it to an HttpListener backend on loopback, which echoes what it
 * receives. Each test picks a free port, starts the backend on it, builds a temporary site whose
 * config points at that port, and calls a Site proxy that runs inside the hosted domain. Each
 * answer comes back as a "status body" string. Assertions can then compare the backend's echo, an
 * empty body when the request is blocked, or an error status. The backend is stopped in finally so
 * its port is released.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace RALROVO.Tests.WebServer
{
    // The handler runs in the ASP.NET pipeline of an application built from the shipped web.config
    // sample (ApplicationHost, as XSP hosts it; Debian's xsp4 itself fails to start on this Mono),
    // forwarding to a backend listening on 127.0.0.1.
    public class TransparentBumperTests
    {
        /// <summary>
        /// Deriving from MarshalByRefObject lets ApplicationHost hand back a proxy, so these
        /// methods run inside the hosted domain, where HttpRuntime serves the temporary directory.
        /// </summary>
        public class Site : MarshalByRefObject
        {
            /// <summary>
            /// Sends a GET, or a POST when postBody is non-null, and returns the recorded status, a
            /// space, then the written body, e.g. "200 GET backend:/a"; a blocked request with an
            /// empty body gives "200 ".
            /// </summary>
            public string Get(string path, string query, string postBody = null)
            {
                var writer = new StringWriter();
                var request = new Request(path, query, writer) { Body = postBody };
                HttpRuntime.ProcessRequest(request);
                // ProcessRequest can return before the request finishes, so completion is taken
                // from Done, which EndOfRequest sets.
                if (!request.Done.Wait(20000))
                    return "timeout";
                return request.Status + " " + writer;
            }

            /// <summary>
            /// Returns every Set-Cookie value the pipeline sent, joined by "|". The wait result is
            /// ignored, so a timeout just returns whatever was collected.
            /// </summary>
            public string SetCookies(string path)
            {
                var request = new Request(path, "", new StringWriter());
                HttpRuntime.ProcessRequest(request);
                request.Done.Wait(20000);
                return string.Join("|", request.Cookies);
            }
        }

        /// <summary>
        /// Worker request that records the status code and Set-Cookie headers and signals Done once
        /// the runtime ends the request.
        /// </summary>
        class Request : SimpleWorkerRequest
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public int Status;
            public string Body;
            public override string GetHttpVerbName() { return Body == null ? "GET" : "POST"; }
            public override byte[] GetPreloadedEntityBody() { return Body == null ? null : System.Text.Encoding.UTF8.GetBytes(Body); }
            /// <summary>
            /// The whole body is reported as preloaded, so the runtime takes it from
            /// GetPreloadedEntityBody and never asks to read more.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override string GetKnownRequestHeader(int index)
            {
                // Content-Length is the character count, which equals the UTF-8 byte count only
                // for ASCII bodies such as the JSON these tests post.
                if (Body != null && index == HeaderContentLength) return Body.Length.ToString();
                if (Body != null && index == HeaderContentType) return "text/plain";
                return base.GetKnownRequestHeader(index);
            }
            public readonly System.Collections.Generic.List<string> Cookies = new System.Collections.Generic.List<string>();
            /// <summary>
            /// Set-Cookie can arrive either as a known header index or by name, so both overrides
            /// collect it before passing it on.
            /// </summary>
            public override void SendKnownResponseHeader(int index, string value) { if (index == HeaderSetCookie) Cookies.Add(value); base.SendKnownResponseHeader(index, value); }
            public override void SendUnknownResponseHeader(string name, string value) { if (name == "Set-Cookie") Cookies.Add(value); base.SendUnknownResponseHeader(name, value); }
            public Request(string page, string query, TextWriter output) : base(page, query, output) { }
            /// <summary>
            /// Only records the code; the base is not called.
            /// </summary>
            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
            public override void EndOfRequest() { base.EndOfRequest(); Done.Set(); }
        }

        static int FreePort()
        {
            // Binding to port 0 makes the OS choose an unused loopback port, which is read and
            // then released for the backend.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Backend on loopback answering with the method, path, query and body it was sent.
        static HttpListener StartBackend(int port, params string[] cookies)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var ctx = listener.GetContext();
                    var posted = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // Echo format is method, " backend:", path with query, then the posted text,
                    // e.g. a POST of {"a":1} to /form gives "POST backend:/form{"a":1}".
                    var body = System.Text.Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " backend:" + ctx.Request.Url.PathAndQuery + posted);
                    ctx.Response.ContentType = "text/plain";
                    foreach (var cookie in cookies)
                        ctx.Response.AppendHeader("Set-Cookie", cookie);
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
            return listener;
        }

        // The web.config sample with the backend port and the limits this test asks for.
        static Site StartSite(int backendPort, string ipProtection, string fwdItem = null)
        {
            // A fresh directory per site keeps tests from sharing config. bin receives this test
            // assembly so the hosted domain can load the Site type.
            var dir = Path.Combine(Path.GetTempPath(), "bumper_" + Guid.NewGuid().ToString("N"));
            var bin = Directory.CreateDirectory(Path.Combine(dir, "bin")).FullName;
            var here = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var f in new[] { "RALROVO.dll", "RALROVO.Tests.dll", "System.Data.SQLite.dll" })
                File.Copy(Path.Combine(here, f), Path.Combine(bin, f));
            var config = File.ReadAllText(Path.Combine(here, "WebServer", "web.config")).Replace("127.0.0.1:8081", "127.0.0.1:" + backendPort);
            if (ipProtection != null)
                config = config.Replace("interval=\"00:00:10\" maxLimit=\"5\" blockTime=\"00:01:00\"", ipProtection);
            if (fwdItem != null)
                config = System.Text.RegularExpressions.Regex.Replace(config, "<item .*/>", fwdItem);
            File.WriteAllText(Path.Combine(dir, "web.config"), config);
            return (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", dir);
        }

        [Fact]
        public void ForwardsToBackend_AndBlocksPastLimit()
        {
            int port = FreePort();
            var backend = StartBackend(port);
            try
            {
                var site = StartSite(port, null);
                // The "api/" prefix is dropped: api/data/index.txt reaches the backend as
                // /data/index.txt and the query is kept.
                Assert.Equal("200 GET backend:/data/index.txt?x=1", site.Get("api/data/index.txt", "x=1"));
                Assert.Equal("200 POST backend:/form{\"a\":1}", site.Get("api/form", "", "{\"a\":1}"));
                // Requests 3 to 5 bring the count within the interval to exactly maxLimit 5.
                for (int i = 3; i <= 5; i++)
                    Assert.Equal("200 GET backend:/a", site.Get("api/a", ""));
                // The sixth request within 10 s is past maxLimit 5: the handler answers nothing.
                Assert.Equal("200 ", site.Get("api/a", ""));
            }
            finally { backend.Stop(); }
        }

        [Fact]
        public void EveryCookieTheBackendSetsReachesTheClient()
        {
            int port = FreePort();
            var backend = StartBackend(port, "a=1", "b=2");
            try
            {
                Assert.Equal("a=1|b=2", StartSite(port, null).SetCookies("api/a"));
            }
            finally { backend.Stop(); }
        }

        [Fact]
        public void BlockEndsAfterBlockTime()
        {
            int port = FreePort();
            var backend = StartBackend(port);
            try
            {
                // The interval outlasts a slow first request; past it and the block, the chain is stale.
                var site = StartSite(port, "interval=\"00:00:05\" maxLimit=\"1\" blockTime=\"00:00:01\"");
                Assert.Equal("200 GET backend:/a", site.Get("api/a", ""));
                // With maxLimit 1, the second request inside the 5 s interval is blocked.
                Assert.Equal("200 ", site.Get("api/a", ""));
                // 5.5 s outlasts both the 1 s block and the 5 s interval, so the next request is
                // forwarded again.
                Thread.Sleep(5500);
                Assert.Equal("200 GET backend:/a", site.Get("api/a", ""));
            }
            finally { backend.Stop(); }
        }

        [Fact]
        public void LoadBalancing_RoundRobin_StartsAtSecondPath()
        {
            int port = FreePort();
            var backend = StartBackend(port);
            try
            {
                var b = "http://127.0.0.1:" + port;
                var site = StartSite(port, null, "<item pathPrefix=\"/api/\" fwdPath=\"" + b + "/\" useLoadBalancing=\"true\"><loadBalancing><forwarding>"
                    + "<i fwdPath=\"" + b + "/one/\" /><i fwdPath=\"" + b + "/two/\" /></forwarding></loadBalancing></item>");
                // Round robin begins at the second forwarding entry, then alternates: two, one,
                // two.
                Assert.Equal("200 GET backend:/two/a", site.Get("api/a", ""));
                Assert.Equal("200 GET backend:/one/a", site.Get("api/a", ""));
                Assert.Equal("200 GET backend:/two/a", site.Get("api/a", ""));
            }
            finally { backend.Stop(); }
        }

        [Fact]
        public void UnknownPrefix_IsAnError()
        {
            int port = FreePort();
            var backend = StartBackend(port);
            try
            {
                // A path under no configured prefix gets status 500 with a message naming the
                // path.
                var answer = StartSite(port, null).Get("other/a", "");
                Assert.StartsWith("500 ", answer);
                Assert.Contains("Uknown forwarding for /other/a", answer);
            }
            finally { backend.Stop(); }
        }
    }
}
