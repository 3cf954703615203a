/*
 * Tests the audit client's two ways of delivering records, plus one shared serialization helper.
 * In the first test a loopback HttpListener answers any path ending in /api/ping with a ready
 * ping. It answers every other path with a successful add, and it queues the body of each /api/add
 * request for the test to inspect. In the queue-store test the client points at a port where
 * nothing listens, so records go into a temporary SQLite file that the test reads through
 * SqliteQueueDatabase. WaitFor polls for these results instead of checking once right after
 * AddRecord.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using RALROVO.Audit.Client;
using RALROVO.Audit.Shared;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.StatServer.Shared;
using Xunit;

namespace RALROVO.Tests.Scada
{
    /// <summary>
    /// The audit client (227) the SCADA server's events go to: records reach the audit server's
    /// API (a loopback stand-in answering ping and add) or, while no server answers, its SQLite
    /// queue store.
    /// </summary>
    public class AuditClientTests
    {
        /// <summary>
        /// Binding to port 0 makes the OS pick an unused loopback port. The number is read back and
        /// the listener released, so the port can serve either as the test server's address or as
        /// an address where nothing answers.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static AuditRecord Record(string category) =>
            AuditRecord.Create_FromPersistentParameters("SCADA", "console", Guid.NewGuid(), DateTime.UtcNow, "dom", "alice", category, "Value of {0} set", new PersistentParam[0]);

        /// <summary>
        /// Tests the condition every 200 ms until the deadline, then once more, so a condition that
        /// turns true during the last sleep still counts; 20 seconds gives about 100 checks plus
        /// the final one.
        /// </summary>
        static bool WaitFor(Func<bool> condition, int seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (condition()) return true;
                Thread.Sleep(200);
            }
            return condition();
        }

        [Fact]
        public void AddedRecord_IsPostedToTheAuditServer()
        {
            int port = FreePort();
            var received = new ConcurrentQueue<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Serves one request at a time while the listener runs. GetContext throws once Stop is
            // called in the finally block, and the catch then ends the thread. IsBackground stops
            // a blocked thread from holding the test process open.
            var serving = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    string path = ctx.Request.Url.AbsolutePath;
                    string answer = path.EndsWith("/api/ping")
                        ? JsonConvert.SerializeObject(new GlobalResponse<PingOutput>(new Result(0, "OK"), new PingOutput { IsReady = true }))
                        : JsonConvert.SerializeObject(new GlobalResponse<AddAuditRecordsOutput>(new Result(0, "OK"), new AddAuditRecordsOutput { Result = true, SavedRecordCount = 1 }));
                    // Only add requests are queued, so the client's ping traffic cannot satisfy
                    // the wait below.
                    if (path.EndsWith("/api/add")) received.Enqueue(body);
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true };
            serving.Start();

            var client = new AuditClient($"http://127.0.0.1:{port}/", "SCADA", "console", null, new NullStatisticsService(), null, CancellationToken.None);
            try
            {
                client.AddRecord(Record("DataPointValueSet"));
                Assert.True(WaitFor(() => !received.IsEmpty, 20), "no record reached the audit server");
                // TryPeek reads the first posted body, and the checks only need the category and
                // the user name to appear somewhere in that JSON.
                received.TryPeek(out string sent);
                Assert.Contains("DataPointValueSet", sent);
                Assert.Contains("alice", sent);
                // Readiness is checked after a delivery, by which point the server has answered
                // ping with IsReady set to true.
                Assert.True(client.IsReady());
            }
            finally
            {
                client.Dispose();
                listener.Stop();
            }
        }

        [Fact]
        public void WithoutAServerAddress_HistoryAnswersDisabled()
        {
            // The server address is empty. The history call runs on a worker task with a 10-second
            // wait, so a hang fails the test instead of blocking it.
            var client = new AuditClient("", "SCADA", "console", null, new NullStatisticsService(), null, CancellationToken.None);
            try
            {
                var history = System.Threading.Tasks.Task.Run(() => client.GetHistoryAsync(new GetAuditHistoryInput(), CancellationToken.None));
                Assert.True(history.Wait(TimeSpan.FromSeconds(10)), "history request never answered");
                Assert.Equal(AuditResultCode.Disabled, history.Result.AuditResultCode);
            }
            finally
            {
                client.Dispose();
            }
        }

        [Fact]
        public void EventSystemParameters_ReadBackAPathWithItsBackslashes()
        {
            // The verbatim string keeps two leading backslashes and one inside. The int 5 is
            // expected back as 5UL, so the typed parameters are compared as a string and a ulong.
            string serialized = AuditParameters.Create_FromTypedParameters(@"\\srv\share", 5).SerializedEventSystemParameters;
            Assert.Equal(new object[] { @"\\srv\share", 5UL }, AuditParameters.Create_FromSerializedEventSystemParameters(serialized).TypedParameters);
        }

        [Fact]
        public void WithoutAServer_RecordsGoToTheQueueStore()
        {
            // A GUID-named file per run keeps records from earlier runs out of the count of 2.
            string file = Path.Combine(Path.GetTempPath(), "auditqueue_" + Guid.NewGuid().ToString("N") + ".db");
            string cs = $"Data Source={file}";
            // Nothing listens on the freshly freed port, so no ping succeeds and the client keeps
            // both records in the store named by cs.
            var client = new AuditClient($"http://127.0.0.1:{FreePort()}/", "SCADA", "console", null, new NullStatisticsService(), cs, CancellationToken.None);
            try
            {
                client.AddRecord(Record("ProjectStarted"));
                client.AddRecord(Record("ProjectStopped"));
                // A second SqliteQueueDatabase over the same connection string reads what the
                // client wrote.
                var queue = new SqliteQueueDatabase(cs, null);
                Assert.True(WaitFor(() => queue.GetTotalRecordCount().Result == 2, 30), "records not queued");
                var first = queue.GetFirstRecordsAsync(10).Result.Item1;
                // The first records must come back in the same order as the AddRecord calls.
                Assert.Equal(new[] { "ProjectStarted", "ProjectStopped" }, first.ConvertAll(r => r.Category).ToArray());
                Assert.Equal("alice", first[0].User);
                Assert.False(client.IsReady());
            }
            finally
            {
                client.Dispose();
                // Pooled SQLite connections can keep the file open, so the pools are cleared
                // before the delete. A failed delete is ignored, so cleanup cannot mask the test's
                // outcome.
                SQLiteConnection.ClearAllPools();
                try { File.Delete(file); } catch { }
            }
        }
    }
}
