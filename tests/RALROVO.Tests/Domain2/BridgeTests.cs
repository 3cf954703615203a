using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.JalmeDor.Domain.Client;
using Xunit;

namespace RALROVO.Tests.Domain2
{
    /// <summary>
    /// The bridge (299 with 365) started as README says, with its config pointed at free loopback
    /// ports. The Domain2 server (358) does not build yet, so a loopback peer answers Domain2's
    /// JSON API with 261's own request/response classes; the old Domain1 clients (360) call the
    /// bridge.
    /// </summary>
    [Collection("DomainClient")]
    public class BridgeTests
    {
        static readonly string Root = FindRoot();
        static readonly string BinDir = Path.Combine(Root, "299_RALROVODomain2Domain1BridgeHost", "bin", "Debug", "net48");
        const string Exe = "RALROVO.Domain2.Domain1Bridge.Host.exe";
        static readonly Guid DomainId = new Guid("11111111-1111-1111-1111-111111111111");
        static readonly Guid JanId = new Guid("22222222-2222-2222-2222-222222222222");
        static readonly Guid AdminId = new Guid("33333333-3333-3333-3333-333333333333");
        static readonly Guid OperatorsId = new Guid("44444444-4444-4444-4444-444444444444");

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "RALROVO.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Answers the Domain2 calls the bridge makes, from a small user table.</summary>
        sealed class Domain2Peer : IDisposable
        {
            readonly HttpListener mListener = new HttpListener();
            readonly Thread mThread;
            public readonly List<string> Paths = new List<string>();

            public Domain2Peer(int port)
            {
                mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                mListener.Start();
                mThread = new Thread(Serve) { IsBackground = true };
                mThread.Start();
            }

            static UserInfoBase User(Guid id, string login)
            {
                return new UserInfoBase { Guid = id, UserInfoBaseData = new UserInfoBaseData { Login = login, Description = login + " user" } };
            }

            static GroupInfo Group()
            {
                return new GroupInfo { Guid = OperatorsId, GroupDetail = new GroupDetail { Name = "Operators", Description = "plant operators" } };
            }

            // a value in the request's JSON (camel-case keys), wherever it is nested
            static string Find(JToken token, string key)
            {
                if (token is JObject o)
                {
                    if (o.GetValue(key, StringComparison.OrdinalIgnoreCase) is JValue v) return (string)v;
                }
                foreach (var child in token.Children())
                {
                    var found = Find(child, key);
                    if (found != null) return found;
                }
                return null;
            }

            static ResponseMessageBase Answer(string path, JObject body)
            {
                var ok = new GlobalResult { Result = (uint)DomainExceptionType.OK };
                // as Domain2 does, every request is authenticated by its login data or its token
                var known = new Dictionary<string, Tuple<string, Guid>> { { "jan", Tuple.Create("pw", JanId) }, { "admin", Tuple.Create("CHANGE_ME", AdminId) } };
                string login = Find(body, "Login"), password = Find(body, "Password"), token = (string)body["token"];
                bool authenticated = login != null ? known.TryGetValue(login, out var entry) && entry.Item1 == password
                    : token != null && known.ContainsKey(token.Substring(2));
                if (!authenticated)
                {
                    var denied = new GlobalResult { Result = (uint)DomainExceptionType.USR_NO_RIGHT, ResultStr = "bad login" };
                    if (path == "/admin/json/get/authenticate") return new AuthResponse { GlobalResult = denied };
                    if (path == "/admin/json/get/userFull") return new GetUserFullInfoResponse { GlobalResult = denied };
                    if (path == "/admin/json/get/user") return new GetUserBaseInfoResponse { GlobalResult = denied };
                    return new GetGroupInfoResponse { GlobalResult = denied };
                }
                switch (path)
                {
                    case "/admin/json/get/authenticate":
                        return new AuthResponse { GlobalResult = ok, Token = "T-" + login, User = known[login].Item2, Domain = DomainId, Login = login };
                    case "/admin/json/get/logout":
                        return new LogoutResponse { GlobalResult = ok };
                    case "/admin/json/get/userFull":
                        {
                            var req = body.JsonToObjectConverter<GetUserFullInfoRequest>();
                            var users = new[] { User(JanId, "jan"), User(AdminId, "admin") }.Where(u => req.Guid == null || u.Guid == req.Guid);
                            var resp = new GetUserFullInfoResponse { GlobalResult = ok };
                            resp.SetUserInfoFull(users.Select(u => new UserInfoFull { UserInfoBase = u, GroupInfo = u.Guid == JanId ? new List<GroupInfo> { Group() } : new List<GroupInfo>() }).ToArray());
                            return resp;
                        }
                    case "/admin/json/get/user":
                        {
                            var resp = new GetUserBaseInfoResponse { GlobalResult = ok };
                            resp.SetUserInfo(new[] { User(JanId, "jan"), User(AdminId, "admin") });
                            return resp;
                        }
                    case "/admin/json/get/group":
                        {
                            var resp = new GetGroupInfoResponse { GlobalResult = ok };
                            resp.SetGroupInfo(new[] { Group() });
                            return resp;
                        }
                }
                return null;
            }

