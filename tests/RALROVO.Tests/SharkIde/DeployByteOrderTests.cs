using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The deploys' byte-order rule (424's RealTimeChannelDeployHelper, used by the Modbus, EnOcean, K-bus, MQTT and
    /// PlatformIO deploys): the data points' default order 12345678 serves a value of any size, a reversed order
    /// reverses it, and an order that leaves out a byte of the value is refused. Run in a domain based in the shell's
    /// folder, where the IDE loads 424 from (it refers to WPF, which Mono lacks; the rule needs none of it).
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class DeployByteOrderTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void Default_and_reversed_orders_fit_every_size_and_a_short_order_is_refused()
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE byte order", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (DeployByteOrderJob)domain.CreateInstanceFromAndUnwrap(typeof(DeployByteOrderJob).Assembly.Location, typeof(DeployByteOrderJob).FullName);
                var hw = Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Definitions.Hw.Base.dll");
                Assert.Equal("Success 88888810", job.Pack(hw, 12345678, 2));
                Assert.Equal("Success 88880123", job.Pack(hw, 87654321, 4));
                Assert.Equal("Success 88880123", job.Pack(hw, 4321, 4));
                Assert.Equal("InvalidLength 00000000", job.Pack(hw, 21, 4));
                Assert.Equal("IndexTooHigh 00000000", job.Pack(hw, 1224, 4));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class DeployByteOrderJob : MarshalByRefObject
    {
        /// <summary>TryTransformU32ByteOrder's result and packed order (nibble j: the source byte of output byte j).</summary>
        public string Pack(string hwModulePath, int byteOrder, int byteCount)
        {
            var args = new object[] { byteOrder, byteCount, 0u };
            var result = Assembly.LoadFrom(hwModulePath).GetType("RALROVO.SharkPLC.IDE.Definitions.Tasks.RealTimeChannelDeployHelper")
                .GetMethod("TryTransformU32ByteOrder", BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
            return $"{result} {(uint)args[2]:X8}";
        }
    }
}
