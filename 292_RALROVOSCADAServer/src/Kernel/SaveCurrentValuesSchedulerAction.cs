/*
 * Periodically saves each project's current data point values, at most once per fixed interval
 * counted from the end of the previous pass, and only while the MakeDataxFiles setting is enabled.
 */
namespace RALROVO.SCADA.Server.Kernel
{
    using System;
    using System.Diagnostics;
    using Core.Configuration;
    using Core.Extensions;
    using Data;
    using Shared;

    internal class SaveCurrentValuesSchedulerAction : SchedulerAction
    {
        private readonly KernelData m_Data;

        private DateTime m_NextRun;
        private static readonly TimeSpan m_NextRunSpan = TimeSpan.FromSeconds(20).OrDebug(TimeSpan.FromSeconds(1));

        public SaveCurrentValuesSchedulerAction(KernelData data)
            : base(true, false)
        {
            m_Data = data;
            // The first save waits a full interval after construction.
            m_NextRun = DateTime.UtcNow + m_NextRunSpan;
        }

        public override void Execute()
        {
            // The setting defaults to true; while it is false the timer is not advanced.
            if (AppSettingsGetter.GetBool("MakeDataxFiles", true) && DateTime.UtcNow >= m_NextRun)
            {
                var saveItems = m_Data.GetCurrentValuesSaveItems();

                if (saveItems != null)
                    foreach (var saveItem in saveItems)
                        try
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0,
                                "Saving current values of project id {0}", saveItem.ProjectId);
                            // Wait blocks until each save finishes, so projects are saved one at a
                            // time; a failing project is logged and the rest still run.
                            m_Data.SaveDataPointCurrentValuesAsync(saveItem.ProjectId, saveItem.DataVersion,
                                saveItem.DataPoints).Wait();
                        }
                        catch (Exception ex)
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0,
                                "Error during current values save of project id {0}: {1}", saveItem.ProjectId, ex);
                        }

                // The interval is reset even when there were no save items.
                m_NextRun = DateTime.UtcNow + m_NextRunSpan;
            }
        }
    }
}
