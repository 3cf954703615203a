/*
 * Carries the number of files found and deleted and renders it as a one-line log string.
 */
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct DeleteFilesResult
    {
        public int FoundAndDeletedCount;

        public string ToStringLog()
        {
            return $"DeletedCount: {FoundAndDeletedCount}";
        }
    }
}
