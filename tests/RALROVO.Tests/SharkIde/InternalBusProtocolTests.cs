using System;
using System.Collections;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The UPLC internal bus's two protocols (417) name each other as co-protocols; whichever Key is
    /// read first, the other's list holds its partner, not null. Run in a fresh domain based in the shell's folder
    /// (the module refers to WPF), so the link protocol's Key is the first one read.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class InternalBusProtocolTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void The_bus_protocol_lists_its_link_when_the_link_is_read_first()
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE UPLC bus", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (InternalBusProtocolJob)domain.CreateInstanceFromAndUnwrap(typeof(InternalBusProtocolJob).Assembly.Location, typeof(InternalBusProtocolJob).FullName);
                Assert.Equal(new[] { "uPLC" }, job.BusCoProtocols(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Definitions.Hw.UPLCInternalBus.dll")));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class InternalBusProtocolJob : MarshalByRefObject
    {
        /// <summary>
        /// The names of the bus protocol's co-protocols ("null" for a missing one), the link's Key read first, in
        /// AppCore's global context holding the document factory a protocol's parameters need.
        /// </summary>
        public string[] BusCoProtocols(string modulePath)
        {
            var appCore = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.AppCore.dll"));
            appCore.GetType("RALROVO.ApplicationModel.Infrastructure.GlobalContext").GetProperty("Container").SetValue(null,
                new CompositionContainer(new TypeCatalog(appCore.GetType("RALROVO.ApplicationModel.Infrastructure.Document.Factory"))));
            var module = Assembly.LoadFrom(modulePath);
            object Key(string type) => module.GetType("RALROVO.SharkPLC.IDE.Definitions.Hw." + type).GetField("Key").GetValue(null);
            Key("UPLCInternalBusLinkProtocol");
            var bus = Key("UPLCInternalBusProtocol");
            var coProtocols = (IEnumerable)bus.GetType().GetProperty("SupportedCoProtocols").GetValue(bus);
            return coProtocols.Cast<object>().Select(p => p == null ? "null" : (string)p.GetType().GetProperty("Name").GetValue(p)).ToArray();
        }
    }
}
