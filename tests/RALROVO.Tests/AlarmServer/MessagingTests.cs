using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using RALROVO.AlarmServer.Messaging.EngineV2.Channels;
using RALROVO.AlarmServer.Messaging.EngineV2.Loaders;
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using Xunit;
using Def = RALROVO.AlarmServer.Messaging.Definition.RuntimeV2;
using MT = RALROVO.AlarmServer.Messaging.MessageTemplate;
using AP = RALROVO.AlarmServer.Shared.Definition.AlarmPoint;

namespace RALROVO.Tests.AlarmServer
{
    public class MessagingTests
    {
        // 392 started as its README row says, with its config pointed at free loopback ports where no
        // alarm server listens: the engine starts and reports that the configuration can't be had.
        [Fact]
        public void Host_ReportsTheFailedConfigurationDownload()
        {
            // The host's own .config beside the exe in the output directory is the template, so
            // the copy differs only in the two endpoints swapped below.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.AlarmServer.Messaging.Host.exe");
            // A GUID in the name keeps parallel runs from sharing a file; the copy is deleted in
            // the finally block.
            string config = Path.Combine(Path.GetTempPath(), "messaging_" + Guid.NewGuid().ToString("N") + ".config");
            // Each Replace swaps one of the two default loopback endpoints for a port taken from
            // FreePort, and all other settings are kept as shipped.
            File.WriteAllText(config, File.ReadAllText(exe + ".config")
                .Replace("127.0.0.1:8731", "127.0.0.1:" + AlarmServerServiceTests.FreePort())
                .Replace("127.0.0.1:8734", "127.0.0.1:" + AlarmServerServiceTests.FreePort()));
            // The exe is started through mono with the copied config, and the temp directory is
            // the working directory. Output and error are redirected so the reader callbacks can
            // collect them.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" --configFile \"" + config + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetTempPath() };
            var output = new StringBuilder();
            using (var p = Process.Start(psi))
            {
                // Both streams feed one builder, so the lock keeps the two callbacks from
                // appending at once. At end of stream e.Data is null, which AppendLine adds as an
                // empty line.
                p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                try
                {
                    // Polls every 100 ms, at most 300 times (about 30 s), until the last expected
                    // text appears. The loop doesn't fail on timeout; the asserts below do.
                    for (int i = 0; i < 300 && !output.ToString().Contains("messaging configuration couldn't be retrieved"); i++) Thread.Sleep(100);
                    // Only the presence of each text is checked, not the order in which the host
                    // printed them.
                    Assert.Contains("Server is running", output.ToString());
                    Assert.Contains("ConnectFailure", output.ToString());
                    Assert.Contains("messaging configuration couldn't be retrieved", output.ToString());
                }
                finally
                {
                    // The host is meant to keep running after the failed download, so it is killed
                    // here. The config copy is removed whether or not the asserts passed.
                    if (!p.HasExited) p.Kill();
                    File.Delete(config);
                }
            }
        }

        /// <summary>
        /// Builds channels as the loader does. It finds the non-public nested ChannelVisitor and
        /// constructs it over the list it fills. It then calls the OnVisited overload found for
        /// each definition's runtime type.
        /// </summary>
        static List<ChannelBase> Channels(params Def.Channel[] definitions)
        {
            // the loader's channel visitor makes the engine's channels from the downloaded definitions
            var channels = new List<ChannelBase>();
            // The nested visitor is non-public, so it is reached by name; a renamed class makes
            // this return null and the next line fail.
            var visitorType = typeof(V2MsgLoader).GetNestedType("ChannelVisitor", BindingFlags.NonPublic);
            var visitor = Activator.CreateInstance(visitorType, channels);
            foreach (var definition in definitions)
                visitorType.GetMethod("OnVisited", new[] { definition.GetType() }).Invoke(visitor, new object[] { definition });
            return channels;
        }

