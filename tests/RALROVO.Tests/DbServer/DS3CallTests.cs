using System;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.DS3.Shared;
using RALROVO.Service.Client.ApiCaller;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.StatServer.Shared;
using Xunit;
using ApiClient = RALROVO.Service.Client.ApiCaller.Newtonsoft.ApiClient;
using ApiClientSettings = RALROVO.Service.Client.ApiCaller.Newtonsoft.ApiClientSettings;

namespace RALROVO.Tests.DbServer
{
    /// <summary>
    /// A DS3 login call as the DS3 client makes it (ApiCallerV3Object with DS3's serialization converters). The
    /// DS3 service can't be had here: a loopback listener answers the route, reading and writing through the same
    /// DS3 contracts (303).
    /// </summary>
    public class DS3CallTests
    {
        [Fact]
        public async Task Login_request_and_response_cross_the_wire_through_the_ds3_contracts()
        {
            var options = StjSerializer.CreateJsonOptions(DS3ApiInfo.CallerSerializationConverters);
            var listener = new HttpListener();
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            string seenName = null;
            var served = Task.Run(() =>
            {
                var ctx = listener.GetContext();
                var request = JsonSerializer.Deserialize<RequestV3<LoginRequest>>(new StreamReader(ctx.Request.InputStream).ReadToEnd(), options);
                seenName = ctx.Request.Url.AbsolutePath + " " + request.CredentialsV3.Name;
                var response = new ResponseV3<LoginResponse>
                {
                    Data = new LoginResponse { Token = "t-1", LoggedUser = new AmUser { Login = request.CredentialsV3.Name } }
                };
                byte[] body = JsonSerializer.SerializeToUtf8Bytes(response, options);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });

            var client = new ApiClient(new ApiClientSettings { ServiceShortName = "DS3", ServiceLongName = "DS3", ServiceBaseUri = "http://127.0.0.1:" + port, StatisticsService = new NullStatisticsService() });
            var login = new RequestV3<LoginRequest> { CredentialsV3 = new ServerCredentialsV3 { Name = "alice", Password = "pw" }, Request = new LoginRequest() };
            var result = await new ApiCallerV3Object<LoginRequest, LoginResponse>(client, "api/login", login, options, CancellationToken.None).ExecuteAsync();
            await served;
            listener.Stop();

            Assert.True(result.CallOk, result.CallMessage);
            Assert.True(result.ResultOk);
            Assert.Equal("t-1", result.Response.Data.Token.Value);
            Assert.Equal("alice", result.Response.Data.LoggedUser.Value.Login.Value);
            Assert.Equal("/api/login alice", seenName);
        }
    }
}
