using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.WattPrice;
using RALROVO.SharkPLC.NetDriver.Shared;
using Xunit;
using static RALROVO.Tests.SharkPlc.NetDriverServerTests;

namespace RALROVO.Tests.SharkPlc
{
    /// <summary>
    /// The WattPrice driver (251) in the net-driver server made as its host makes it: a PLC uploads an image with a
    /// WattPrice section over the signaling channel and reads its price group over the data channel; the driver asks
    /// a price service on loopback (the test's peer) for the day's prices.
    /// </summary>
    public class WattPriceDriverTests
    {
        private const string Area = "10YCZ-CEPS-----N";
        private const string Token = "test-token";
        private const string OteNamespace = "http://www.ote-cr.cz/schema/service/public";
        private const string EntsoeNamespace = "urn:iec62325.351:tc57wg16:451-3:publicationdocument:7:3";

        /// <summary>
        /// One TCP channel per URL (channel id 10 + index) with a WattPrice device 1 asking that URL, and its read
        /// group 3: "price" (REAL at offset 0, the day's average) and "prices" (ARRAY[1..100] OF REAL at offset 4,
        /// the quarter-hour prices).
        /// </summary>
        private static byte[] Image(PriceApiType api, params string[] urls)
        {
            var image = new SharkExecutableImage(Endianness.Little, 1, Guid.NewGuid(), 7);
            image.ExecParamsSection = new ExecutionParamsSection(image, 1);
            var vm = SharkImages.VmImage("price", "prices", "err", "stamp", "block", "force");
            image.VmImageSection = new VmImageSection(image, 1, vm, vm, false);
            image.CommunicationUidSection = new CommunicationUidSection(image, 1);
            image.RealTimePartitionCommunications = new RealTimeCommunicationSection(image, 1);
            image.TasksSection = new TasksSection(image, 1);
            var communications = new IntegrationCommunicationSection(image);
            var channels = new List<ChannelSection>();
            for (uint i = 0; i < urls.Length; i++)
            {
                var channel = new TcpChannelSection(image, 3, 10 + i);
                var endPoint = new TcpUdpIPEndPoint(channel, 10 + i) { IPAddress = IPAddress.Loopback, Port = 1 };
                var driver = new WattPriceDriverSection(endPoint, 3);
                endPoint.DriverSection = driver;
                var device = new IntegrationDevice(driver, FqNameAndOffset.Empty, FqNameAndOffset.Empty, new WattPriceDevice(driver)
                {
                    DeviceId = 1, PriceApiType = api, PriceApiUriTemplate = urls[i], PriceApiTimeZone = "Europe/Prague",
                    EntsoeSecurityToken = Token, EntsoeAreaEicCode = Area,
                });
                var group = new ReadOnlyVariableGroup(driver, TimeSpan.FromSeconds(1), new FqNameAndOffset("err", 0),
                    new FqNameAndOffset("stamp", 0), new FqNameAndOffset("block", 0), new FqNameAndOffset("force", 0));
                group.GroupAddress = new WattPriceGroup(group, 3);
                group.AddVariables(new VariableAddress[]
                {
                    new WattPriceVariable(group, new FqNameAndOffset("price", 0), null, StTargetType.Real)
                        { VariableIdentifier = "priceaverage", VariableType = IOBinaryParsingBaseParameters.VariableType.BuiltIn },
                    new WattPriceVariable(group, new FqNameAndOffset("prices", 0), null, StTargetType.Real)
                        { VariableIdentifier = "priceinqh", VariableType = IOBinaryParsingBaseParameters.VariableType.Array, ArrayLength = 100, DataOffset = 4 },
                });
                device.AddVariableGroups(new VariableGroup[] { group });
                driver.AddDevice(device);
                channel.AddEndpoints(new TcpUdpEndPoint[] { endPoint });
                channels.Add(channel);
            }
            communications.AddChannels(channels);
            image.IntegrationPartitionCommunications = communications;
            return SharkImages.ToBytes(image);
        }

