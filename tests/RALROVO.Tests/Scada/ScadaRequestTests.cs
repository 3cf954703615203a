using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.RemoteAccess.Client;
using Xunit;
using V2 = RALROVO.Core.Rest.RemoteData;

namespace RALROVO.Tests.Scada
{
    /// <summary>
    /// Requests as the SCADA server (292) reads them: a paged request through the XML format, a
    /// V3 request through 414's TreatRequestV3, and the v2 history query as 014's client posts it.
    /// </summary>
    public class ScadaRequestTests
    {
        static Guid[] RoundTrip(Guid[] projectIds)
        {
            const string ns = RequestBase.RequestXmlNamespace;
            string xml = RalrovoXmlSerializer.ToXml(ns, "req", new GetProjectStatsRequest { ProjectIds = projectIds, Count = 10 }, null);
            return RalrovoXmlSerializer.ReadFromXml<GetProjectStatsRequest>(ns, "req", xml, null).ProjectIds;
        }

        [Fact]
        public void An_empty_project_list_reads_back_as_none_and_an_absent_one_as_all()
        {
            Assert.Empty(RoundTrip(new Guid[0]));
            Assert.Null(RoundTrip(null));
        }

        [Fact]
        public async Task A_v3_request_with_empty_credentials_is_refused_before_its_handler()
        {
            bool handled = false;
            var response = new MemoryStream();
            await TreatRequestUtilities.TreatRequestV3<BaseResponseDataV3, BaseRequestDataV3>("test", new MemoryStream(Encoding.UTF8.GetBytes("{\"credentials\":{}}")),
                response, "json", () => "test", mime => { }, req => { handled = true; return Task.FromResult(new ResponseV3<BaseResponseDataV3>(new ResultV3(), new BaseResponseDataV3())); }, null, null);

            Assert.False(handled);
            Assert.Contains("Missing credentials.", Encoding.UTF8.GetString(response.ToArray()));
        }

        // The client's (014) v2 history download posts the history query, which the server's
        // api/v2/get/history reads back as its GetHistoryRequestV2.
        [Fact]
        public async Task A_v2_history_download_posts_the_history_query()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            try
            {
                var posted = new MemoryStream();
                var serving = Task.Run(async () =>
                {
                    HttpListenerContext ctx = await listener.GetContextAsync();
                    ctx.Request.InputStream.CopyTo(posted);
                    ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                });
                var dp = new HistoryTuple { ProviderId = Guid.NewGuid(), DpId = Guid.NewGuid() };
                var from = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var query = new GetHistoryRequestV2 { ProjectId = Guid.NewGuid(), Count = 10, ProvidersDps = new List<HistoryTuple> { dp }, From = from, To = from.AddHours(1) };

                // The peer answers 404, so the call throws: only the query it posted counts here.
                using (var client = new ScadaClient(new Uri($"http://127.0.0.1:{port}/"), null))
                    await Assert.ThrowsAnyAsync<Exception>(() => client.V2DownloadHistoryAsync(new V2.GlobalRequest<GetHistoryRequestV2>(null, query)));
                await serving;

                posted.Position = 0;
                var read = ((V2.GlobalRequest<GetHistoryRequestV2>)new DataContractJsonSerializer(typeof(V2.GlobalRequest<GetHistoryRequestV2>)).ReadObject(posted)).Data;
                Assert.Equal(dp.DpId, Assert.Single(read.ProvidersDps).DpId);
                Assert.Equal(from, read.From.ToUniversalTime());
                Assert.Equal(from.AddHours(1), read.To.ToUniversalTime());
            }
            finally { listener.Stop(); }
        }
    }
}
