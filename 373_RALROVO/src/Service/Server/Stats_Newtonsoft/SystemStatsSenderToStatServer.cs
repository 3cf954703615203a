/*
 * Periodically samples CPU load, per-drive free space, process memory and garbage collector
 * figures through ISystemStats, and forwards them as statistics messages. Init builds one Message
 * per enabled section and keeps references to its MessageData entries, so each ScanAndSend only
 * overwrites values and resends the same objects. Start runs Execute on the thread pool; Execute
 * polls the AlignedTimer and calls ScanAndSend whenever it reports an elapsed period. Stop clears
 * the shared running flag and returns that task for awaiting. When the statistics client is
 * missing or disabled, no message is built and a scan sends nothing.
 */
using RALROVO.Core.Ntp.Stats;
using RALROVO.Core.Ntp.Timers;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Service.Server.Stats_Newtonsoft
{
    public class SystemStatsSenderToStatServer
    {
        /// <summary>
        /// Pairs one configured drive name with the free-space entry created for it in
        /// m_DiskMessage.
        /// </summary>
        private class DiskMessageSet
        {
            public string Name;
            public MessageData DiskFreeSpaceMessage;
        }


        #region Constants
        /// <summary>
        /// Metric paths sent to the statistics server. Disk paths are composed at runtime as
        /// ServerMonitoringDisk + drive id + DiskFreeSpacePostfix.
        /// </summary>
        private const string ServerMonitoringPath = "/";
        private const string ServerMonitoringServerSystemPath = "/sys/";
        private const string ServerMonitoringProc = "/sys/proc/";
        private const string ServerMonitoringCpu = "/sys/proc/cpu/";
        private const string ServerMonitoringMemory = "/sys/proc/mem/";
        private const string ServerMonitoringGc = "/sys/proc/gc/";
        private const string ServerMonitoringDisk = "/sys/proc/disk/";
        private const string ServerMonitoringCpuLoad = "/sys/proc/cpu/load";
        private const string ServerMonitoringProcessWorkingSetSize = "/sys/proc/mem/workingSet";
        private const string ServerMonitoringProcessWorkingSetPeakSize = "/sys/proc/mem/workingSetPeak";
        private const string ServerMonitoringProcessPrivateMemorySize = "/sys/proc/mem/private";
        private const string ServerMonitoringServerPhysicalMemoryTotalPath = "/sys/serverPhysicalMemoryTotal";
        private const string ServerMonitoringServerPhysicalMemoryAvailablePath = "/sys/serverPhysicalMemoryAvailable";
        private const string ServerMonitoringServerPhysicalMemoryLoadPath = "/sys/serverPhysicalMemoryLoad";
        private const string ServerMonitoringGcHeapSize = "/sys/proc/gc/heap";
        private const string ServerMonitoringGcPauseTimePercent = "/sys/proc/gc/pauseTime";
        private const string ServerMonitoringGcPinnedObjCount = "/sys/proc/gc/pinnedObjCount";
        private const string ServerMonitoringGcPendingFinalizationCount = "/sys/proc/gc/pendingFinalCount";
        private const string ServerMonitoringGcFragmentedMemorySize = "/sys/proc/gc/fragmentedMemory";
        private const string ServerMonitoringGcTotalAvailableMemory = "/sys/proc/gc/totalAvailable";
        private const string ServerMonitoringGcTotalCommittedMemory = "/sys/proc/gc/totalCommitted";
        private const string DiskFreeSpacePostfix = "/freeSpace";
        #endregion

        private readonly ILogger m_Logger;
        private readonly IStatisticsService m_StatisticsService;
        private readonly ISystemStats m_SystemStatsFiller;
        /// <summary>
        /// Written by Start and Stop and read by the Execute loop on another thread; volatile keeps
        /// the loop from acting on a stale value.
        /// </summary>
        private volatile bool m_Running = false;
        private Task m_ExecutionTask = null;
        /// <summary>
        /// Each Message below stays null unless its section is enabled in configuration.
        /// ScanAndSend uses those nulls to decide which sections to sample.
        /// </summary>
        private Message m_CpuMessage = null;
        private MessageData m_CpuLoadData;
        private Message m_MemoryMessage;
        private MessageData m_WorkingSetSize;
        private MessageData m_WorkingSetPeakSize;
        private MessageData m_PrivateMemorySize;
        private Message m_GcMessage;
        private MessageData m_HeapSizeKB;
        private MessageData m_PauseTimePercentage;
        private MessageData m_PinnedObjectsCount;
        private MessageData m_FinalizationPendingCount;
        private MessageData m_FragmentedMemoryKB;
        private MessageData m_TotalAvailableMemoryKB;
        private MessageData m_TotalCommittedMemoryKB;
        private Message m_DiskMessage = null;
        private DiskMessageSet[] m_Disks = null;

        private AlignedTimer m_Timer;


        public SystemStatsSenderToStatServer(ILoggerFactory loggerFactory, IStatisticsService statistics, ISystemStats statsFiller, IOptionsSnapshot<SystemStatsSenderConfiguration> config)
        {
            // The logger is null when no factory is given, which is why every log call uses the
            // null-conditional operator.
            m_Logger = loggerFactory?.CreateLogger<SystemStatsSenderToStatServer>();
            m_StatisticsService = statistics;
            m_SystemStatsFiller = statsFiller;

            // Missing options fall back to a default configuration instance.
            var conf = config?.Value;
            if(conf == null)
            {
                conf = new SystemStatsSenderConfiguration();
            }

            Init(conf);
        }

        private void Init(SystemStatsSenderConfiguration configuration)
        {
            // The timer is created before the enabled check, so Execute always has one to poll
            // even when no message is built.
            m_Timer = new AlignedTimer(new DateTime(2022, 1, 1, 0, 0, 0, DateTimeKind.Utc), configuration.CheckPeriod);


            var clientInfo = m_StatisticsService.GetCurrentClientInfo();
            // Returning here leaves every message null, so scans become no-ops while the loop
            // keeps running.
            if(clientInfo == null || !clientInfo.Enabled)
            {
                return;
            }
            var instanceName = clientInfo.InstanceName;
            var dataSource = clientInfo.DataSource;

            // A null section counts as disabled.
            if(configuration.Cpu?.Enabled ?? false)
            {
                m_CpuMessage = new Message(instanceName, dataSource);


                m_CpuLoadData = new MessageData(ServerMonitoringCpuLoad, 0, MessageOperation.Average, "%");
                m_CpuMessage.MessageData.Add(m_CpuLoadData);
            }

            if(configuration.Disk?.Enabled ?? false)
            {
                // Blank or whitespace drive names are dropped. If none remain, m_DiskMessage stays
                // null and disks are skipped during scans.
                m_Disks = configuration.Disk?.Drives?.Where(i => !string.IsNullOrWhiteSpace(i))?.Select(i => new DiskMessageSet { Name = i })?.ToArray();
                if(m_Disks?.Length > 0)
                {
                    m_DiskMessage = new Message(instanceName, dataSource);

                    foreach(var disk in m_Disks)
                    {
                        // Example: drive "/mnt/data" becomes id "_mnt_data" and path
                        // "/sys/proc/disk/_mnt_data/freeSpace".
                        disk.DiskFreeSpaceMessage = new MessageData(ServerMonitoringDisk + GetDiskId(disk.Name) + DiskFreeSpacePostfix, 0, MessageOperation.Average, "MB");
                        m_DiskMessage.MessageData.Add(disk.DiskFreeSpaceMessage);
                    }
                }
            }

            if (configuration.Memory?.Enabled ?? false)
            {
                m_MemoryMessage = new Message(instanceName, dataSource);

                m_WorkingSetSize = new MessageData(ServerMonitoringProcessWorkingSetSize, 0, MessageOperation.Average, "KB");
                m_WorkingSetPeakSize = new MessageData(ServerMonitoringProcessWorkingSetPeakSize, 0, MessageOperation.Average, "KB");
                m_PrivateMemorySize = new MessageData(ServerMonitoringProcessPrivateMemorySize, 0, MessageOperation.Average, "KB");

                m_MemoryMessage.MessageData.Add(m_WorkingSetSize);
                m_MemoryMessage.MessageData.Add(m_WorkingSetPeakSize);
                m_MemoryMessage.MessageData.Add(m_PrivateMemorySize);
            }

            if(configuration?.GarbageCollector?.Enabled == true)
            {
                m_GcMessage = new Message(instanceName, dataSource);

                m_HeapSizeKB = new MessageData(ServerMonitoringGcHeapSize, 0, MessageOperation.Average, "KB");
                m_PauseTimePercentage = new MessageData(ServerMonitoringGcPauseTimePercent, 0, MessageOperation.Average, "%");
                // Counts carry no unit, hence null where the other entries pass "KB" or "%".
                m_PinnedObjectsCount = new MessageData(ServerMonitoringGcPinnedObjCount, 0, MessageOperation.Average, null);
                m_FinalizationPendingCount = new MessageData(ServerMonitoringGcPendingFinalizationCount, 0, MessageOperation.Average, null);
                m_FragmentedMemoryKB = new MessageData(ServerMonitoringGcFragmentedMemorySize, 0, MessageOperation.Average, "KB");
                m_TotalAvailableMemoryKB = new MessageData(ServerMonitoringGcTotalAvailableMemory, 0, MessageOperation.Average, "KB");
                m_TotalCommittedMemoryKB = new MessageData(ServerMonitoringGcTotalCommittedMemory, 0, MessageOperation.Average, "KB");

                m_GcMessage.MessageData.Add(m_HeapSizeKB);
                m_GcMessage.MessageData.Add(m_PauseTimePercentage);
                m_GcMessage.MessageData.Add(m_PinnedObjectsCount);
                m_GcMessage.MessageData.Add(m_FinalizationPendingCount);
                m_GcMessage.MessageData.Add(m_FragmentedMemoryKB);
                m_GcMessage.MessageData.Add(m_TotalAvailableMemoryKB);
                m_GcMessage.MessageData.Add(m_TotalCommittedMemoryKB);
            }
        }






        public void Start()
        {
            // The flag is set before the task starts, so the loop's first check sees it as
            // running.
            m_Running = true;
            m_ExecutionTask = Task.Run(Execute);
        }

        /// <summary>
        /// Replaces every forward slash so a drive name adds no levels to the metric path; e.g. "/"
        /// becomes "_". Backslashes and other characters are kept as given.
        /// </summary>
        private static string GetDiskId(string name)
        {
            name = name.Replace("/", "_");

            return name;
        }

        /// <summary>
        /// The loop ends at its next flag check, after any current delay or scan finishes, and the
        /// returned task completes then. Before Start is called, this returns null.
        /// </summary>
        public Task Stop()
        {
            m_Running = false;
            return m_ExecutionTask;
        }


        private async Task Execute()
        {
            while (m_Running)
            {
                try
                {
                    // When the period has not elapsed, the loop sleeps half a second and polls
                    // again, so a period boundary is noticed within about 500 ms.
                    if (!m_Timer.TimerElapsed(DateTime.UtcNow, out var nextElapsed))
                    {
                        await Task.Delay(500);
                        continue;
                    }

                    // Passing true makes ScanAndSend rethrow, so failures reach the catch below
                    // and are logged. The loop then continues with the next poll.
                    ScanAndSend(true);
                }
                catch (Exception exc)
                {
                    m_Logger?.LogError(string.Format("Problem in execution of {0}: {1}", nameof(SystemStatsSenderToStatServer), exc));
                }
            }
        }

        /// <summary>
        /// Sections run in a fixed order: CPU, disks, memory, GC. An exception in one skips the
        /// later ones for this call. With throwException false, the exception is returned instead
        /// of thrown, and null means every enabled section was sent.
        /// </summary>
        public Exception ScanAndSend(bool throwException)
        {
            CpuInfo cpu = new CpuInfo();
            GcInfo gc = new GcInfo();
            MemoryInfo mem = new MemoryInfo();

            try
            {
                if (m_CpuMessage != null)
                {
                    var cpuFilled = m_SystemStatsFiller.FillCpuInfo(ref cpu, 1);
                    // Only the value inside the shared MessageData changes; the same m_CpuMessage
                    // object is resent each period.
                    m_CpuLoadData.SetValues(cpu.CpuLoadSinceLastCall, 0);
                    m_StatisticsService?.SendMessage(m_CpuMessage, false);
                }

                if (m_DiskMessage != null)
                {
                    for (int i = 0; i < m_Disks.Length; i++)
                    {
                        // A new DiskInfo is made for each drive, so each fill starts from default
                        // values rather than the previous drive's figures.
                        DiskInfo disk = new DiskInfo();
                        var set = m_Disks[i];

                        var diskFilled = m_SystemStatsFiller.FillDiskInfo(set.Name, ref disk);
                        set.DiskFreeSpaceMessage.SetValues(disk.AvailableFreeSpaceMB, 0);
                    }

                    // All drives go out together in one message, after every drive's value has
                    // been updated.
                    m_StatisticsService?.SendMessage(m_DiskMessage, false);
                }

                if(m_MemoryMessage != null)
                {
                    // Memory and GC figures are written into the entries kept from Init, then
                    // their messages are sent the same way as the CPU one.
                    var memoryFilled = m_SystemStatsFiller.FillMemoryInfo(out mem);
                    m_WorkingSetSize.SetValues(mem.WorkingSetKB, 0);
                    m_WorkingSetPeakSize.SetValues(mem.PeakWorkingSetKB, 0);
                    m_PrivateMemorySize.SetValues(mem.PrivateMemoryKB, 0);

                    m_StatisticsService?.SendMessage(m_MemoryMessage, false);
                }

                if(m_GcMessage != null)
                {
                    var gcFilled = m_SystemStatsFiller.FillGcInfo(out gc, 1);
                    m_HeapSizeKB.SetValues(gc.HeapSizeKB, 0);
                    m_PauseTimePercentage.SetValues(gc.PauseTimePercentage, 0);
                    m_PinnedObjectsCount.SetValues(gc.PinnedObjectsCount, 0);
                    m_FinalizationPendingCount.SetValues(gc.FinalizationPendingCount, 0);
                    m_FragmentedMemoryKB.SetValues(gc.FragmentedMemoryKB, 0);
                    m_TotalAvailableMemoryKB.SetValues(gc.TotalAvailableMemoryKB, 0);
                    m_TotalCommittedMemoryKB.SetValues(gc.TotalCommittedMemoryKB, 0);

                    m_StatisticsService?.SendMessage(m_GcMessage, false);
                }
            }
            catch (Exception exc)
            {
                if (throwException)
                {
                    throw;
                }
                return exc;
            }

            return null;
        }
    }
}