        // A price service on loopback: each request's path and query are counted, the answer comes from the test.
        private static HttpListener StartPeer(int port, ConcurrentQueue<HttpListenerRequest> requests,
            Func<HttpListenerRequest, string, (int Status, string Body)> answer)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var ctx = listener.GetContext();
                        requests.Enqueue(ctx.Request);
                        string requestBody = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                        var (status, body) = answer(ctx.Request, requestBody);
                        var bytes = Encoding.UTF8.GetBytes(body);
                        ctx.Response.StatusCode = status;
                        ctx.Response.ContentType = "text/xml; charset=utf-8";
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Uploads the image, starts it and reads group 3 of device 1 on each channel asked for.
        private static byte[][] UploadAndRead(byte[] image, params uint[] channelIds)
        {
            int serverPort = FreePort();
            var workDir = Path.Combine(Path.GetTempPath(), "netdriver-" + Guid.NewGuid().ToString("N"));
            var server = StartServer(serverPort, workDir);
            try
            {
                using (var signalingClient = new TcpClient())
                using (var dataClient = new TcpClient())
                {
                    var signaling = OpenChannel(signalingClient, serverPort, ChannelType.Signaling);
                    UploadImage(signaling, image);
                    Assert.Equal((byte)ServerState.Running, Exchange(signaling, 0x0010, new byte[0])[6 + 20]);
                    var data = OpenChannel(dataClient, serverPort, ChannelType.Data);
                    var answers = new byte[channelIds.Length][];
                    for (int i = 0; i < channelIds.Length; i++)
                    {
                        answers[i] = ReadGroup(data, channelIds[i]);
                    }
                    return answers;
                }
            }
            finally
            {
                server.Stop().Wait();
                Directory.Delete(workDir, true);
            }
        }

        private static float RealAt(byte[] answer, int offset) =>
            BitConverter.ToSingle(BitConverter.GetBytes(BinaryPrimitives.ReadInt32BigEndian(answer.AsSpan(15 + offset))), 0);

        private static string Param(HttpListenerRequest request, string name) => request.QueryString[name];

        // An A44 publication document with hourly prices 10, 20, 30, … over the period the request asks for less
        // the two hours the driver adds on each side (the local day).
        private static string PricesDocument(HttpListenerRequest request)
        {
            var start = DateTime.ParseExact(Param(request, "periodStart"), "yyyyMMddHHmm", null).AddHours(2);
            var end = DateTime.ParseExact(Param(request, "periodEnd"), "yyyyMMddHHmm", null).AddHours(-2);
            var points = new StringBuilder();
            for (int position = 1; position <= (end - start).TotalHours; position++)
            {
                points.Append($"<Point><position>{position}</position><price.amount>{position * 10}</price.amount></Point>");
            }
            return $"<Publication_MarketDocument xmlns=\"{EntsoeNamespace}\"><TimeSeries>" +
                $"<contract_MarketAgreement.type>A01</contract_MarketAgreement.type><in_Domain.mRID>{Area}</in_Domain.mRID>" +
                $"<out_Domain.mRID>{Area}</out_Domain.mRID><currency_Unit.name>EUR</currency_Unit.name>" +
                "<price_Measure_Unit.name>MWH</price_Measure_Unit.name><curveType>A01</curveType><Period><timeInterval>" +
                $"<start>{start:yyyy-MM-dd'T'HH:mm'Z'}</start><end>{end:yyyy-MM-dd'T'HH:mm'Z'}</end></timeInterval>" +
                $"<resolution>PT60M</resolution>{points}</Period></TimeSeries></Publication_MarketDocument>";
        }

        /// <summary>
        /// The day's ENTSO-E prices (asked with the token in its header, A44 for the area) land in the PLC
        /// variables: the average in "price", quarter-hour k's price in element k of "prices", the elements past the
        /// day's quarter-hours left at 0.
        /// </summary>
        [Fact]
        public void EntsoePricesOfTheDayAreWrittenIntoTheVariables()
        {
            int peerPort = FreePort();
            var requests = new ConcurrentQueue<HttpListenerRequest>();
            var peer = StartPeer(peerPort, requests, (request, _) =>
                request.Headers["SECURITY_TOKEN"] == Token && Param(request, "documentType") == "A44" && Param(request, "in_Domain") == Area
                    ? (200, PricesDocument(request)) : (400, "bad request"));
            try
            {
                var answer = UploadAndRead(Image(PriceApiType.EntsoeRest, $"http://127.0.0.1:{peerPort}/api"), 10)[0];
                Assert.Equal(0x8100, FunctionOf(answer));
                Assert.Equal(0, answer[6]);
                Assert.Single(requests);
                int quarterHours = 0;
                double sum = 0;
                for (int k = 0; k < 100; k++)
                {
                    float price = RealAt(answer, 4 + 4 * k);
                    if (price != 0)
                    {
                        Assert.Equal(10 * (k / 4 + 1), price);
                        quarterHours++;
                        sum += price;
                    }
                }
                Assert.InRange(quarterHours, 92, 100);
                Assert.Equal((float)(sum / quarterHours), RealAt(answer, 0));
            }
            finally
            {
                peer.Stop();
            }
        }

