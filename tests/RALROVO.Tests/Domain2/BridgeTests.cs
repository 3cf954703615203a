/*
 * Runs the bridge host executable under Mono as a child process against an in-process HTTP peer
 * that answers the Domain2 JSON API, then drives the bridge with the old Domain1 clients. Each
 * test builds a Bridge, which picks free loopback ports, starts a Domain2Peer, copies the exe into
 * a temp folder with a config rewritten to those ports, and waits for the bridge to report that it
 * runs. The peer authenticates every request from a fixed two-user table or from tokens it has
 * issued, and it records each path and body. It also keeps written metadata, so tests can assert
 * on what the bridge sent. Check wraps any failure with the bridge's log and those recorded
 * requests.
 */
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
using RALROVO.JalmeDor.Domain.Shared;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Remote;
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
        /// <summary>
        /// Resolved once for the class; every file path below is built from it.
        /// </summary>
        static readonly string Root = FindRoot();
        /// <summary>
        /// The bridge's build output: the exe and its config are read from here, and MONO_PATH
        /// later points here so the copied exe still finds its assemblies.
        /// </summary>
        static readonly string BinDir = Path.Combine(Root, "299_RALROVODomain2Domain1BridgeHost", "bin", "Debug", "net48");
        const string Exe = "RALROVO.Domain2.Domain1Bridge.Host.exe";
        /// <summary>
        /// Fixed ids the peer answers with: the domain of every successful authentication, the two
        /// users of its table, and the one group it gives jan.
        /// </summary>
        static readonly Guid DomainId = new Guid("11111111-1111-1111-1111-111111111111");
        static readonly Guid JanId = new Guid("22222222-2222-2222-2222-222222222222");
        static readonly Guid AdminId = new Guid("33333333-3333-3333-3333-333333333333");
        static readonly Guid OperatorsId = new Guid("44444444-4444-4444-4444-444444444444");

        /// <summary>
        /// Walks up from the test assembly's base directory one parent at a time and returns the
        /// first directory that holds RALROVO.sln.
        /// </summary>
        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "RALROVO.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port; the listener is stopped at
        /// once so the peer or the bridge can bind the number returned.
        /// </summary>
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
            /// <summary>
            /// Each request adds two entries, its path and then its raw body, so paths and bodies
            /// alternate; the list is its own lock because the serving thread appends while tests
            /// read.
            /// </summary>
            public readonly List<string> Paths = new List<string>();
            /// <summary>
            /// A copy taken under the lock, so callers can enumerate it while the serving thread
            /// keeps appending.
            /// </summary>
            public string[] Requests { get { lock (Paths) return Paths.ToArray(); } }

            public Domain2Peer(int port)
            {
                mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                mListener.Start();
                // A background thread, so an open listener cannot keep the test process alive.
                mThread = new Thread(Serve) { IsBackground = true };
                mThread.Start();
            }

            static UserInfoBase User(Guid id, string login)
            {
                // Builds a new record on every call, so no two responses share user objects.
                return new UserInfoBase { Guid = id, UserInfoBaseData = new UserInfoBaseData { Login = login, Description = login + " user" } };
            }

            static GroupInfo Group()
            {
                // The only group the peer knows; userFull lists it for jan alone.
                return new GroupInfo { Guid = OperatorsId, GroupDetail = new GroupDetail { Name = "Operators", Description = "plant operators" } };
            }

            // a value in the request's JSON (camel-case keys), wherever it is nested
            static string Find(JToken token, string key)
            {
                if (token == null) return null;
                if (token is JObject o)
                {
                    // Direct keys are checked before descending, and the match ignores case, so
                    // "Login" finds the camel-case "login"; a key whose value is an object or
                    // array is not a match, and the search goes on into the children.
                    if (o.GetValue(key, StringComparison.OrdinalIgnoreCase) is JValue v) return (string)v;
                }
                // Depth-first through properties and their values: for
                // {"authData":{"login":"jan"}} the outer object has no login key, so its property,
                // then the property's object, is searched and "jan" comes back.
                foreach (var child in token.Children())
                {
                    var found = Find(child, key);
                    if (found != null) return found;
                }
                return null;
            }

            /// <summary>
            /// Maps login to (password, user id); only these two logins can authenticate by
            /// password.
            /// </summary>
            static readonly Dictionary<string, Tuple<string, Guid>> Known = new Dictionary<string, Tuple<string, Guid>> { { "jan", Tuple.Create("pw", JanId) }, { "admin", Tuple.Create("CHANGE_ME", AdminId) } };
            // tokens Domain2 has issued or registered, and their users
            readonly Dictionary<string, Guid> mTokens = new Dictionary<string, Guid>();
            // the users' metadata (the old API's user store), by user and key
            readonly Dictionary<Guid, Dictionary<string, string>> mMetadata = new Dictionary<Guid, Dictionary<string, string>>();
            /// <summary>
            /// Returns a copy taken under the peer's lock; the indexer throws KeyNotFoundException
            /// while nothing has been written for that user, which the metadata test relies on
            /// while it polls.
            /// </summary>
            public Dictionary<string, string> Metadata(Guid user) { lock (mTokens) return new Dictionary<string, string>(mMetadata[user]); }

            /// <summary>
            /// Called only from Serve under the mTokens lock; a null result for a path it does not
            /// know becomes a 404.
            /// </summary>
            ResponseMessageBase Answer(string path, JObject body)
            {
                // One success result shared by every allowed answer.
                var ok = new GlobalResult { Result = (uint)DomainExceptionType.OK };
                // as Domain2 does, every request is authenticated by its login data or its token
                string login = Find(body["authInfo"], "Login"), password = Find(body["authInfo"], "Password"), token = (string)body["token"];
                // A chip number of 0042 signs in as jan whatever login or password came with it;
                // otherwise a login is kept only if it is in Known with the matching password.
                if (Find(body["authInfo"], "ChipNumber") == "0042")  // jan's RFID chip
                    login = "jan";
                else if (login != null && !(Known.TryGetValue(login, out var entry) && entry.Item1 == password))
                    login = null;
                // A valid login wins over a token; with neither a valid login nor a registered
                // token the user is Guid.Empty. Example: no authInfo and token "T-jan" issued
                // earlier give JanId.
                Guid user = login != null ? Known[login].Item2 : token != null && mTokens.TryGetValue(token, out var owner) ? owner : Guid.Empty;
                if (user == Guid.Empty)
                {
                    var denied = new GlobalResult { Result = (uint)DomainExceptionType.USR_NO_RIGHT, ResultStr = "bad login" };
                    // A refusal still uses the response type the path expects, so the bridge can
                    // read it; the paths not listed, logout and group among them, get a group
                    // response.
                    switch (path)
                    {
                        case "/admin/json/get/authenticate": return new AuthResponse { GlobalResult = denied };
                        case "/admin/json/get/tokenInfo": return new GetTokenInfoResponse { GlobalResult = denied };
                        case "/admin/json/get/userFull": return new GetUserFullInfoResponse { GlobalResult = denied };
                        case "/admin/json/set/metadata": return new SetMetadataResponse { GlobalResult = denied };
                        case "/admin/json/get/user": return new GetUserBaseInfoResponse { GlobalResult = denied };
                        default: return new GetGroupInfoResponse { GlobalResult = denied };
                    }
                }
                switch (path)
                {
                    case "/admin/json/get/authenticate":
                        {
                            // the old API's tokens are registered with the login (auth type USR_PWD_DS1)
                            string issued = Find(body["authInfo"], "Token") ?? "T-" + login;
                            // Stores the token for the user, so later token-only requests resolve
                            // to them; for jan with no token in the request it is "T-jan", and
                            // issuing the same token again only overwrites its owner.
                            mTokens[issued] = user;
                            return new AuthResponse { GlobalResult = ok, Token = issued, User = user, Domain = DomainId, Login = login };
                        }
                    case "/admin/json/get/logout":
                        // Removes the token that came with this request; no other path removes a
                        // token.
                        mTokens.Remove(token);
                        return new LogoutResponse { GlobalResult = ok };
                    case "/admin/json/get/tokenInfo":
                        {
                            var resp = new GetTokenInfoResponse { GlobalResult = ok };
                            // First always finds a match here, because user can only be JanId or
                            // AdminId, the only ids Known or mTokens hold.
                            resp.SetUserBaseInfo(new[] { User(JanId, "jan"), User(AdminId, "admin") }.First(u => u.Guid == user));
                            return resp;
                        }
                    case "/admin/json/get/userFull":
                        {
                            var req = body.JsonToObjectConverter<GetUserFullInfoRequest>();
                            // Without a Guid in the request both users are returned.
                            var users = new[] { User(JanId, "jan"), User(AdminId, "admin") }.Where(u => req.Guid == null || u.Guid == req.Guid);
                            var resp = new GetUserFullInfoResponse { GlobalResult = ok };
                            // Only jan is given the Operators group; admin gets an empty list.
                            resp.SetUserInfoFull(users.Select(u => new UserInfoFull { UserInfoBase = u, GroupInfo = u.Guid == JanId ? new List<GroupInfo> { Group() } : new List<GroupInfo>() }).ToArray());
                            return resp;
                        }
                    case "/admin/json/set/metadata":
                        {
                            var req = body.JsonToObjectConverter<SetMetadataRequest>();
                            // The values go to the user named in the request, not to the
                            // authenticated one; that user's dictionary is made on the first
                            // write, and later writes overwrite key by key.
                            if (!mMetadata.TryGetValue(req.User, out var md)) mMetadata[req.User] = md = new Dictionary<string, string>();
                            foreach (var item in req.GetMetadata()) md[item.Key] = item.Value;
                            return new SetMetadataResponse { GlobalResult = ok };
                        }
                    case "/admin/json/get/user":
                        {
                            var resp = new GetUserBaseInfoResponse { GlobalResult = ok };
                            // Both users, whatever the request asks for.
                            resp.SetUserInfo(new[] { User(JanId, "jan"), User(AdminId, "admin") });
                            return resp;
                        }
                    case "/admin/json/get/group":
                        {
                            var resp = new GetGroupInfoResponse { GlobalResult = ok };
                            // Always just the Operators group.
                            resp.SetGroupInfo(new[] { Group() });
                            return resp;
                        }
                }
                // Reached only for a path the switch above does not name; Serve answers it with
                // 404.
                return null;
            }

            /// <summary>
            /// Handles one request at a time, in arrival order, until the listener stops.
            /// </summary>
            void Serve()
            {
                while (mListener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once Dispose closes the listener, which ends the thread.
                    try { ctx = mListener.GetContext(); } catch { return; }
                    try
                    {
                        string path = ctx.Request.Url.AbsolutePath, text;
                        // The path is recorded before the body is read, so a request whose body
                        // cannot be handled still shows in a failure message.
                        lock (Paths) Paths.Add(path);
                        using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
                        lock (Paths) Paths.Add(text);
                        ResponseMessageBase answer;
                        // The same lock Metadata takes, so a test reading metadata never sees a
                        // dictionary that a write is still changing.
                        lock (mTokens) answer = Answer(path, JsonConvert.DeserializeObject<JObject>(text));
                        // The status is set before any body bytes are written.
                        ctx.Response.StatusCode = answer == null ? 404 : 200;
                        if (answer != null)
                        {
                            // The response goes through the model's own ObjectToJsonConverter
                            // before serialization, as requests come in through
                            // JsonToObjectConverter.
                            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer.ObjectToJsonConverter()));
                            ctx.Response.ContentType = "application/json";
                            ctx.Response.OutputStream.Write(data, 0, data.Length);
                        }
                    }
                    catch (Exception ex) { Console.Error.WriteLine(ex); ctx.Response.StatusCode = 500; }
                    finally { ctx.Response.Close(); }
                }
            }

            /// <summary>
            /// Closing the listener makes the pending GetContext throw, which ends the serving
            /// thread.
            /// </summary>
            public void Dispose() { mListener.Close(); }
        }

        /// <summary>The bridge program with its own config, pointed at the peer.</summary>
        sealed class Bridge : IDisposable
        {
            /// <summary>
            /// Both ports are picked when the object is created, before the constructor body
            /// rewrites the config with them.
            /// </summary>
            public readonly int DomainPort = FreePort(), EditorPort = FreePort();
            public readonly Domain2Peer Peer;
            /// <summary>
            /// Each bridge gets its own temp directory under a new Guid, so its config is never
            /// shared with another run.
            /// </summary>
            readonly string mDir = Path.Combine(Path.GetTempPath(), "ralrovo-bridge-" + Guid.NewGuid().ToString("N"));
            /// <summary>
            /// Every line the child writes to stdout or stderr, in arrival order; the output events
            /// append to it, hence the lock.
            /// </summary>
            readonly List<string> mLines = new List<string>();
            readonly Process mProcess;

            public Bridge()
            {
                // The peer's port only goes into the config, and the peer is started before the
                // bridge so it already listens when the bridge first calls it.
                int ds2 = FreePort();
                Peer = new Domain2Peer(ds2);
                Directory.CreateDirectory(mDir);
                File.Copy(Path.Combine(BinDir, Exe), Path.Combine(mDir, Exe));
                // The three loopback addresses in the shipped config are replaced: the first with
                // the peer's port, the others with DomainPort and EditorPort, which the tests
                // connect to.
                File.WriteAllText(Path.Combine(mDir, Exe + ".config"), File.ReadAllText(Path.Combine(BinDir, Exe + ".config"))
                    .Replace("127.0.0.1:8710", "127.0.0.1:" + ds2).Replace("127.0.0.1:8711", "127.0.0.1:" + DomainPort).Replace("127.0.0.1:8712", "127.0.0.1:" + EditorPort));
                // Runs the copied exe under mono from the temp directory, so it reads the
                // rewritten config that sits beside it.
                var psi = new ProcessStartInfo("mono", Exe) { WorkingDirectory = mDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                psi.EnvironmentVariables["MONO_PATH"] = BinDir;
                mProcess = Process.Start(psi);
                // One handler for both streams; the null Data that marks the end of a stream is
                // skipped.
                DataReceivedEventHandler add = (s, e) => { if (e.Data != null) lock (mLines) mLines.Add(e.Data); };
                mProcess.OutputDataReceived += add;
                mProcess.ErrorDataReceived += add;
                mProcess.BeginOutputReadLine();
                mProcess.BeginErrorReadLine();
                // Waits at most 30 seconds, polling every 100 ms, for the start line or the
                // failure line; a timeout throws nothing here, and Check fails later if the start
                // line is missing.
                var until = DateTime.UtcNow.AddSeconds(30);
                while (DateTime.UtcNow < until && !Output.Any(l => l.Contains("Bridge is running") || l.Contains("cannot be started")))
                    Thread.Sleep(100);
            }

            public string[] Output { get { lock (mLines) return mLines.ToArray(); } }

            /// <summary>
            /// The HTTP endpoint of the old Domain service that the bridge exposes.
            /// </summary>
            public string DomainUri { get { return "http://127.0.0.1:" + DomainPort + "/domain"; } }

            /// <summary>Runs the checks; a failure carries the bridge's log and the Domain2 requests.</summary>
            public void Check(Action checks)
            {
                try
                {
                    // The start check sits inside the try, so a bridge that never started is
                    // reported together with its own output.
                    Assert.Contains(Output, l => l.Contains("Bridge is running"));
                    checks();
                }
                catch (Exception ex)
                {
                    // The original failure is kept as the inner exception.
                    throw new Exception("bridge output:\n" + string.Join("\n", Output) + "\nDomain2 requests:\n" + string.Join("\n", Peer.Requests), ex);
                }
            }

            public void Dispose()
            {
                // Killed only if still running, and the wait is bounded at 5 seconds, so a process
                // that will not exit cannot hang the test.
                if (!mProcess.HasExited) { mProcess.Kill(); mProcess.WaitForExit(5000); }
                mProcess.Dispose();
                // The peer is closed only after the bridge process is gone.
                Peer.Dispose();
                // An IOException while deleting is ignored and the folder is left behind.
                try { Directory.Delete(mDir, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// Covers password sign-in, the user store write and the editor's user and group lists in
        /// one bridge run.
        /// </summary>
        [Fact]
        public void OldApiClientAuthenticatesAndListsUsersAndGroupsThroughTheBridge()
        {
            // A new bridge process and peer for this test; disposing stops both.
            using (var bridge = new Bridge())
                bridge.Check(() =>
                {
                    // the alarm server's login (253) through the bridge, answered from Domain2
                    var jan = DomainServerClient.AuthenticateUser(bridge.DomainUri, "jan", "pw", true, out var groups, out _);
                    // The id and name come from the peer's table through the bridge.
                    Assert.Equal(JanId, jan.Id);
                    Assert.Equal("jan", jan.Name);
                    // The group name comes from the peer's userFull answer, where jan has only
                    // Operators.
                    Assert.Equal("Operators", Assert.Single(groups).Name);
                    // A wrong password makes the peer answer USR_NO_RIGHT, and the old client
                    // returns null for it.
                    Assert.Null(DomainServerClient.AuthenticateUser(bridge.DomainUri, "jan", "wrong", false, out groups, out _));

                    // the user store: values written for jan land in jan's Domain2 metadata (reading them back
                    // through the bridge needs a Task-based service operation, whose result Mono's WCF drops)
                    var domain = new DomainClient(new BasicHttpBinding(), new EndpointAddress(bridge.DomainUri));
                    // The peer stores lang and theme under JanId.
                    domain.SetUserStoreData(new ServerCredentials { Name = "jan", Password = "pw" }, new[] { new SimpleKeyValuePair("lang", "cs"), new SimpleKeyValuePair("theme", "dark") });
                    // (the operation is Task-based on the bridge: Mono's WCF answers before the write reaches Domain2)
                    string theme = null;
                    // Polls up to 100 times, 100 ms apart; KeyNotFoundException means jan has no
                    // metadata yet or theme has not arrived.
                    for (int i = 0; i < 100 && theme == null; i++)
                        try { theme = bridge.Peer.Metadata(JanId)["theme"]; } catch (KeyNotFoundException) { Thread.Sleep(100); }
                    Assert.Equal("dark", theme);
                    domain.Close();

                    // the user editor's lists
                    var client = new DomainEditorClient(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://127.0.0.1:" + bridge.EditorPort + "/domainEditor"));
                    // A failed login leaves the editor session unauthenticated, so listing users
                    // on the next line must raise a FaultException.
                    Assert.False(client.Login("admin", "wrong"));
                    Assert.ThrowsAny<FaultException>(() => client.GetAllUsers());
                    // Matches the admin entry in the peer's Known table.
                    Assert.True(client.Login("admin", "CHANGE_ME"));
                    // Sorted, so the test does not depend on the order the bridge returns.
                    Assert.Equal(new[] { "admin", "jan" }, client.GetAllUsers().Select(u => u.Name).OrderBy(n => n));
                    var operators = Assert.Single(client.GetAllGroups(true));
                    Assert.Equal("Operators", operators.Name);
                    // The single member comes from the peer giving jan, and only jan, the
                    // Operators group.
                    Assert.Equal("jan", Assert.Single(operators.Members).Name);
                    client.Logout();
                    client.Close();
                    // Mono's net.tcp client leaves an ambient transaction on the thread that made it; cleared, or
                    // SQLite connections a later test opens on this thread enlist in it and never commit
                    System.Transactions.Transaction.Current = null;
                });
        }

        [Fact]
        public void UserLookupByPartialInformationSignsItsDomain2SessionOut()
        {
            // A new bridge process and peer for this test.
            using (var bridge = new Bridge())
                bridge.Check(() =>
                {
                    // the alarm server's impersonation (253): signs in to Domain2 for the lookup, and out again
                    var jan = DomainServerClient.GetUserFromPartialInformation(bridge.DomainUri, "jan", "pw",
                        new RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo { Name = "jan" }, true, out _, out _);
                    // The looked-up user is jan as the peer knows him.
                    Assert.Equal(JanId, jan.Id);
                    // Requests holds paths and bodies alike, but Contains compares whole entries,
                    // so only a recorded logout path matches.
                    Assert.Contains("/admin/json/get/logout", bridge.Peer.Requests);
                });
        }

        [Fact]
        public void RegisteredAndRfidTokensAuthenticateUntilUnregistered()
        {
            using (var bridge = new Bridge())
                bridge.Check(() =>
                {
                    // the synchronous calls: Mono's WCF client sends a Task-based call under its method name (ManageTokenAsync)
                    var client = new DomainClient(new BasicHttpBinding(), new EndpointAddress(bridge.DomainUri));
                    // The token id is what later token sign-ins present; it expires an hour ahead.
                    var token = new RALROVO.JalmeDor.Domain.Shared.RemoteAccess.TokenInfo { Id = "sso-1", Expiration = DateTime.UtcNow.AddHours(1), RenewOnTokenAuth = TimeSpan.FromMinutes(10) };
                    // Registering signs jan in with his password, after which the peer knows sso-1
                    // as jan's token.
                    Assert.True(client.ManageToken("jan", "pw", ManageTokenOperation.Register, token).Ok);
                    var auth = client.AuthenticateToken("sso-1", true, null);
                    // The token resolves to jan through the peer's token table.
                    Assert.Equal(JanId, auth.User.Id);
                    // The group list comes from the peer's userFull answer.
                    Assert.Equal("Operators", Assert.Single(auth.Groups).Name);
                    // An id the peer never issued resolves to no user.
                    Assert.Null(client.AuthenticateToken("unknown", false, null).User);

                    Assert.True(client.ManageToken("jan", "pw", ManageTokenOperation.Unregister, token).Ok);
                    // After unregistering, the same id no longer authenticates.
                    Assert.Null(client.AuthenticateToken("sso-1", false, null).User);

                    // an RFID chip gets a token of its user
                    var rfid = client.RegisterTokenForRfidAuthentication("0042");
                    // Chip 0042 is the one the peer maps to jan, so the token issued for it
                    // belongs to jan.
                    Assert.Equal("jan", rfid.Login);
                    // The issued token id signs in as jan.
                    Assert.Equal(JanId, client.AuthenticateToken(rfid.TokenId, false, null).User.Id);
                    // Any other chip falls through to the login check with no login, is refused,
                    // and yields no token id.
                    Assert.Null(client.RegisterTokenForRfidAuthentication("0099").TokenId);
                    // Closes the client before the bridge is disposed.
                    client.Close();
                });
        }
    }
}