            void Serve()
            {
                while (mListener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = mListener.GetContext(); } catch { return; }
                    try
                    {
                        string path = ctx.Request.Url.AbsolutePath, text;
                        lock (Paths) Paths.Add(path);
                        using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
                        lock (Paths) Paths.Add(text);
                        var answer = Answer(path, JsonConvert.DeserializeObject<JObject>(text));
                        ctx.Response.StatusCode = answer == null ? 404 : 200;
                        if (answer != null)
                        {
                            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer.ObjectToJsonConverter()));
                            ctx.Response.ContentType = "application/json";
                            ctx.Response.OutputStream.Write(data, 0, data.Length);
                        }
                    }
                    catch (Exception ex) { Console.Error.WriteLine(ex); ctx.Response.StatusCode = 500; }
                    finally { ctx.Response.Close(); }
                }
            }

            public void Dispose() { mListener.Close(); }
        }

        [Fact]
        public void OldApiClientAuthenticatesAndListsUsersAndGroupsThroughTheBridge()
        {
            int ds2 = FreePort(), domain = FreePort(), editor = FreePort();
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-bridge-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(BinDir, Exe), Path.Combine(dir, Exe));
            File.WriteAllText(Path.Combine(dir, Exe + ".config"), File.ReadAllText(Path.Combine(BinDir, Exe + ".config"))
                .Replace("127.0.0.1:8710", "127.0.0.1:" + ds2).Replace("127.0.0.1:8711", "127.0.0.1:" + domain).Replace("127.0.0.1:8712", "127.0.0.1:" + editor));
            var psi = new ProcessStartInfo("mono", Exe) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["MONO_PATH"] = BinDir;
            var lines = new List<string>();
            using (var peer = new Domain2Peer(ds2))
            using (var bridge = Process.Start(psi))
            {
                try
                {
                    DataReceivedEventHandler add = (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
                    bridge.OutputDataReceived += add;
                    bridge.ErrorDataReceived += add;
                    bridge.BeginOutputReadLine();
                    bridge.BeginErrorReadLine();
                    var until = DateTime.UtcNow.AddSeconds(30);
                    while (DateTime.UtcNow < until && !lines.ToArray().Any(l => l.Contains("Bridge is running") || l.Contains("cannot be started")))
                        Thread.Sleep(100);
                    Assert.Contains(lines.ToArray(), l => l.Contains("Bridge is running"));

                    // the alarm server's login (253) through the bridge, answered from Domain2
                    string uri = "http://127.0.0.1:" + domain + "/domain";
                    var jan = DomainServerClient.AuthenticateUser(uri, "jan", "pw", true, out var groups, out _);
                    Assert.Equal(JanId, jan.Id);
                    Assert.Equal("jan", jan.Name);
                    Assert.Equal("Operators", Assert.Single(groups).Name);
                    Assert.Null(DomainServerClient.AuthenticateUser(uri, "jan", "wrong", false, out groups, out _));

                    // the user editor's lists
                    var client = new DomainEditorClient(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://127.0.0.1:" + editor + "/domainEditor"));
                    Assert.False(client.Login("admin", "wrong"));
                    Assert.ThrowsAny<FaultException>(() => client.GetAllUsers());
                    Assert.True(client.Login("admin", "CHANGE_ME"));
                    Assert.Equal(new[] { "admin", "jan" }, client.GetAllUsers().Select(u => u.Name).OrderBy(n => n));
                    var operators = Assert.Single(client.GetAllGroups(true));
                    Assert.Equal("Operators", operators.Name);
                    Assert.Equal("jan", Assert.Single(operators.Members).Name);
                    client.Logout();
                    client.Close();
                    lock (peer.Paths) Assert.Contains("/admin/json/get/userFull", peer.Paths);
                }
                catch (Exception ex)
                {
                    throw new Exception("bridge output:\n" + string.Join("\n", lines.ToArray()) + "\nDomain2 requests:\n" + string.Join("\n", peer.Paths), ex);
                }
                finally
                {
                    if (!bridge.HasExited) { bridge.Kill(); bridge.WaitForExit(5000); }
                    try { Directory.Delete(dir, true); } catch (IOException) { }
                }
            }
        }
    }
}