        /// <summary>
        /// A 401, a 429 and an ENTSO-E "No matching data" acknowledgement (200) each make the group read
        /// answer RemoteDataProcessingError, with no value in it; the error holds the service back, so a second read
        /// asks the peer nothing more.
        /// </summary>
        [Fact]
        public void EntsoeErrorAnswersGiveNoPrice()
        {
            int peerPort = FreePort();
            var requests = new ConcurrentQueue<HttpListenerRequest>();
            var peer = StartPeer(peerPort, requests, (request, _) =>
            {
                switch (request.Url.AbsolutePath)
                {
                    case "/unauthorized": return (401, "Unauthorized");
                    case "/busy": return (429, "Too many requests");
                    default:
                        return (200, "<Acknowledgement_MarketDocument xmlns=\"urn:iec62325.351:tc57wg16:451-1:acknowledgementdocument:7:0\">" +
                            "<Reason><code>999</code><text>No matching data found for Data item Day-ahead Prices</text></Reason>" +
                            "</Acknowledgement_MarketDocument>");
                }
            });
            try
            {
                var answers = UploadAndRead(Image(PriceApiType.EntsoeRest, $"http://127.0.0.1:{peerPort}/unauthorized",
                    $"http://127.0.0.1:{peerPort}/busy", $"http://127.0.0.1:{peerPort}/nodata"), 10, 11, 12, 10, 11, 12);
                foreach (var answer in answers)
                {
                    Assert.Equal(0xC100, FunctionOf(answer));
                    Assert.Equal((byte)ErrorCode.RemoteDataProcessingError, answer[6]);
                    Assert.Equal(7, answer.Length);
                }
                Assert.Equal(3, requests.Count);
            }
            finally
            {
                peer.Stop();
            }
        }

        /// <summary>
        /// Through the OTE SOAP service the driver asks the loopback peer for the day's quarter-hour prices
        /// (GetDamPricePeriodE for today's Prague date, PT15M, periods 1 to 100). Mono's WCF client hands a
        /// Task-returning operation's reply back as no task at all, so the driver logs the failure and the group read
        /// answers RemoteDataProcessingError with no price in it (README: the rest is followed through the code).
        /// </summary>
        [Fact]
        public void OteSoapAsksTheDaysPricesAndGivesNoPriceWithoutAReply()
        {
            int peerPort = FreePort();
            var requests = new ConcurrentQueue<HttpListenerRequest>();
            var bodies = new ConcurrentQueue<System.Xml.Linq.XDocument>();
            var peer = StartPeer(peerPort, requests, (request, body) =>
            {
                bodies.Enqueue(System.Xml.Linq.XDocument.Parse(body));
                return (200, "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                    $"<GetDamPricePeriodEResponse xmlns=\"{OteNamespace}\"><Result /></GetDamPricePeriodEResponse></s:Body></s:Envelope>");
            });
            try
            {
                var answer = UploadAndRead(Image(PriceApiType.OteSoap, $"http://127.0.0.1:{peerPort}/ote"), 10)[0];
                Assert.True(requests.TryDequeue(out var request) && requests.IsEmpty);
                Assert.Equal($"\"{OteNamespace}/GetDamPricePeriodE\"", request.Headers["SOAPAction"]);
                Func<string, string> field = name => bodies.Single().Descendants(System.Xml.Linq.XName.Get(name, OteNamespace)).Single().Value;
                var today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Europe/Prague"));
                Assert.Equal(today.ToString("yyyy-MM-dd"), field("StartDate"));
                Assert.Equal("PT15M", field("PeriodResolution"));
                Assert.Equal(0xC100, FunctionOf(answer));
                Assert.Equal((byte)ErrorCode.RemoteDataProcessingError, answer[6]);
                Assert.Equal(7, answer.Length);
            }
            finally
            {
                peer.Stop();
            }
        }
    }
}
