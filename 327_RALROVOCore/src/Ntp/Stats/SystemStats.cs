/*
 * Declares plain structs for memory, GC, CPU and disk figures, with units given in the field
 * names, and an interface whose methods fill structs the caller passes by ref. Only the disk
 * method returns a bool.
 */
using System.Runtime;
using RALROVO.Core.Ntp.Interfaces;

namespace RALROVO.Core.Ntp.Stats
{
  public struct CpuInfo
  {
    public double CpuLoadSinceLastCall;
  }

  public struct DiskInfo
  {
    public long AvailableFreeSpaceMB;
  }

  public struct GcInfo
  {
    public long HeapSizeKB;
    public double PauseTimePercentage;
    public long PinnedObjectsCount;
    public long FinalizationPendingCount;
    public long FragmentedMemoryKB;
    public long TotalAvailableMemoryKB;
    public long TotalCommittedMemoryKB;
  }

  public interface ISystemStats
  {
    void FillMemoryInfo(ref MemoryInfo memoryInfo);
    void FillGcInfo(ref GcInfo gcInfo, int decimals);
    void FillCpuInfo(ref CpuInfo cpuInfo, int decimals);
    bool FillDiskInfo(string diskName, ref DiskInfo diskInfo);
  }

  public struct MemoryInfo
  {
    public long WorkingSetKB;
    public long PeakWorkingSetKB;
    public long PrivateMemoryKB;
  }  
}
