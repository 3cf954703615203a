/*
 * Tests the DS3 client and its users against an HttpListener on a loopback port that stands in for
 * the service. A background task serves a fixed number of requests. It deserializes each RequestV3
 * body with the same JSON options the client uses and answers with a ResponseV3 built from the
 * same contracts. The test awaits the server task before asserting, so every request has been
 * handled and recorded. The last test starts no listener and checks what the token cache does when
 * the service cannot be reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.DS3.Client;
using RALROVO.DS3.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.StatServer.Shared;
using Xunit;

namespace RALROVO.Tests.DbServer
{
    /// <summary>
    /// The DS3 client 264 as its caller (350's DomainClientDS3) uses it: a login, then the token's info. The DS3
    /// service can't be had here: a loopback listener answers the two routes, reading and writing through the
    /// same DS3 contracts (303).
    /// </summary>
    public class DS3CallTests
    {
        [Fact]
        public async Task Ds3_client_logs_in_and_reads_the_token_info_back()
        {
            // Built from the caller converters, so the fake service reads and writes exactly the
            // shape the client uses, including wrapped values that are read through .Value.
            var options = StjSerializer.CreateJsonOptions(DS3ApiInfo.CallerSerializationConverters);
            // Binding a TcpListener to port 0 obtains a free port. It is released at once so the
            // HttpListener, which cannot choose its own port, can take it.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Written only on the server task and read after that task is awaited, so the two
            // never touch it at the same time.
            var seen = new List<string>();
            var served = Task.Run(() =>
            {
                // Serves exactly two requests to match the two client calls. Any path other than
                // the login route is answered as the token-info route.
                for (int i = 0; i < 2; i++)
                {
                    var ctx = listener.GetContext();
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    byte[] answer;
                    if (ctx.Request.Url.AbsolutePath == "/api/login")
                    {
                        var request = JsonSerializer.Deserialize<RequestV3<LoginRequest>>(body, options);
                        seen.Add("login " + request.CredentialsV3.Name);
                        answer = JsonSerializer.SerializeToUtf8Bytes(new ResponseV3<LoginResponse>
                        {
                            Data = new LoginResponse { Token = "t-1", LoggedUser = new AmUser { Login = request.CredentialsV3.Name } }
                        }, options);
                    }
                    else
                    {
                        var request = JsonSerializer.Deserialize<RequestV3<GetTokensInfoRequest>>(body, options);
                        // Records the path, the credential token and the foreign tokens. The final
                        // assert therefore checks that the client sent the login's token in both
                        // places.
                        seen.Add(ctx.Request.Url.AbsolutePath + " " + request.CredentialsV3.Token + " " + string.Join(",", request.Request.ForeignTokens.Value));
                        answer = JsonSerializer.SerializeToUtf8Bytes(new ResponseV3<IEnumerable<AmTokenInfo>>
                        {
                            Data = new List<AmTokenInfo> { new AmTokenInfo { Token = "t-1", User = new AmUser { Login = "alice" } } }
                        }, options);
                    }
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                }
            });

            var client = new DS3Client(new DS3ClientSettings { ServiceBaseUri = "http://127.0.0.1:" + port, StatisticsService = new NullStatisticsService() });
            var login = await client.Login_Execute(new RequestV3<LoginRequest> { CredentialsV3 = new ServerCredentialsV3 { Name = "alice", Password = "pw" } }, CancellationToken.None);
            string token = login.Response.Data.Token.Value;
            var info = await client.GetTokensInfo_Execute(new RequestV3<GetTokensInfoRequest>
            {
                CredentialsV3 = new ServerCredentialsV3 { Token = token },
                Request = new GetTokensInfoRequest { ForeignTokens = new List<string> { token } }
            }, CancellationToken.None);
            // Waiting here guarantees both requests were served and seen is complete before the
            // listener stops.
            await served;
            listener.Stop();

            // CallMessage is shown as the failure text when a call did not succeed.
            Assert.True(login.ResultOk, login.CallMessage);
            Assert.True(info.ResultOk, info.CallMessage);
            Assert.Equal("alice", info.Response.Data.Single().User.Value.Login.Value);
            // Pins the order of the calls, the login name and the token-info route the client
            // used.
            Assert.Equal(new[] { "login alice", "/api/get/tokensInfo t-1 t-1" }, seen);
        }

        // 350's DS3 domain client asked for another token's info looks that token up, not its own credentials'.
        [Fact]
        public async Task Domain_client_reads_the_info_of_the_token_asked_for()
        {
            var options = StjSerializer.CreateJsonOptions(DS3ApiInfo.CallerSerializationConverters);
            int port = Domain2.Domain2HostFixture.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var served = Task.Run(() =>
            {
                var ctx = listener.GetContext();
                var request = JsonSerializer.Deserialize<RequestV3<GetTokensInfoRequest>>(new StreamReader(ctx.Request.InputStream).ReadToEnd(), options);
                // Exactly one foreign token is expected. The answer's login depends on which token
                // was asked for, so the result shows which token the client looked up.
                string asked = request.Request.ForeignTokens.Value.Single();
                byte[] answer = JsonSerializer.SerializeToUtf8Bytes(new ResponseV3<IEnumerable<AmTokenInfo>>
                {
                    Data = new List<AmTokenInfo> { new AmTokenInfo { Token = asked, User = new AmUser { Guid = Guid.NewGuid(), Login = asked == "t-bob" ? "bob" : "alice",
                        NativeDomain = new AmDomainBase { Guid = Guid.NewGuid(), Name = "main" } } } }
                }, options);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            });

            // DSType DS3 makes the wrapper talk to the DS3 service at DSUri.
            var client = new RALROVO.DomainWrapper.Client.DomainWrapperClient(new RALROVO.DomainWrapper.Client.DomainWrapperClientConfig
                { DSUri = "http://127.0.0.1:" + port, DSType = RALROVO.DomainWrapper.Client.DomainWrapperClient.DomainClientType.DS3 }, 2, "test", "1", new NullStatisticsService(), null);
            // The credential token and the token asked about differ. The expected login belongs to
            // the one asked about.
            var info = await client.GetTokenInfo(new RALROVO.DomainWrapper.Client.DomainWrapperClient.CredentialsToken { Token = "t-alice" }, "t-bob");
            await served;
            listener.Stop();

            Assert.True(info.IsOk);
            Assert.Equal("t-bob", info.Token);
            Assert.Equal("bob", info.Login);
        }

        // A token cache made without options (its constructor allows it) asks the service on a miss.
        [Fact]
        public async Task Token_cache_without_options_looks_a_missing_token_up()
        {
            // The port is free but nothing listens on it, so any call to the service fails.
            var client = new DS3Client(new DS3ClientSettings { ServiceBaseUri = "http://127.0.0.1:" + Domain2.Domain2HostFixture.FreePort(), StatisticsService = new NullStatisticsService() });
            // The cache has no entry for the token, so it asks the service. The failed call yields
            // null rather than an exception.
            Assert.Null(await new TokenCache(client, null, null).GetTokenInfo("t-1", CancellationToken.None));
        }
    }
}
