using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Extensions.Iis;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;
using Xunit;

namespace RALROVO.Tests.ScadaIis
{
    // 391's site (its sample web.config and cluster.config, its build output as bin/) in the ASP.NET
    // pipeline as the application /api (ApplicationHost, as 372's tests host theirs), in front of
    // two loopback peers answering as SCADA servers' REST API: project A on the first, B and C on
    // the second; the domain lets the user see A, B, C and D, which no server holds.
    public class ScadaIisExtensionTests
    {
        static readonly Guid A = new Guid("10000000-0000-0000-0000-00000000000a");
        static readonly Guid B = new Guid("20000000-0000-0000-0000-00000000000b");
        static readonly Guid C = new Guid("30000000-0000-0000-0000-00000000000c");
        static readonly Guid D = new Guid("40000000-0000-0000-0000-00000000000d");
        const string User = "operator";

        public class Site : MarshalByRefObject
        {
            public override object InitializeLifetimeService() { return null; }

            // The module's Init, past the licence check: the environment's constructor refuses (the
            // SCADA trace source's check); the test sets up what the constructor does after it. The
            // projects the user may see are put where the routing keeps them: the servers' project
            // collections are SCADA data classes, which refuse without the licence as well.
            public string StartPastLicenceCheck(Guid[] visibleProjects)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
                var env = (ServerEnvironment)FormatterServices.GetUninitializedObject(typeof(ServerEnvironment));
                string refusal = "no refusal";
                try { typeof(ServerEnvironment).GetConstructor(Type.EmptyTypes).Invoke(env, null); }
                catch (TargetInvocationException e) { refusal = e.InnerException.GetBaseException().Message; }
                typeof(ServerEnvironment).GetMethod("Configure", flags).Invoke(env, null);
                typeof(ServerEnvironmentManagementModule).GetField("Environment", flags).SetValue(null, env);
                typeof(ServerEnvironmentManagementModule).GetField("m_EnvironmentInitialized", flags).SetValue(null, true);
                var routing = typeof(ServerEnvironment).GetField("m_RoutingTables", flags).GetValue(env);
                var access = routing.GetType().GetField("m_ProjectAccess", flags).GetValue(routing);
                access.GetType().GetMethod("RegisterNewProjects", flags).Invoke(access, new object[] { User, new HashSet<Guid>(visibleProjects) });
                return refusal;
            }

            public string Send(string page, string query, string jsonBody)
            {
                var writer = new StringWriter();
                var request = new Request(page, query, writer) { Body = jsonBody };
                HttpRuntime.ProcessRequest(request);
                if (!request.Done.Wait(20000))
                    return "timeout";
                return request.Status + " " + writer;
            }
        }

