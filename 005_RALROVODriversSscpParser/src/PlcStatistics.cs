using System;

namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public class PlcStatisticsTorsaRix
    {
        /// <summary>
        /// 
        /// </summary>
        public TcpClientStatus Status;

        /// <summary>
        /// 
        /// </summary>
        public uint RecordsSaved;

        /// <summary>
        /// 
        /// </summary>
        public DateTime LastSaveTime;

        /// <summary>
        /// 
        /// </summary>
        public DateTime LastRequestTime;
    }

    /// <summary>
    /// 
    /// </summary>
    public class PlcStatisticsProxy
    {
        /// <summary>
        /// 
        /// </summary>
        public TcpClientStatus Status;

        /// <summary>
        /// 
        /// </summary>
        public string ProxyId;
        /// <summary>
        /// 
        /// </summary>
        public byte SlotsTotal;

        /// <summary>
        /// 
        /// </summary>
        public byte SlotsFree;
    }

    /// <summary>
    /// 
    /// </summary>
    public class PlcStatistics
    {
        /// <summary>
        /// 
        /// </summary>
        public static readonly PlcStatistics Empty = new PlcStatistics();
        
        /// <summary>
        /// 
        /// </summary>
        public int Version;

        /// <summary>
        /// 
        /// </summary>
        public byte NormalTaskCount;

        /// <summary>
        /// 
        /// </summary>
        public byte MaxTaskId;

        /// <summary>
        /// 
        /// </summary>
        public EvaluatorState EvalState;

        /// <summary>
        /// 
        /// </summary>
        public RunMode RunMode;

        /// <summary>
        /// 
        /// </summary>
        public TimeSpan Uptime;

        /// <summary>
        /// 
        /// </summary>
        public UInt64 RunningTasksMask;

        /// <summary>
        /// 
        /// </summary>
        public UInt64 FailedTasksMask;

        /// <summary>
        /// 
        /// </summary>
        public bool ContainsMemoryUsage;

        /// <summary>
        /// 
        /// </summary>
        public UInt16 TotalHeap;

        /// <summary>
        /// 
        /// </summary>
        public UInt16 FreeHeapBeforeLoad;

        /// <summary>
        /// 
        /// </summary>
        public UInt16 FreeHeap;

        /// <summary>
        /// 
        /// </summary>
        public UInt16 TotalCodeSpace;

        /// <summary>
        /// 
        /// </summary>
        public UInt16 FreeCodeSpace;

        /// <summary>
        /// 
        /// </summary>
        public UInt16 RetainSize;

        /// <summary>
        /// 
        /// </summary>
        public UInt16 SectionVmexTotal;

        /// <summary>
        /// 
        /// </summary>
        public UInt16 SectionRtcmTotal;

        /// <summary>
        /// 
        /// </summary>
        public UInt16 SectionOtherTotal;

        /// <summary>
        /// 
        /// </summary>
        public UInt16 AllocatorTotalSize;
        
        /// <summary>
        /// 
        /// </summary>
        public UInt16 AllocatorFreeSpace;

        /// <summary>
        /// 
        /// </summary>
        public PlcStatisticsTorsaRix TorsaRix;

        /// <summary>
        /// 
        /// </summary>
        public PlcStatisticsProxy Proxy;

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only runtime fields are printed. Memory, section, TorsaRix and Proxy data are left
            // out.
            return string.Format("Eval state: {0}, Normal task count:{1}, MaxID:{2}, Uptime: {3}, Running tasks mask: {4}, Failed tasks mask: {5}",
                EvalState, NormalTaskCount, MaxTaskId, Uptime, RunningTasksMask, FailedTasksMask);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public struct TaskStatistics
    {
        /// <summary>
        /// 
        /// </summary>
        public byte TaskId;

        /// <summary>
        /// 
        /// </summary>
        public UInt64 CycleCount;

        /// <summary>
        /// 
        /// </summary>
        public TimeSpan LastCycleDuration;

        /// <summary>
        /// 
        /// </summary>
        public TimeSpan AvgCycleDuration;

        /// <summary>
        /// 
        /// </summary>
        public TimeSpan MinCycleDuration;

        /// <summary>
        /// 
        /// </summary>
        public TimeSpan MaxCycleDuration;

        /// <summary>
        /// 
        /// </summary>
        public bool WaitingForDebugger;

        /// <summary>
        /// 
        /// </summary>
        public uint DebuggerActualUid;

        /// <summary>
        /// 
        /// </summary>
        public uint DebuggerActualOffset;

        /// <summary>
        /// 
        /// </summary>
        public static readonly TaskStatistics Empty = default(TaskStatistics);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Each value goes on its own line, and {1} inserts the platform newline.
            string result =
                string.Format("Task ID: {0}{1}Cycle count: {2}{1}Last cycle: {3}{1}Avg cycle: {4}{1}Min cycle: {5}{1}Max cycle: {6}",
                    TaskId, Environment.NewLine, CycleCount, LastCycleDuration, AvgCycleDuration, MinCycleDuration,
                    MaxCycleDuration);

            // The debugger fields follow as a second block.
            string dbgResult =
                string.Format("Wait for debugger {0}{1}UID: {2}{1}Offset: {3}",
                WaitingForDebugger, Environment.NewLine, DebuggerActualUid, DebuggerActualOffset);

            // In the default instance (Empty), every TimeSpan shows as 00:00:00 and every count as
            // 0.
            return result + Environment.NewLine + dbgResult;
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public struct ChannelEndpointStatistics
    {
        /// <summary>
        /// 
        /// </summary>
        public uint AvgCycle;

        /// <summary>
        /// 
        /// </summary>
        public uint MaxCycle;

        /// <summary>
        /// 
        /// </summary>
        public uint MinCycle;
    }

    /// <summary>
    /// 
    /// </summary>
    public struct ChannelStatistics
    {
        /// <summary>
        /// 
        /// </summary>
        public uint ChannelId;

       /// <summary>
       /// 
       /// </summary>
        public string ChannelName;

        /// <summary>
        /// 
        /// </summary>
        public uint PacketSent;
        /// <summary>
        /// 
        /// </summary>
        public uint PacketReceived;
        /// <summary>
        /// 
        /// </summary>
        public uint PacketWrong;

        /// <summary>
        /// 
        /// </summary>
        public uint BytesSent;
        /// <summary>
        /// 
        /// </summary>
        public uint BytesReceived;

        /// <summary>
        /// 
        /// </summary>
        public ChannelEndpointStatistics[] Endpoints;

        /// <summary>
        /// 
        /// </summary>
        public byte[] PortMonitorData;

        /// <summary>
        /// 
        /// </summary>
        public static readonly ChannelStatistics Empty = default(ChannelStatistics);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only the id is printed. Name, counters and endpoints are left out.
            string result = string.Format("Channel ID: {0}", ChannelId);
            return result;
        }
    }
}
