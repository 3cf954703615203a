/*
 * Carries a project's total file count and total file size.
 */
# nullable enable
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public class GetProjectFilesStatsResult
    {
        public long TotalFileCount;
        public long TotalFileSize;
    }
}