        class Request : SimpleWorkerRequest
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public int Status;
            public string Body;
            public override string GetHttpVerbName() { return Body == null ? "GET" : "POST"; }
            public override byte[] GetPreloadedEntityBody() { return Body == null ? null : System.Text.Encoding.UTF8.GetBytes(Body); }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override string GetKnownRequestHeader(int index)
            {
                if (Body != null && index == HeaderContentLength) return System.Text.Encoding.UTF8.GetByteCount(Body).ToString();
                if (Body != null && index == HeaderContentType) return "application/json";
                return base.GetKnownRequestHeader(index);
            }
            public Request(string page, string query, TextWriter output) : base(page, query, output) { }
            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
            public override void EndOfRequest() { base.EndOfRequest(); Done.Set(); }
        }

        // A SCADA server's REST API on loopback, answering as 292 does: its project list, the stats
        // of the asked projects it holds paged by id, the values of a project it holds.
        sealed class Peer : IDisposable
        {
            public readonly string Id;
            public readonly int Port;
            public int ValuesRequests;
            readonly Guid[] m_Projects;
            readonly HttpListener m_Listener = new HttpListener();

            public Peer(string id, params Guid[] projects)
            {
                Id = id;
                m_Projects = projects;
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                Port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                m_Listener.Start();
                Task.Run(() =>
                {
                    while (m_Listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = m_Listener.GetContext(); } catch { return; }
                        try { Answer(ctx); } catch { ctx.Response.StatusCode = 500; }
                        ctx.Response.Close();
                    }
                });
            }

            static T Read<T>(Stream body) { return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(body); }

            void Write<T>(HttpListenerContext ctx, string ns, string root, T result) where T : IRalrovoSerializable
            {
                ctx.Response.ContentType = "text/xml";
                var ms = new MemoryStream();
                new RalrovoXmlSerializer(ms, null).WriteRoot(ns, root, result);
                ms.WriteTo(ctx.Response.OutputStream);
            }

            void Answer(HttpListenerContext ctx)
            {
                switch (ctx.Request.Url.AbsolutePath)
                {
                    case "/api/get/projectList":
                        Write(ctx, "http://dev.vendor.example/scada/projects", "getProjectListResult", new ProjectList
                        {
                            ServerHash = Id,
                            Projects = m_Projects.Select(p => new ProjectListItem { ProjectId = p, ProjectName = "P" + p.ToString().Last() }).ToList()
                        });
                        break;
                    case "/api/get/projectStats":
                        var statsRequest = Read<GetProjectStatsRequest>(ctx.Request.InputStream);
                        var asked = m_Projects.Where(p => statsRequest.ProjectIds == null || statsRequest.ProjectIds.Contains(p)).OrderBy(p => p).ToList();
                        var page = asked.Skip(statsRequest.Offset).Take(statsRequest.Count).ToList();
                        var stats = new ProjectStats(statsRequest.Offset + page.Count < asked.Count ? statsRequest.Offset + page.Count : -1, null);
                        stats.Stats.AddRange(page.Select(p => new ProjectStatsItem { ProjectId = p, ProjectName = "P" + p.ToString().Last(), ScadaInstanceId = Id }));
                        Write(ctx, ProjectStats.ProjectStatsFileXmlNamespace, "getProjectStatsResult", stats);
                        break;
                    case "/api/get/values":
                        var valuesRequest = Read<GetValuesRequest>(ctx.Request.InputStream);
                        Interlocked.Increment(ref ValuesRequests);
                        if (!m_Projects.Contains(valuesRequest.ProjectId))
                            throw new ArgumentException("project not here");
                        Write(ctx, "http://dev.vendor.example/scada/datapoints", "values", new DataPointValues(valuesRequest.ProjectId, Id, DateTime.UtcNow));
                        break;
                    case "/api/set/projectPriorityRefresh":
                        ctx.Response.OutputStream.Write(new byte[] { (byte)'o', (byte)'k' }, 0, 2);
                        break;
                    default:
                        ctx.Response.StatusCode = 404;
                        break;
                }
            }

            public void Dispose() { m_Listener.Close(); }
        }

        static string FindRepoFile(string relative)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, relative)))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, relative);
        }

        // The site as the README lays it out: the sample web.config and cluster.config (its two
        // servers pointed at the peers), 391's build output as bin/.
        static Site StartSite(Peer first, Peer second)
        {
            var dir = Path.Combine(Path.GetTempPath(), "scadaiis_" + Guid.NewGuid().ToString("N"));
            var bin = Directory.CreateDirectory(Path.Combine(dir, "bin")).FullName;
            var output = Path.GetDirectoryName(FindRepoFile("391_RALROVOSCADAExtensionsIis/bin/Debug/net48/RALROVO.SCADA.Extensions.Iis.dll"));
            foreach (var f in Directory.GetFiles(output, "*.dll"))
                File.Copy(f, Path.Combine(bin, Path.GetFileName(f)));
            // This assembly, for Site, with the xunit assemblies its types need (the serializer scans them).
            foreach (var f in new[] { "RALROVO.Tests.dll", "xunit.core.dll", "xunit.assert.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), Path.Combine(bin, f));
            File.Copy(FindRepoFile("391_RALROVOSCADAExtensionsIis/web.config"), Path.Combine(dir, "web.config"));
            File.WriteAllText(Path.Combine(dir, "cluster.config"), File.ReadAllText(FindRepoFile("391_RALROVOSCADAExtensionsIis/cluster.config"))
                .Replace("127.0.0.1:8740", "127.0.0.1:" + first.Port).Replace("127.0.0.1:8750", "127.0.0.1:" + second.Port));
            var site = (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/api", dir);
            Assert.Equal("The product is not correctly licensed.", site.StartPastLicenceCheck(new[] { A, B, C, D }));
            return site;
        }

        // The request body as 014's ScadaClient sends it.
        static string Json<T>(T request) where T : RequestBase
        {
            request.Credentials = new ServerCredentials { Name = User };
            var ms = new MemoryStream();
            new DataContractJsonSerializer(typeof(T)).WriteObject(ms, request);
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }

        static XElement Answer(string answer, string expectedStatus)
        {
            Assert.True(answer.StartsWith(expectedStatus + " "), answer);
            return XElement.Parse(answer.Substring(expectedStatus.Length + 1).TrimStart('\uFEFF'));
        }

        [Fact]
        public void ValuesRequest_ReachesTheServerHoldingTheProject()
        {
            using (var first = new Peer("scada1", A))
            using (var second = new Peer("scada2", B, C))
            {
                var site = StartSite(first, second);
                var values = Answer(site.Send("get/values", "format=xml", Json(new GetValuesRequest { ProjectId = B, Count = 100 })), "200");
                Assert.Equal("values", values.Name.LocalName);
                Assert.Equal(B.ToString(), values.Attribute("projId").Value);
                Assert.Equal("scada2", values.Attribute("dataVersion").Value);
                Assert.Equal(0, first.ValuesRequests);
            }
        }

        [Fact]
        public void ProjectStats_ArePagedAcrossBothServers()
        {
            using (var first = new Peer("scada1", A))
            using (var second = new Peer("scada2", B, C))
            {
                var site = StartSite(first, second);
                Func<int, int, XElement> page = (offset, count) =>
                    Answer(site.Send("get/projectStats", "format=xml", Json(new GetProjectStatsRequest { Offset = offset, Count = count })), "200");
                Func<XElement, string> ids = stats => string.Join(",", stats.Descendants().Where(e => e.Name.LocalName == "project")
                    .Select(e => e.Attribute("name").Value + "@" + e.Attribute("scadaInstanceId").Value));

                var firstPage = page(0, 2);
                Assert.Equal("Pa@scada1,Pb@scada2", ids(firstPage));
                Assert.Equal("2", firstPage.Attribute("nextValOfs").Value);
                // The offset runs past the first server's one project into the second's.
                var rest = page(1, 5);
                Assert.Equal("Pb@scada2,Pc@scada2", ids(rest));
                Assert.Equal("-1", rest.Attribute("nextValOfs").Value);
            }
        }

        [Fact]
        public void ServerReplyWithoutContentType_PassesItsStatusThrough()
        {
            using (var first = new Peer("scada1", A))
            using (var second = new Peer("scada2", B, C))
            {
                var site = StartSite(first, second);
                // the server answers with a body but no Content-Type
                Assert.Equal("200 ok", site.Send("set/projectPriorityRefresh", "format=xml", Json(new GetValuesRequest { ProjectId = B })));
            }
        }

        [Fact]
        public void ProjectNoServerHolds_AndUnknownCall_GetTheErrorAnswer_VersionIsAnswered()
        {
            using (var first = new Peer("scada1", A))
            using (var second = new Peer("scada2", B, C))
            {
                var site = StartSite(first, second);
                var error = Answer(site.Send("get/values", "format=xml", Json(new GetValuesRequest { ProjectId = D, Count = 100 })), "400");
                Assert.Equal("errorResult", error.Name.LocalName);
                Assert.Contains("No cache client for project " + D, error.ToString());
                Assert.Equal(0, first.ValuesRequests + second.ValuesRequests);

                error = Answer(site.Send("get/nothing", "format=xml", Json(new GetValuesRequest { ProjectId = B })), "400");
                Assert.Contains("Unknown API call: get/nothing", error.ToString());

                var version = site.Send("get-version.ashx", "ckey=webAppConfig", null);
                Assert.True(version.StartsWith("200 "), version);
                Assert.Contains("1.0.0", version);
            }
        }
    }
}
