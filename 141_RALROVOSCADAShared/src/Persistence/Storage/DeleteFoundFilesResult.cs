/*
 * Carries a deletion count and renders it as a short log string.
 */
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct DeleteFoundFilesResult
    {
        public int DeletedCount;

        public string ToStringLog()
        {
            return $"DeletedCount: {DeletedCount}";
        }
    }
}
