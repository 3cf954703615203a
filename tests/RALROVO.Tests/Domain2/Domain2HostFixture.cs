using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;
using RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel;
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.RemoteData;

namespace RALROVO.Tests.Domain2
{
    /// <summary>
    /// The ASP.NET Core Domain2 server (406's Program) started as its README row says, on the
    /// MariaDB .ci/run starts (127.0.0.1:3307, the database made anew from 366's schema.sql by .ci/mariadb).
    /// When nothing answers on 3307 the fixture runs .ci/mariadb itself if mariadbd is installed; with no
    /// MariaDB at all it is not Available and the tests return at once, saying why. The server's mail goes to
    /// a loopback SMTP sink held here; its port and the server's own are free loopback ports given on the
    /// command line (Program reads them over appsettings.json).
    /// </summary>
    public sealed class Domain2HostFixture : IDisposable
    {
        public const uint AppId = 2; // c_application's DS2 row
        public const string ConnectionString = "Server=127.0.0.1;Port=3307;Database=domain2;Uid=root;Pwd=;SslMode=None;Old Guids=true";
        /// <summary>The seeded system domain (schema.sql: 0x0C9FE6D1B0B84F4F9E4E2B1E5C6A7D01 as Guid.ToByteArray gives it).</summary>
        public static readonly Guid SystemDomain = new Guid("d1e69f0c-b8b0-4f4f-9e4e-2b1e5c6a7d01");

        public static readonly string Root = FindRoot();
        public static readonly string HostDir = Path.Combine(Root, "406_RALROVONetCoreDomain2HostControl", "bin", "Debug", "net48");
        const string HostExe = "RALROVO.NetCore.Domain2.Host.exe";

