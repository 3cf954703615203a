using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace RALROVO.Tests.CommServer
{
    /// <summary>
    /// Runs ConsoleHost.exe (001) under mono as README starts it. Its serial line is a socat
    /// pseudo-terminal whose other end is a TCP port on 127.0.0.1 that the test talks through.
    /// </summary>
    public class ConsoleHostTests
    {
        static readonly string Root = FindRoot();
        static readonly string HostDir = Path.Combine(Root, "001_ConsoleHost", "bin", "Debug", "net48");
        static readonly Lazy<string> Shim = new Lazy<string>(BuildShim);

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
            Run("gcc", $"-shared -fPIC -o {so} {Root}/tests/RALROVO.Tests/CommServer/ptymodemlines.c -ldl").WaitForExit();
            return so;
        }

        static Process Run(string file, string args, string dir = null, bool redirect = false)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = dir ?? Root };
            psi.RedirectStandardInput = psi.RedirectStandardOutput = redirect;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (redirect)
                psi.EnvironmentVariables["LD_PRELOAD"] = Shim.Value;
            return Process.Start(psi);
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>A copy of the program folder, to run it with other config files.</summary>
        static string CopyHost()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrovo-host-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(HostDir, "*", SearchOption.AllDirectories))
            {
                string target = dir + file.Substring(HostDir.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return dir;
        }

        sealed class Host : IDisposable
        {
            readonly Process mSocat, mMono;
            readonly List<string> mLines = new List<string>();
            TcpClient mLine;

            public Host(string dir, string port)
            {
                int tcp = FreePort();
                File.Delete(port);
                mSocat = Run("socat", $"pty,raw,echo=0,link={port} tcp-listen:{tcp},bind=127.0.0.1,reuseaddr");
                for (int i = 0; i < 50 && !File.Exists(port); i++)
                    Thread.Sleep(100);
                mMono = Run("mono", "ConsoleHost.exe", dir, true);
                mMono.OutputDataReceived += (s, e) => { if (e.Data != null) lock (mLines) mLines.Add(e.Data); };
                mMono.BeginOutputReadLine();
                mTcpPort = tcp;
            }

            readonly int mTcpPort;

            public string[] Lines { get { lock (mLines) return mLines.ToArray(); } }

            public bool WaitFor(string text, int ms = 20000)
            {
                for (int i = 0; i < ms / 100; i++, Thread.Sleep(100))
                    if (Lines.Any(l => l.Contains(text)))
                        return true;
                return false;
            }

            public void Enter() { mMono.StandardInput.WriteLine(); }

            public bool Exited(int ms) { return mMono.WaitForExit(ms); }

            /// <summary>Sends a telegram down the serial line and reads the answer's first count bytes.</summary>
            public byte[] Ask(byte[] telegram, int count)
            {
                if (mLine == null)
                    mLine = new TcpClient("127.0.0.1", mTcpPort) { ReceiveTimeout = 5000 };
                mLine.GetStream().Write(telegram, 0, telegram.Length);
                var answer = new byte[count];
                for (int read = 0; read < count;)
                    read += mLine.GetStream().Read(answer, read, count - read);
                return answer;
            }

            public void Dispose()
            {
                mLine?.Close();
                foreach (var p in new[] { mMono, mSocat })
                    if (!p.HasExited)
                        p.Kill();
            }
        }

        /// <summary>Job 1: both plug-ins load, the serial channel opens, Enter stops the server.</summary>
        [Fact]
        public void StartsFromItsConfigOnASerialLineAndStopsOnEnter()
        {
            using (var host = new Host(HostDir, "/tmp/ralrovo-com1"))
            {
                Assert.True(host.WaitFor("Server started - press Enter to stop it"), string.Join("\n", host.Lines));
                Assert.Contains(host.Lines, l => l.StartsWith("COM/tmp/ralrovo-com1 opened on 9600 bauds, 8 data bits"));
                host.Enter();
                Assert.True(host.WaitFor("Press a key to stop the program"), string.Join("\n", host.Lines));
                host.Enter();
                Assert.True(host.Exited(15000));
            }
        }

        /// <summary>Job 3: a broken or missing config ends in "Cannot start the server", not a crash.</summary>
        [Theory]
        [InlineData("<communicationServerConfig")]
        [InlineData(null)]
        public void BrokenOrMissingConfigCannotStart(string config)
        {
            string dir = CopyHost();
            string file = Path.Combine(dir, "alvotix_comm_server.config");
            if (config == null)
                File.Delete(file);
            else
                File.WriteAllText(file, config);
            using (var host = new Host(dir, Path.Combine(dir, "com1")))
            {
                Assert.True(host.WaitFor("Press a key to stop the program"), string.Join("\n", host.Lines));
                Assert.Contains("Cannot start the server", host.Lines);
                host.Enter();
                Assert.True(host.Exited(15000));
            }
        }
    }
}
