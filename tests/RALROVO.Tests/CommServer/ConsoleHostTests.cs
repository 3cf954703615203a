/*
 * Starts ConsoleHost.exe under mono against a socat pseudo-terminal and drives it through its
 * console and its serial line. Host owns both processes: socat links the pty at the given path and
 * listens on a free TCP port, mono starts once the link exists, its output is collected line by
 * line, and Ask writes Modbus RTU frames into the TCP end. The mono process gets LD_PRELOAD with a
 * shim that gcc compiles on first use. Tests that change the config work on a CopyHost folder,
 * which Dispose deletes, while the build folder itself is never deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.Tests.DataAccess;
using Xunit;

namespace RALROVO.Tests.CommServer
{
    /// <summary>
    /// Runs ConsoleHost.exe (001) under mono as README starts it. Its serial line is a socat
    /// pseudo-terminal whose other end is a TCP port on 127.0.0.1 that the test talks through.
    /// </summary>
    public class ConsoleHostTests
    {
        /// <summary>
        /// The folder holding RALROVO.sln, which the shim source path and the host's build folder
        /// are built from.
        /// </summary>
        static readonly string Root = FindRoot();
        static readonly string HostDir = Path.Combine(Root, "001_ConsoleHost", "bin", "Debug", "net48");
        /// <summary>
        /// Lazy, so gcc runs once per test run and only when a redirected process first needs the
        /// shim.
        /// </summary>
        static readonly Lazy<string> Shim = new Lazy<string>(BuildShim);

        /// <summary>
        /// Walks up from the test output folder until a folder contains RALROVO.sln; TrimEnd('/')
        /// makes GetDirectoryName drop the last folder rather than only a trailing slash.
        /// </summary>
        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "RALROVO.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        // Mono's SerialPort needs modem lines a pty lacks: ptymodemlines.c answers for them.
        static string BuildShim()
        {
            string so = Path.Combine(Path.GetTempPath(), "ralrovo-ptymodemlines.so");
            // Compiles ptymodemlines.c into a shared object in the temp folder and waits for gcc
            // to finish before the path is used.
            Run("gcc", $"-shared -fPIC -o {so} {Root}/tests/RALROVO.Tests/CommServer/ptymodemlines.c -ldl").WaitForExit();
            return so;
        }

        /// <summary>
        /// Every process gets MONO_IOMAP=all; redirect turns on stdin and stdout redirection and
        /// preloads the shim, which only the mono run uses.
        /// </summary>
        static Process Run(string file, string args, string dir = null, bool redirect = false)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = dir ?? Root };
            psi.RedirectStandardInput = psi.RedirectStandardOutput = redirect;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (redirect)
                psi.EnvironmentVariables["LD_PRELOAD"] = Shim.Value;
            return Process.Start(psi);
        }

        /// <summary>
        /// Binding port 0 lets the OS choose a free loopback port, which is read back and then
        /// released for socat.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>A copy of the program folder, to run it with other config files.</summary>
        internal static string CopyHost()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-host-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(HostDir, "*", SearchOption.AllDirectories))
            {
                // The remainder keeps its leading separator, so appending it to dir rebuilds the
                // tree.
                string target = dir + file.Substring(HostDir.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return dir;
        }

        internal sealed class Host : IDisposable
        {
            readonly Process mSocat, mMono;
            readonly string mDir, mPort;
            readonly int mTcpPort;
            /// <summary>
            /// The console lines, added from the output event thread and read from the test thread,
            /// so both sides lock on it.
            /// </summary>
            readonly List<string> mLines = new List<string>();
            /// <summary>
            /// The TCP end of the serial line, opened by the first Ask.
            /// </summary>
            TcpClient mLine;

            /// <summary>
            /// Deletes any stale link first, so the wait only ends once this socat has made its
            /// own; it then waits up to 5 s (50 × 100 ms) before starting mono, so the program
            /// finds its serial device present.
            /// </summary>
            public Host(string dir, string port)
            {
                mDir = dir;
                mPort = port;
                int tcp = FreePort();
                File.Delete(port);
                mSocat = Run("socat", $"pty,raw,echo=0,link={port} tcp-listen:{tcp},bind=127.0.0.1,reuseaddr");
                for (int i = 0; i < 50 && !File.Exists(port); i++)
                    Thread.Sleep(100);
                mMono = Run("mono", "ConsoleHost.exe", dir, true);
                // A null Data marks the end of the stream and is not stored.
                mMono.OutputDataReceived += (s, e) => { if (e.Data != null) lock (mLines) mLines.Add(e.Data); };
                mMono.BeginOutputReadLine();
                mTcpPort = tcp;
            }

            /// <summary>
            /// Returns a copy, so callers can enumerate it while lines keep arriving.
            /// </summary>
            public string[] Lines { get { lock (mLines) return mLines.ToArray(); } }

            /// <summary>
            /// Checks the lines every 100 ms for ms/100 rounds, 200 with the default 20 s; the
            /// sleep sits in the iterator, so a match on the first check returns at once.
            /// </summary>
            public bool WaitFor(string text, int ms = 20000)
            {
                for (int i = 0; i < ms / 100; i++, Thread.Sleep(100))
                    if (Lines.Any(l => l.Contains(text)))
                        return true;
                return false;
            }

            /// <summary>
            /// An empty line on the redirected stdin stands for pressing Enter.
            /// </summary>
            public void Enter() { mMono.StandardInput.WriteLine(); }

            public bool Exited(int ms) { return mMono.WaitForExit(ms); }

            /// <summary>Sends a telegram down the serial line and reads the answer's first count bytes.</summary>
            public byte[] Ask(byte[] telegram, int count)
            {
                // Opened on first use and kept for later calls; the 5 s receive timeout makes a
                // missing answer throw instead of hanging.
                if (mLine == null)
                    mLine = new TcpClient("127.0.0.1", mTcpPort) { ReceiveTimeout = 5000 };
                mLine.GetStream().Write(telegram, 0, telegram.Length);
                var answer = new byte[count];
                // Reads until count bytes have arrived or Read returns 0 at end of stream; if the
                // stream ends early, the rest of answer stays zero.
                for (int read = 0, n = 1; read < count && n > 0; read += n)
                    n = mLine.GetStream().Read(answer, read, count - read);
                return answer;
            }

            public void Dispose()
            {
                mLine?.Close();
                // mono is stopped before socat, so the program loses its line last.
                foreach (var p in new[] { mMono, mSocat })
                    if (!p.HasExited)
                    {
                        p.Kill();
                        p.WaitForExit(5000);
                    }
                File.Delete(mPort);
                // Deletes only copied folders, never the build folder.
                if (mDir != HostDir)
                    Directory.Delete(mDir, true);
            }
        }

        /// <summary>Both plug-ins load, the serial channel opens, Enter stops the server.</summary>
        [Fact]
        public void StartsFromItsConfigOnASerialLineAndStopsOnEnter()
        {
            // Runs straight from the build folder on /tmp/ralrovo-com1, the device the shipped
            // config opens, as the next assertion expects.
            using (var host = new Host(HostDir, "/tmp/ralrovo-com1"))
            {
                Assert.True(host.WaitFor("Server started - press Enter to stop it"), string.Join("\n", host.Lines));
                Assert.Contains(host.Lines, l => l.StartsWith("COM/tmp/ralrovo-com1 opened on 9600 bauds, 8 data bits"));
                // The first Enter stops the server; the second answers the final prompt, and the
                // process must then end within 15 s.
                host.Enter();
                Assert.True(host.WaitFor("Press a key to stop the program"), string.Join("\n", host.Lines));
                host.Enter();
                Assert.True(host.Exited(15000));
            }
        }

        /// <summary>A Modbus RTU request on the serial line is answered from the mapped runtime variables.</summary>
        [Fact]
        public void AnswersModbusRequestsFromTheRuntimeVariables()
        {
            Guid first = new Guid("2c1f5b9f-8d3e-4a7b-8f42-6e9d3c8b5a02"), second = new Guid("1b0e4a8e-7c2d-4f6a-9e31-5d8c2b7a4f01");
            using (var runtime = new TestRuntime())
            {
                runtime.Values[first] = new VariableImage(first, 1234.0, VariableType.Analogue, ValueAttributes.NowAndGood);
                runtime.Values[second] = new VariableImage(second, 12.5, VariableType.Analogue, ValueAttributes.NowAndGood);
                // Works on a copy, because the config and the mapping are rewritten.
                string dir = CopyHost(), config = Path.Combine(dir, "alvotix_comm_server.config");
                // Points the comm server at the TestRuntime's port, with rw put in place of the
                // shipped password text.
                File.WriteAllText(config, File.ReadAllText(config).Replace("<port>12345</port>", $"<port>{runtime.Port}</port>")
                    .Replace("CHANGE_ME", "rw"));
                string mapping = Path.Combine(dir, "modbus.mmc");
                // Moves the mapping's serial device into the copy, so it matches the pty this Host
                // creates there.
                File.WriteAllText(mapping, File.ReadAllText(mapping).Replace("/tmp/ralrovo-com1", Path.Combine(dir, "com1")));
                using (var host = new Host(dir, Path.Combine(dir, "com1")))
                {
                    Assert.True(host.WaitFor("Server started"), string.Join("\n", host.Lines));
                    // Read holding registers 1..2 of server 1: 1234, and 12.5 scaled by k = 10.
                    byte[] expected = { 0x01, 0x03, 0x04, 0x04, 0xD2, 0x00, 0x7D }, answer = null;
                    // Retries every 500 ms, up to 30 times, while the server may not have the
                    // values yet; only the first 7 of the 9 bytes are compared, which leaves out
                    // the two CRC bytes of the RTU frame.
                    for (int i = 0; i < 30 && (answer == null || !answer.Take(7).SequenceEqual(expected)); i++, Thread.Sleep(500))
                        answer = host.Ask(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x02, 0xC4, 0x0B }, 9);
                    Assert.Equal(expected, answer.Take(7));
                    // Write single register 2 = 250: the runtime gets 250 / k.
                    Assert.Equal(new byte[] { 0x01, 0x06, 0x00, 0x01, 0x00, 0xFA, 0x58, 0x49 }, host.Ask(new byte[] { 0x01, 0x06, 0x00, 0x01, 0x00, 0xFA, 0x58, 0x49 }, 8));
                    // Waits up to 5 s for the runtime to receive the written value.
                    for (int i = 0; i < 50 && (double)runtime.Values[second].Value != 25.0; i++)
                        Thread.Sleep(100);
                    Assert.Equal(25.0, (double)runtime.Values[second].Value);
                    // Registers past the device's 2048 answer "illegal data address".
                    Assert.Equal(new byte[] { 0x01, 0x83, 0x02, 0xC0, 0xF1 }, host.Ask(new byte[] { 0x01, 0x03, 0x07, 0xFE, 0x00, 0x02, 0xA4, 0x8F }, 5));
                }
            }
        }

        /// <summary>A broken or missing config is reported and the program ends normally.</summary>
        [Theory]
        [InlineData("<communicationServerConfig")]
        [InlineData(null)]
        public void BrokenOrMissingConfigIsReportedNotACrash(string config)
        {
            string dir = CopyHost();
            string file = Path.Combine(dir, "alvotix_comm_server.config");
            if (config == null)
                File.Delete(file);
            else
                File.WriteAllText(file, config);
            using (var host = new Host(dir, Path.Combine(dir, "com1")))
            {
                // The final prompt must come without Server started ever appearing, so the error
                // path was taken.
                Assert.True(host.WaitFor("Press a key to stop the program"), string.Join("\n", host.Lines));
                Assert.DoesNotContain(host.Lines, l => l.StartsWith("Server started"));
                host.Enter();
                Assert.True(host.Exited(15000));
            }
        }

        /// <summary>Without its channel plug-in folder the server is not built: "Cannot start the server".</summary>
        [Fact]
        public void WithoutItsChannelsFolderItCannotStart()
        {
            string dir = CopyHost();
            // Removes the copy's Channels folder, so no channel plug-in can be loaded.
            Directory.Delete(Path.Combine(dir, "Channels"), true);
            using (var host = new Host(dir, Path.Combine(dir, "com1")))
            {
                Assert.True(host.WaitFor("Press a key to stop the program"), string.Join("\n", host.Lines));
                // Assert.Contains on the collection needs one line that equals the text exactly.
                Assert.Contains("Cannot start the server", host.Lines);
            }
        }
    }
}