        /// <summary>
        /// Calls a non-public ChannelBase instance method by name. Reflection wraps anything the
        /// method throws in a TargetInvocationException, so a failing Initialize or Send surfaces
        /// as that.
        /// </summary>
        static void Call(ChannelBase channel, string method, params object[] args)
            => typeof(ChannelBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(channel, args);

        /// <summary>
        /// Every message has the same subject and the text "Pump tripped" that the SMTP and SMS
        /// checks look for; only the target user differs.
        /// </summary>
        static MessageDefinition Message(UserInfo user)
            => new MessageDefinition { Subject = "Alarm", Text = "Pump tripped", Target = user, Originator = "test" };

        // A mail sink on loopback: enough SMTP for one message, whose DATA it keeps.
        static string ReceiveOneMail(TcpListener listener)
        {
            // Serves exactly one connection, the first one accepted; nothing listens for a second.
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            {
                // A client that stalls makes ReadLine throw after 10 s instead of hanging the
                // task.
                stream.ReadTimeout = 10000;
                var reader = new StreamReader(stream, Encoding.ASCII);
                // SMTP lines end in CRLF, and AutoFlush sends each reply at once, because the
                // client waits for it before sending its next command.
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 sink");
                var data = new StringBuilder();
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    // Only the first word counts, so every command other than DATA and QUIT (EHLO,
                    // MAIL, RCPT) gets 250.
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 go on");
                        // Collects lines up to the lone dot that ends DATA. Lines are kept exactly
                        // as sent, which the Contains checks tolerate.
                        for (string l; (l = reader.ReadLine()) != null && l != ".";) data.AppendLine(l);
                        writer.WriteLine("250 queued");
                    }
                    else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 ok");
                }
                // Returns on QUIT or when the client closes. The result is empty if no DATA came.
                return data.ToString();
            }
        }

