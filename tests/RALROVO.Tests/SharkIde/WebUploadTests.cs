using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.Tests.Sscp;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// Upload Web (393's DeployUploadWeb step): the exported web files, copied gzipped into the working folder
    /// (PrepareWebWorkingDirectory's copy: CopyStreamAndCompressIfCan, hidden files left out), go to the
    /// controller's web directory, cleared first, as /d/web/&lt;path&gt; through 319's SharkClient. The step itself
    /// reads the controller item's properties, which can't be had under Mono (419's ItemProperties holds
    /// WPF-typed fields), so its file steps run here through 393's own helpers, in a domain based in the shell's
    /// folder where the IDE loads 393 from, against the loopback SSCP peer.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class WebUploadTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void Exported_web_files_reach_the_controllers_web_directory()
        {
            var export = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "webupload-" + Guid.NewGuid().ToString("N")));
            try
            {
                File.WriteAllText(Path.Combine(export.FullName, "index.html"), "<html/>");
                File.WriteAllText(Path.Combine(export.FullName, "webconfig.json"), "{}");
                Directory.CreateDirectory(Path.Combine(export.FullName, "webpanel"));
                File.WriteAllText(Path.Combine(export.FullName, "webpanel", "0123456789abcdef0123.page"), "<page/>");
                Directory.CreateDirectory(Path.Combine(export.FullName, ".svn"));
                File.WriteAllText(Path.Combine(export.FullName, ".svn", "entries"), "x");

                using (var peer = new SscpClientTests.SscpPeer())
                {
                    var domain = AppDomain.CreateDomain("SharkPLC IDE web editor", null, new AppDomainSetup { ApplicationBase = ShellDir });
                    try
                    {
                        var job = (WebUploadJob)domain.CreateInstanceFromAndUnwrap(typeof(WebUploadJob).Assembly.Location, typeof(WebUploadJob).FullName);
                        job.Upload(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.WebEditor.dll"), export.FullName, peer.Port);
                    }
                    finally
                    {
                        AppDomain.Unload(domain);
                    }

                    Assert.Contains(Tuple.Create(SystemCommand.ClearDirectory, (byte)KnownDirectoryId.Web), peer.SystemCommands);
                    Assert.Equal(new[] { "/d/web/index.html.gz", "/d/web/webconfig.json", "/d/web/webpanel/0123456789abcdef0123.page" },
                        peer.Files.Keys.OrderBy(x => x, StringComparer.Ordinal).ToArray());
                    using (var gzip = new StreamReader(new GZipStream(new MemoryStream(peer.Files["/d/web/index.html.gz"]), CompressionMode.Decompress)))
                        Assert.Equal("<html/>", gzip.ReadToEnd());
                    Assert.Equal("{}", Encoding.UTF8.GetString(peer.Files["/d/web/webconfig.json"]));
                    // its relative name reaches the 31 characters of the controller's limit: copied as it is
                    Assert.Equal("<page/>", Encoding.UTF8.GetString(peer.Files["/d/web/webpanel/0123456789abcdef0123.page"]));
                }
            }
            finally
            {
                export.Delete(true);
            }
        }
    }

    public class WebUploadJob : MarshalByRefObject
    {
        /// <summary>The gzipped working copy of the export folder, then its files sent to the peer's web directory.</summary>
        public void Upload(string webEditorPath, string exportDirectory, int port)
        {
            var web = Assembly.LoadFrom(webEditorPath).GetType("RALROVO.SharkPLC.IDE.Definitions.Tasks.DeployTaskWeb");
            T Call<T>(string name, params object[] args) => (T)web.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);

            var working = exportDirectory + ".hmi";
            foreach (var file in Call<string[]>("RemoveHiddenFiles", exportDirectory, Directory.GetFiles(exportDirectory, "*", SearchOption.AllDirectories)))
            {
                var relative = file.Substring(exportDirectory.Length + 1);
                using (var source = File.OpenRead(file))
                    Call<object>("CopyStreamAndCompressIfCan", source, relative, Path.Combine(working, relative), 31);
            }

            using (var client = new SharkTcpClient(512, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5)))
            {
                client.Connect(new TcpConnectionParameters("127.0.0.1", port, false, false));
                client.LoginExtended(1, "admin", "secret", null);
                client.ClearDirectory(1, KnownDirectoryId.Web);
                foreach (var file in Call<string[]>("RemoveHiddenFiles", working, Directory.GetFiles(working, "*", SearchOption.AllDirectories)))
                    using (var stream = new MemoryStream(File.ReadAllBytes(file)))
                        client.SendData(1, stream, Call<string>("ConvertToRemoteName", working, file), (uint)stream.Length, DateTime.UtcNow, CancellationToken.None, file);
                client.Logout(1);
            }
            Directory.Delete(working, true);
        }
    }
}
