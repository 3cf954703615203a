using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.Tests.Sscp;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The debug engine's reader (371's DataAccess, as the variable retrieval and the debug channel use it)
    /// reads variable sections of the controller's image from an SSCP device and decodes them with their types.
    /// Run in a domain based in the shell's folder, where the IDE loads the debug engine from (it refers to WPF,
    /// which Mono lacks; the reading itself needs none of it), against the loopback SSCP peer.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class DebugEngineReadTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void DataAccess_reads_and_decodes_the_image_variables()
        {
            using (var peer = new SscpClientTests.SscpPeer())
            {
                peer.Variables[300] = BitConverter.GetBytes(-5);      // DINT, as the controller keeps it (little endian)
                peer.Variables[301] = BitConverter.GetBytes(2.5f);    // REAL
                var domain = AppDomain.CreateDomain("SharkPLC IDE debug engine", null, new AppDomainSetup { ApplicationBase = ShellDir });
                try
                {
                    var job = (DebugEngineReadJob)domain.CreateInstanceFromAndUnwrap(typeof(DebugEngineReadJob).Assembly.Location, typeof(DebugEngineReadJob).FullName);
                    Assert.Equal(new[] { "a=-5", "b=2.5" }, job.Read(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.DebugEngine.dll"), peer.Port));
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            }
        }

        [Fact]
        public void Port_monitor_shows_the_free_buffer_size()
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE port monitor", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (DebugEngineReadJob)domain.CreateInstanceFromAndUnwrap(typeof(DebugEngineReadJob).Assembly.Location, typeof(DebugEngineReadJob).FullName);
                Assert.Equal("4000 B", job.BufferFree(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.DebugEngine.dll"), 4000));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class DebugEngineReadJob : MarshalByRefObject
    {
        /// <summary>The variables of a two-variable image read through DataAccess, as "name=value".</summary>
        public string[] Read(string debugEnginePath, int port)
        {
            var image = Image.Parse(VariablesImage());
            var engine = Assembly.LoadFrom(debugEnginePath);
            var accessType = engine.GetType("RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.DataAccess");
            var chunkType = engine.GetType("RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.ReadChunk");
            using (var client = new SharkTcpClient(512, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5)))
            {
                client.Connect(new TcpConnectionParameters("127.0.0.1", port, false, false));
                client.LoginExtended(1, "admin", "secret", null);
                var access = Activator.CreateInstance(accessType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { image }, null);
                accessType.GetMethod("Attach").Invoke(access, new object[] { client, (byte)1 });
                var chunks = Array.CreateInstance(chunkType, image.Variables.Count);
                for (int i = 0; i < chunks.Length; i++)
                    chunks.SetValue(Activator.CreateInstance(chunkType, image.Variables[i], 0), i);
                var values = (IDictionary)accessType.GetMethod("ReadData", new[] { chunks.GetType() }).Invoke(access, new object[] { chunks });
                return chunks.Cast<object>().Select((chunk, i) => image.Variables[i].Name + "=" + Convert.ToString(((Value)values[chunk]).Data, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            }
        }

        /// <summary>The port monitor's text for a buffer-free entry (tag 2) of the given size.</summary>
        public string BufferFree(string debugEnginePath, int bytes)
        {
            var engine = Assembly.LoadFrom(debugEnginePath);
            var value = Activator.CreateInstance(engine.GetType("RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PMValueNumeric"));
            value.GetType().GetProperty("Value").SetValue(value, bytes);
            var entry = Activator.CreateInstance(engine.GetType("RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry"), 2);
            entry.GetType().GetProperty("ValueBase").SetValue(entry, value);
            var handler = Activator.CreateInstance(engine.GetType("RALROVO.SharkPLC.IDE.Definitions.PortMonitor.BufferFreeTagHandler"));
            var args = new object[] { entry, null };
            handler.GetType().GetMethod("ProcessTag").Invoke(handler, args);
            return (string)args[1];
        }

        /// <summary>
        /// An image as 257 reads it: a namespace and the variables a (DINT, uid 300) and b (REAL, uid 301) in it.
        /// </summary>
        static byte[] VariablesImage()
        {
            var idents = new MemoryStream();
            var offsets = new[] { "Lib", "a", "b" }.Select(name =>
            {
                var offset = (uint)idents.Length;
                var bytes = Encoding.Unicode.GetBytes(name + "\0");
                idents.Write(bytes, 0, bytes.Length);
                return offset;
            }).ToArray();
            var header = new byte[120 + ((idents.Length + 3) & ~3)];
            BitConverter.GetBytes((uint)idents.Length).CopyTo(header, 36);
            idents.ToArray().CopyTo(header, 120);
            var bw = new BinaryWriter(new MemoryStream());
            bw.Write(0x49494949u);
            bw.Write(header.Length);
            bw.Write(header);
            bw.Write((15u << 24) | 2u);                 // namespace: UID, name
            bw.Write(100u);
            bw.Write(offsets[0]);
            foreach (var (uid, name, type) in new[] { (300u, offsets[1], 6u), (301u, offsets[2], 9u) })
            {
                bw.Write((17u << 24) | 0x2u | 0x4u | 0x10u);   // variable: UID, name, namespace UID, type UID
                bw.Write(uid);
                bw.Write(name);
                bw.Write(100u);
                bw.Write(type);
            }
            return ((MemoryStream)bw.BaseStream).ToArray();
        }
    }
}
