using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// Opening an older solution: 424's validator renames the Modbus telegram durations of a protocol block to the
    /// generic names, keeping their values. Run in a domain based in the shell's folder, where the IDE loads 424 from
    /// (it refers to WPF, which Mono lacks; the fix needs none of it).
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class ModbusTelegramDurationFixTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void Both_Modbus_durations_are_renamed()
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE telegram durations", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (ModbusTelegramDurationFixJob)domain.CreateInstanceFromAndUnwrap(typeof(ModbusTelegramDurationFixJob).Assembly.Location, typeof(ModbusTelegramDurationFixJob).FullName);
                Assert.Equal("MaxTelegramDurationProperty=70 MaxTelegramDurationCommissioningProperty=350",
                    job.Fix(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Definitions.Hw.Base.dll"),
                        "<hw><CommunicationProtocolProperty><ModbusMaxTelegramDurationProperty>70</ModbusMaxTelegramDurationProperty>"
                        + "<ModbusMaxTelegramDurationCommissioningProperty>350</ModbusMaxTelegramDurationCommissioningProperty></CommunicationProtocolProperty></hw>"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class ModbusTelegramDurationFixJob : MarshalByRefObject
    {
        /// <summary>The protocol block's elements after the fix, as name=value.</summary>
        public string Fix(string hwModulePath, string xml)
        {
            var doc = XDocument.Parse(xml);
            var fix = Assembly.LoadFrom(hwModulePath).GetType("RALROVO.SharkPLC.IDE.Infrastructure.ModbusTelegramDurationRefactorFix")
                .GetMethod("Create").Invoke(null, null);
            fix.GetType().GetMethod("FixIssue").Invoke(fix, new object[] { doc, "s.hw" });
            return string.Join(" ", doc.Root.Elements().Single().Elements().Select(e => $"{e.Name.LocalName}={e.Value}"));
        }
    }
}
