using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using RALROVO.Core.Persistence.Xml;
using RALROVO.JalmeDor.RT2Com.Shared;
using Xunit;

namespace RALROVO.Tests.Drivers
{
    /// <summary>
    /// The RT2Com drivers and channels (013, 272 on 293; 012, 422) as the SCADA server (229) loads them:
    /// their plug-in assemblies from plugins/, then the project's ProjectRt2ComConfiguration read by the
    /// serializer; 272's SSCP and CymerexDb drivers load with the others. Their types carry
    /// AutoLicenceCheck, which refuses without the vendor's licence (none is made here), so no RT2Com
    /// driver or channel comes to run.
    /// </summary>
    public class Rt2ComDriverTests
    {
        static Assembly[] LoadPlugins()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "plugins", "Drivers")))
                dir = dir.Parent;
            var plugins = new[] { "Drivers", "Channels" }
                .SelectMany(kind => Directory.GetFiles(Path.Combine(dir.FullName, "plugins", kind), "RALROVO.JalmeDor.RT2Com.*.dll"))
                .Select(Assembly.LoadFrom).ToArray();
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable(plugins);
            return plugins;
        }

        static Exception Innermost(Exception e) => e.InnerException == null ? e : Innermost(e.InnerException);

        [Fact]
        public void Project_configuration_with_an_Sbus_driver_is_refused_without_a_licence()
        {
            LoadPlugins();
            var xml = "<rt2ComCfg xmlns='http://dev.jalmedor.eu/rt2com' xmlns:r='http://dev.example/serialization/references'>" +
                "<drivers><driver r:type='2862DEBE-43E3-D3BD-4BC9-69036EB85BD8' drvMod='Parity'/></drivers></rt2ComCfg>";
            var reader = new RalrovoXmlSerializer(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

            var e = Assert.ThrowsAny<Exception>(() => reader.ReadRoot<ProjectRt2ComConfiguration>(Extensions.Rt2ComsXmlNamespace, "rt2ComCfg"));
            Assert.IsType<UnauthorizedAccessException>(Innermost(e));
            Assert.Equal("The product is not correctly licensed.", Innermost(e).Message);
        }

        [Fact]
        public void Every_built_driver_and_channel_type_refuses_to_be_made()
        {
            var types = LoadPlugins().SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && (typeof(AsyncDriverBase).IsAssignableFrom(t) || typeof(IAsyncCommunicationChannel).IsAssignableFrom(t)))
                .ToList();

            Assert.Superset(types.Select(t => t.Name).ToHashSet(), new[] { "RcLinkDriver", "SbusDriver", "SplcNativeDriver", "ModbusAsyncDriver", "SscpNativeDriver", "CymerexDbDriver",
                "InspectorDriver", "TcpCommunicationChannel", "UdpCommunicationChannel", "SerialCommunicationChannel",
                "HttpCommunicationChannel", "DataSpyCommunicationChannel" }.ToHashSet());
            foreach (var type in types)
                Assert.IsType<UnauthorizedAccessException>(Innermost(Assert.ThrowsAny<Exception>(() => Activator.CreateInstance(type))));
        }
    }
}
