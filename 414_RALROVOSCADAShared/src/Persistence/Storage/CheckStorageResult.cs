/*
 * Readiness flag and message returned by IPersistentStorage.CheckStorageAsync.
 */
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct CheckStorageResult
    {
        public bool IsReady;
        public string Message;
    }
}
