using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The M-Bus module (323): the records of a meter's reply as its explore and create wizards list them
    /// (MbusVariableModel), and its tasks as the IDE's start registers them with the task manager. Run in a domain
    /// based in the shell's folder, where the IDE loads the module from (it refers to WPF, which Mono lacks; none of
    /// it runs here).
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class MbusMeterTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        static string Run(Func<MbusMeterJob, string> call)
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE M-Bus", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                return call((MbusMeterJob)domain.CreateInstanceFromAndUnwrap(typeof(MbusMeterJob).Assembly.Location, typeof(MbusMeterJob).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void Extended_volume_flow_records_get_their_own_time_unit()
        {
            // 32-bit records with the primary VIFs 0x40 (m3/min, 10^-7) and 0x48 (m3/s, 10^-9)
            Assert.Equal("VolumeFlowM3min/1E-07, VolumeFlowM3s/1E-09", Run(job => job.ValueInformation(0x40, 0x48)));
        }

        [Fact]
        public void The_task_manager_initializes_with_the_meter_tasks()
        {
            Assert.Equal("initialized", Run(job => job.InitializeTaskManager()));
        }
    }

    public class MbusMeterJob : MarshalByRefObject
    {
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        static readonly Assembly Mbus = Assembly.LoadFrom(Path.Combine(Dir, "RALROVO.SharkPLC.IDE.Definitions.Hw.Mbus.dll"));

        /// <summary>The quantity and multiplier of a record with DIF 0x04 and each given primary VIF.</summary>
        public string ValueInformation(params byte[] vifs)
        {
            var model = Mbus.GetType("RALROVO.SharkPLC.IDE.Definitions.Tasks.MbusVariableModel", true);
            return string.Join(", ", vifs.Select(vif =>
            {
                var record = Activator.CreateInstance(model, 1, new byte[] { 1, 0x04, 1, vif, 4 }, 0, 0);
                return model.GetProperty("ValueInformation").GetValue(record) + "/" + model.GetProperty("ValueMultiplier").GetValue(record);
            }));
        }

        /// <summary>AppCore's task manager started with the meter tasks (explore and create wizards) registered, as the IDE's start does.</summary>
        public string InitializeTaskManager()
        {
            var appCore = Assembly.LoadFrom(Path.Combine(Dir, "RALROVO.AppCore.dll"));
            try
            {
                RefactorEngineJob.StartTaskManager(appCore, new[] { "ExploreMeterTask", "ProcessMeterTask" }.Select(x => Mbus.GetType("RALROVO.SharkPLC.IDE.Definitions.Tasks." + x, true)));
                return "initialized";
            }
            catch (TargetInvocationException e)
            {
                return e.InnerException.Message;
            }
        }
    }
}