        public readonly bool Available;
        public readonly string Unavailable;
        public readonly int Port = FreePort();
        public readonly SmtpSink Smtp;
        public readonly Domain2Client Client;
        readonly Process mHost;
        readonly List<string> mLines = new List<string>();

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "RALROVO.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static bool Answers(int port)
        {
            try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return true; } }
            catch (SocketException) { return false; }
        }

        public Domain2HostFixture()
        {
            if (!Answers(3307) && !File.Exists("/usr/sbin/mariadbd"))
            {
                Unavailable = "no MariaDB on 127.0.0.1:3307 and none installed (.ci/run starts it)";
                return;
            }
            // a fresh database from the shipped schema (and mariadbd started when it is not running)
            var dbStart = new ProcessStartInfo("bash", Path.Combine(Root, ".ci", "mariadb")) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            dbStart.EnvironmentVariables.Remove("LD_PRELOAD"); // the serial tests' pty shim is no server's business
            var db = Process.Start(dbStart);
            string dbOut = db.StandardOutput.ReadToEnd() + db.StandardError.ReadToEnd();
            db.WaitForExit();
            if (db.ExitCode != 0)
            {
                Unavailable = ".ci/mariadb failed: " + dbOut;
                return;
            }

            Smtp = new SmtpSink();
            var psi = new ProcessStartInfo("mono", HostExe + " --Urls=http://127.0.0.1:" + Port + " --Smtp:Port=" + Smtp.Port)
            { WorkingDirectory = HostDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            mHost = Process.Start(psi);
            DataReceivedEventHandler add = (s, e) => { if (e.Data != null) lock (mLines) mLines.Add(e.Data); };
            mHost.OutputDataReceived += add;
            mHost.ErrorDataReceived += add;
            mHost.BeginOutputReadLine();
            mHost.BeginErrorReadLine();
            var until = DateTime.UtcNow.AddSeconds(90);
            while (DateTime.UtcNow < until && !mHost.HasExited && !Output.Any(l => l.Contains("Application started")))
                Thread.Sleep(100);
            if (!Output.Any(l => l.Contains("Application started")))
                throw new Exception("the Domain2 host did not start:\n" + string.Join("\n", Output));
            Client = new Domain2Client(new Uri("http://127.0.0.1:" + Port));
            Available = true;
        }

        public string[] Output { get { lock (mLines) return mLines.ToArray(); } }

        /// <summary>Signs in with login/password (USR_PWD); the response as the server gives it.</summary>
        public AuthResponse SignIn(string login, string password, string domain)
        {
            var req = new AuthRequest { AppId = AppId };
            req.SetAuthInfo(new AuthInfo { Type = AuthInfo.AuthInfoKeys_Type.USR_PWD, AuthData = new AuthData { Login = login, Password = password, Domain = domain } });
            return Client.AuthenticateAsync(req).Result;
        }

        /// <summary>A token of the user, or an exception naming the server's answer.</summary>
        public string Token(string login, string password, string domain)
        {
            var resp = SignIn(login, password, domain);
            // a user just made may not be in the store's cached tables yet (STORE_ERROR "user not found"): ask again a while
            for (int i = 0; i < 20 && resp.GlobalResult?.Result == (uint)DomainExceptionType.STORE_ERROR; i++, System.Threading.Thread.Sleep(500))
                resp = SignIn(login, password, domain);
            return resp.GlobalResult?.Result == (uint)DomainExceptionType.OK && resp.Token != null ? resp.Token
                : throw new Exception("sign-in of " + login + " refused: " + resp.GlobalResult?.Result + " " + resp.GlobalResult?.ResultStr);
        }

        public static uint Result(ResponseMessageBase resp)
        {
            return resp.GlobalResult == null ? (uint)DomainExceptionType.OK : resp.GlobalResult.Result;
        }

        /// <summary>The first column of the rows a query gives, read from MariaDB itself.</summary>
        public static List<string> Query(string sql, params KeyValuePair<string, object>[] args)
        {
            var rows = new List<string>();
            using (var conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    foreach (var a in args) cmd.Parameters.AddWithValue(a.Key, a.Value);
                    using (var r = cmd.ExecuteReader())
                        while (r.Read()) rows.Add(r.IsDBNull(0) ? null : Convert.ToString(r.GetValue(0)));
                }
            }
            return rows;
        }

        public static KeyValuePair<string, object> Arg(string name, object value) => new KeyValuePair<string, object>(name, value);

        /// <summary>Wraps checks so a failure carries the server's log.</summary>
        public void Check(Action checks)
        {
            try { checks(); }
            catch (Exception ex) { throw new Exception("Domain2 host output (last lines):\n" + string.Join("\n", Output.Skip(Math.Max(0, Output.Length - 80))), ex); }
        }

        public void Dispose()
        {
            if (mHost != null)
            {
                if (!mHost.HasExited) { mHost.Kill(); mHost.WaitForExit(5000); }
                mHost.Dispose();
            }
            Client?.Dispose();
            Smtp?.Dispose();
        }
    }

    /// <summary>
    /// A loopback SMTP listener that takes every message (the plain dialogue .NET's SmtpClient speaks: EHLO,
    /// MAIL, RCPT, DATA ... ".", QUIT) and keeps its text.
    /// </summary>
    public sealed class SmtpSink : IDisposable
    {
        readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
        readonly List<string> mMessages = new List<string>();
        public readonly int Port;

        public SmtpSink()
        {
            mListener.Start();
            Port = ((IPEndPoint)mListener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = mListener.AcceptTcpClient(); } catch { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 sink");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 end with .");
                        var text = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            text.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        lock (mMessages) mMessages.Add(text.ToString());
                        writer.WriteLine("250 queued");
                    }
                    else if (verb == "QUIT") { writer.WriteLine("221 bye"); return; }
                    else writer.WriteLine("250 ok");
                }
            }
        }

        public string[] Messages { get { lock (mMessages) return mMessages.ToArray(); } }

        /// <summary>The first message (in arrival order) that holds the text, waiting for it a while.</summary>
        public string WaitFor(string contains, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            do
            {
                var m = Messages.FirstOrDefault(x => x.Contains(contains));
                if (m != null) return m;
                Thread.Sleep(100);
            } while (DateTime.UtcNow < until);
            throw new Exception("no mail with \"" + contains + "\"; mails: " + string.Join("\n----\n", Messages));
        }

        public void Dispose() { mListener.Stop(); }
    }
}
