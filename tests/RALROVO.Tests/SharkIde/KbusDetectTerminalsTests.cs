using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// Hardware configuration: the K-bus module's terminal detection (368's DetectTerminals) lists
    /// the terminals a controller reports on its bus from the driver's versioned reply and marks those the project
    /// has not configured at their position (a project terminal of no given series matches any). Run in a domain
    /// based in the shell's folder, where the IDE loads the module from (it refers to WPF, which Mono lacks; the
    /// listing needs none of it).
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class KbusDetectTerminalsTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void Detected_terminals_are_listed_and_unconfigured_positions_marked()
        {
            var reply = new byte[]
            {
                0, 1, 2,                                                // data version 1, two terminals
                0x05, 0x7D, 1, 0, 0, 0, 0, 0, 0, 1, 0, 2, 4, 1, 0, 0, 8, 0, 0,     // 750-1405: 4 channels, status byte, 8 bytes in
                0x02, 0x12, 2, 1, 0, 0, 0, 0, 0, 1, 0, 1, 2, 0, 0, 0, 0, 0, 2,     // 753-530: 2 channels, 2 bytes out
            };
            var domain = AppDomain.CreateDomain("SharkPLC IDE K-bus", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (KbusDetectTerminalsJob)domain.CreateInstanceFromAndUnwrap(typeof(KbusDetectTerminalsJob).Assembly.Location, typeof(KbusDetectTerminalsJob).FullName);
                Assert.Equal(new[] { "1: 1405 Series750 in 8 out 0 configured", "2: 530 Series753 in 0 out 2 not configured", "incorrect mapping" },
                    job.Detect(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Definitions.Hw.Kbus.dll"), reply));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class KbusDetectTerminalsJob : MarshalByRefObject
    {
        /// <summary>The terminals the module lists from the reply, a project holding terminal 1405 (any series) at position 1.</summary>
        public string[] Detect(string kbusModulePath, byte[] reply)
        {
            var module = Assembly.LoadFrom(kbusModulePath);
            var terminalType = module.GetType("RALROVO.SharkPLC.IDE.Views.Dialog.KbusTerminals");
            var terminals = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(terminalType));
            var project = new Dictionary<uint, KbusType> { [1] = new KbusType { TypeId = 1405, Series = KbusSeries.UnknownOrDontCare } };
            var args = new object[] { reply, terminals, project, false };
            module.GetType("RALROVO.SharkPLC.IDE.Definitions.Tasks.DetectTerminals")
                .GetMethod("DetectTerminalsExt", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

            object Get(object o, string name) => o.GetType().GetProperty(name).GetValue(o);
            return terminals.Cast<object>().Select(t =>
                {
                    var type = (KbusType)Get(t, "Type");
                    return $"{Get(t, "Position")}: {type.TypeId} {type.Series} in {Get(Get(t, "Inputs"), "Size")} out {Get(Get(t, "Outputs"), "Size")} "
                        + ((bool)Get(t, "IncorrectAssignment") ? "not configured" : "configured");
                })
                .Concat((bool)args[3] ? new[] { "incorrect mapping" } : new string[0])
                .ToArray();
        }
    }
}
