using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// 424's Modbus client side: the TCP scanner's read of a device that accepts but never answers ends at the read
    /// timeout, and an address-view block's serial target saved without an address loads without one. Run in a
    /// domain based in the shell's folder, where the IDE loads 424 from (it refers to WPF, which Mono lacks).
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class ModbusClientTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        static T InShellDomain<T>(Func<ModbusClientJob, T> call)
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE Modbus client", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                return call((ModbusClientJob)domain.CreateInstanceFromAndUnwrap(typeof(ModbusClientJob).Assembly.Location, typeof(ModbusClientJob).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void Tcp_read_of_a_silent_device_fails_at_the_timeout()
            => Assert.Equal("done False", InShellDomain(job => job.ReadSilentDevice()));

        [Fact]
        public void Serial_target_without_an_address_loads_without_one()
            => Assert.Equal("n/a", InShellDomain(job => job.ReloadSerialTarget()));
    }

    public class ModbusClientJob : MarshalByRefObject
    {
        static Assembly Hw => Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.SharkPLC.IDE.Definitions.Hw.Base.dll"));

        /// <summary>The scanner's holding-register read (timeout 300 ms) against a listener that never replies.</summary>
        public string ReadSilentDevice()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                const string ns = "RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.";
                var handler = Activator.CreateInstance(Hw.GetType(ns + "TCP.ReadHoldingRegistersTcpHandler"), true);
                var parameters = Activator.CreateInstance(Hw.GetType(ns + "Serial.ModbusReadFunctionParameters"));
                parameters.GetType().GetProperty("ElementCount").SetValue(parameters, (ushort)1);
                var read = (Task)handler.GetType().GetMethod("ExecuteAsync").Invoke(handler,
                    new object[] { IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port, parameters, 300u, CancellationToken.None });
                if (!read.Wait(5000))
                    return "hangs";
                var result = read.GetType().GetProperty("Result").GetValue(read);
                return "done " + result.GetType().GetProperty("IsSuccess").GetValue(result);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>A serial target with no address written and read back as the block's storage does.</summary>
        public string ReloadSerialTarget()
        {
            var target = Hw.GetType("RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel.SerialCommTarget");
            var serializer = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.dll")).GetType("RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer");
            var xml = serializer.GetMethod("ToXml").Invoke(null, new[] { "urn:test", "target", Activator.CreateInstance(target, new object[] { null }), null });
            var read = serializer.GetMethod("ReadFromXml").MakeGenericMethod(target).Invoke(null, new[] { "urn:test", "target", xml, null, new object[] { null } });
            return (string)target.GetProperty("DisplayValue").GetValue(read);
        }
    }
}
