/*
 * Plain struct of memory figures: a length, a load value, and total and available sizes for
 * physical, page-file and virtual memory.
 */
namespace RALROVO.Core.ServerMonitor
{
    public struct MemoryStatusEx
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }
}
