/*
 * Carries server memory, disk, log-queue, file and variable counts as public mutable fields, with
 * no logic or checks of its own.
 */
using RALROVO.Core.Collections;

namespace RALROVO.Db.Server.Shared
{
    public class DbStats
    {
        public long UsedPhysicalMemory;
        public long PermFilesAvailableDiskSpace;
        public int BackgroundTaskCount;
        /// <summary>
        /// Log0 and Log1 each have a queue size and a value count, kept as separate fields.
        /// </summary>
        public long Log0_QueueSize;
        public long Log1_QueueSize;
        public long Log0_MemLogValueCount;
        public long Log1_MemLogValueCount;
        public int PermFilesTotalCount;
        public long PermFilesAllocatedDiskSpace;
        public long PermFilesUsedDiskSpace;
        public long PermFilesValuesTotal;
        public long PermFilesValuesUncompressed;
        public int VariableCount;

        /// <summary>
        /// The empty constructor leaves every field at zero, so callers must set each value
        /// themselves.
        /// </summary>
        public DbStats()
        {

        }
    }

}