        /// <summary>
        /// The listener's port 0 lets the OS pick a free port, which is read back from
        /// LocalEndpoint for the channel definition.
        /// </summary>
        [Fact]
        public void MailChannel_SendsToTheSmtpSink()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var mail = Channels(new Def.MailChannel { Id = "smtp1", Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, Sender = "alarms@example.org", SecureConnection = "" }).Single();
                // A mail definition must yield the SMTP channel type; any other type would fail
                // here before anything is sent.
                Assert.IsType<SmtpServer>(mail);
                Call(mail, "Initialize");
                // The sink starts on a pool thread after Initialize. A connection that arrives
                // before AcceptTcpClient waits in the listener's backlog.
                var received = System.Threading.Tasks.Task.Run(() => ReceiveOneMail(listener));
                Call(mail, "Send", Message(new UserInfo { Name = "operator", Email1 = "operator@example.org" }));
                // Waits up to 20 s. received.Result rethrows a sink failure, such as a read
                // timeout, wrapped in an AggregateException.
                Assert.True(received.Wait(20000));
                Assert.Contains("Pump tripped", received.Result);
                // The user's Email1 must appear somewhere in the received DATA.
                Assert.Contains("operator@example.org", received.Result);
            }
            finally { listener.Stop(); }
        }

        // A GSM modem stand-in behind a socat pty: answers the AT commands of 305's GSMModem and keeps
        // the text of each AT+CMGS. GSMModem opens port n as /dev/ttyS(n-1), where socat links the pty.
        [Fact]
        public void GsmChannel_SendsAnSmsThroughTheModem()
        {
            // Picks a ttyS name that doesn't exist yet, so socat's link never replaces a real
            // device. For example, Random gives 37, so number is 137 and the device is
            // /dev/ttyS136; if that exists, number is 138 and the device is /dev/ttyS137.
            int number = 100 + new Random().Next(800);
            while (File.Exists("/dev/ttyS" + (number - 1))) number++;
            string device = "/dev/ttyS" + (number - 1);
            int tcp = AlarmServerServiceTests.FreePort();
            // socat makes a raw pty without echo, links it at device, and bridges it to a loopback
            // TCP port where this test plays the modem.
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={device} tcp-listen:{tcp},bind=127.0.0.1,reuseaddr") { UseShellExecute = false });
            var line = new TcpClient();
            var sent = new List<string>();
            try
            {
                // socat needs a moment before it listens, so the connect is tried up to 50 times,
                // 100 ms apart (about 5 s).
                for (int i = 0; i < 50 && !line.Connected; i++)
                {
                    try { line.Connect(IPAddress.Loopback, tcp); } catch (SocketException) { Thread.Sleep(100); }
                }
                // The reader thread adds bytes until a complete command has arrived, answers it,
                // and clears the buffer for the next one.
                new Thread(() =>
                {
                    var stream = line.GetStream();
                    var text = new StringBuilder();
                    var buffer = new byte[256];
                    // Closing the TcpClient in finally ends the blocked Read with one of the two
                    // caught exceptions. IsBackground keeps a leftover thread from holding the
                    // process open.
                    try
                    {
                        for (int n; (n = stream.Read(buffer, 0, n = buffer.Length)) > 0;)
                        {
                            text.Append(Encoding.ASCII.GetString(buffer, 0, n));
                            string s = text.ToString();
                            string answer = null;
                            // Ctrl-Z (0x1A) ends the SMS body: what comes before it is recorded
                            // and answered with a message reference. A complete AT+CMGS line gets
                            // the "> " prompt. Any other CRLF-ended line gets OK, except AT+CPIN?,
                            // which gets READY.
                            if (s.Contains("\x1A")) { lock (sent) sent.Add(s.Substring(0, s.IndexOf('\x1A'))); answer = "\r\n+CMGS: 1\r\n\r\nOK\r\n"; }
                            else if (s.StartsWith("AT+CMGS=") && s.EndsWith("\r")) answer = "\r\n> ";
                            else if (s.EndsWith("\r\n")) answer = s.StartsWith("AT+CPIN?") ? "\r\n+CPIN: READY\r\n\r\nOK\r\n" : "\r\nOK\r\n";
                            // Partial input gets no reply and stays in the buffer until more bytes
                            // complete it.
                            if (answer == null) continue;
                            text.Clear();
                            byte[] bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    catch (IOException) { }
                    catch (ObjectDisposedException) { }
                }) { IsBackground = true }.Start();

                // The channel is given the port number, not the device path.
                var gsm = Channels(new Def.GsmChannel { Id = "gsm1", ModemPorts = number.ToString(), ModemType = RALROVO.GSMSMS.GSMModemKind.General }).Single();
                Assert.IsType<GsmChannel>(gsm);
                Call(gsm, "Initialize");
                Assert.True(gsm.Info.IsOk);
                Call(gsm, "Send", Message(new UserInfo { Name = "operator", TelephoneNumber1 = "+420123456789" }));
                lock (sent) Assert.Equal("Pump tripped\r\n", Assert.Single(sent)); // the text as 305 writes it before Ctrl-Z
                Call(gsm, "Finish");
            }
            finally
            {
                // The line is closed first so the reader thread ends, then socat is stopped, then
                // any leftover link is removed.
                line.Close();
                if (!socat.HasExited) socat.Kill();
                if (File.Exists(device)) File.Delete(device);
            }
        }

        // A modem stand-in as above on a pty of its own: answer gives the reply to each command line.
        // Returns the port number GsmChannel opens it by.
        static int StartModem(Func<string, string> answer, List<Action> cleanup)
        {
            // Chooses the device as the single-modem test does. In a second call the first call's
            // link already exists, so the two calls can't pick the same device.
            int number = 100 + new Random().Next(800);
            while (File.Exists("/dev/ttyS" + (number - 1))) number++;
            string device = "/dev/ttyS" + (number - 1);
            int tcp = AlarmServerServiceTests.FreePort();
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={device} tcp-listen:{tcp},bind=127.0.0.1,reuseaddr") { UseShellExecute = false });
            var line = new TcpClient();
            // Cleanup is registered before connecting, so the caller's finally tears this modem
            // down even if a later step throws.
            cleanup.Add(() => { line.Close(); if (!socat.HasExited) socat.Kill(); if (File.Exists(device)) File.Delete(device); });
            for (int i = 0; i < 50 && !line.Connected; i++)
            {
                try { line.Connect(IPAddress.Loopback, tcp); } catch (SocketException) { Thread.Sleep(100); }
            }
            new Thread(() =>
            {
                var stream = line.GetStream();
                var text = new StringBuilder();
                var buffer = new byte[256];
                try
                {
                    for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0;)
                    {
                        text.Append(Encoding.ASCII.GetString(buffer, 0, n));
                        if (!text.ToString().EndsWith("\r\n")) continue;
                        byte[] bytes = Encoding.ASCII.GetBytes(answer(text.ToString()));
                        text.Clear();
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            // The caller joins these numbers into ModemPorts.
            return number;
        }

        // Two modems each hold one unread SMS (in every slot, until it is deleted): one poll takes the
        // first, the next poll the second; none is deleted without being handed on.
        [Fact]
        public void GsmChannel_ReceivesTheSmsOfEachOfTwoModems()
        {
            // holding gives each modem its own held flag. Every AT+CMGR read returns the same
            // unread SMS from "from" with the text "ack" until an AT+CMGD arrives; after that,
            // reads get a bare OK.
            Func<string, Func<string, string>> holding = from =>
            {
                bool held = true;
                return command =>
                {
                    if (command.StartsWith("AT+CPIN?")) return "\r\n+CPIN: READY\r\n\r\nOK\r\n";
                    if (command.StartsWith("AT+CMGR=") && held) return "\r\n+CMGR: \"REC UNREAD\",\"" + from + "\",,\"24/01/01,10:00:00+04\"\r\nack\r\n\r\nOK\r\n";
                    if (command.StartsWith("AT+CMGD=")) held = false;
                    return "\r\nOK\r\n";
                };
            };
            var cleanup = new List<Action>();
            try
            {
                // ModemPorts is comma separated, for example "412,587", with the first modem
                // listed first.
                string ports = StartModem(holding("+420111111111"), cleanup) + "," + StartModem(holding("+420222222222"), cleanup);
                var gsm = Channels(new Def.GsmChannel { Id = "gsm1", ModemPorts = ports, ModemType = RALROVO.GSMSMS.GSMModemKind.General }).Single();
                Call(gsm, "Initialize");
                Assert.True(gsm.Info.IsOk);
                var senders = new List<string>();
                for (int i = 0; i < 2; i++)
                {
                    // Receive's two out parameters come back in the args array: first the text,
                    // then the sender as a UserInfo.
                    var args = new object[2];
                    Call(gsm, "Receive", args);
                    Assert.Equal("ack", args[0]);
                    senders.Add(((UserInfo)args[1]).TelephoneNumber1);
                }
                // Order matters: the first poll must return the first modem's SMS and the second
                // poll the second modem's.
                Assert.Equal(new[] { "+420111111111", "+420222222222" }, senders);
                Call(gsm, "Finish");
            }
            finally
            {
                // Runs every registered teardown, including those of a modem whose setup failed
                // partway.
                cleanup.ForEach(a => a());
            }
        }

        // Each object a trace names gets an activity id in a static map; a running engine names new
        // messages and reaction instances all the time, so the map must let go of those collected.
        [Fact]
        public void TraceActivityMap_LetsGoOfCollectedObjects()
        {
            // Ten rounds of 1000 objects, each dropped at once and then collected. A map that held
            // them strongly would reach 10,000 entries, so a count under 5000 shows most entries
            // were released.
            for (int round = 0; round < 10; round++)
            {
                for (int i = 0; i < 1000; i++) RALROVO.AlarmServer.Messaging.EngineV2.MessagingTraceLogOp_.GetActivityIdForObject(new object());
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            // Reads the private static map and counts it through ICollection, so the field's type
            // must implement it.
            var map = typeof(RALROVO.AlarmServer.Messaging.EngineV2.MessagingTraceLogOp_).GetField("m_Activities", BindingFlags.Static | BindingFlags.NonPublic);
            Assert.True(((System.Collections.ICollection)map.GetValue(null)).Count < 5000);
        }

        // A message template's clip and limit tokens written without a parameter keep all that is
        // nested in them, and the common prefix of "/"-rooted alarm point paths is "/site".
        [Fact]
        public void TemplateTokensWithoutParameter_KeepTheirOutput()
        {
            // These five token names are the only ones the parser knows; each maps to its parser
            // type.
            var dict = new MT.MessageTemplateParser<PathContext>.TokenDictionary
            {
                { "clip", typeof(MT.ClipMessageTemplateParser<PathContext>) },
                { "limit", typeof(MT.LimitApMessageTemplateParser<PathContext>) },
                { "ap", typeof(MT.ApMessageTemplateParser<PathContext>) },
                { "comm", typeof(MT.ExtractCommonMessageTemplateParser<PathContext>) },
                { "meta", typeof(MT.MetaMessageTemplateParser<PathContext>) },
            };
            // Two points share the /site prefix, and the context lists both as actual, added and
            // removed.
            var ctx = new PathContext(new AP { Name = "/site/a" }, new AP { Name = "/site/b" });
            // With two points the expected output is "**", one "*" for each point, kept whole by
            // clip and limit written without a parameter.
            Assert.Equal("**", new MT.MessageTemplateParser<PathContext>(dict, "{clip#{limit#{ap#*}}}").ToString(ctx));
            // The common part of "/site/a" and "/site/b" is expected as "/site", with no trailing
            // slash.
            Assert.Equal("/site", new MT.MessageTemplateParser<PathContext>(dict, "{comm#{meta@CommonPrefix#}}").ToString(ctx));
        }

        // A metadata filter of a messaging definition, saved and read back, keeps its map.
        [Fact]
        public void MetadataFilter_KeepsItsMapThroughXml()
        {
            const string ns = "http://dev.jalmedor.eu/config/alarm-server-client/messaging";
            var filter = new Def.MetadataFilter();
            filter.MetadataMap["zone"] = "north";
            string xml = RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer.ToXml(ns, "filter", filter, null);
            // The read-back filter must hold the same key and value in its map.
            Assert.Equal("north", RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer.ReadFromXml<Def.MetadataFilter>(ns, "filter", xml, null).MetadataMap["zone"]);
        }

        /// <summary>
        /// A template context that lists the same points as actual, added and removed, and takes
        /// each point's path from its Path.
        /// </summary>
        public class PathContext : MT.MessageTemplateContext
        {
            public PathContext() { }
            public PathContext(params AP[] points) { Actual = Added = Removed = points; }
            public override string GetPointPath(AP ap) => ap.Path;
        }
    }
}
