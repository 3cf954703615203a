/*
 * Records when the server's main schema version is newer than the client's. CheckSchemaVersion
 * sets HigherServerSchemaVersion only in that case, and logging adds it only when it has a value.
 */
namespace RALROVO.StructuredStorage.Shared
{
    public class BaseOutput: RALROVO.Core.Logging.ILogScopeItems
    {
        public uint? HigherServerSchemaVersion;

        #region Logging
        public virtual void AddLogScopeItems(RALROVO.Core.Logging.LogScopeLevel level, RALROVO.Core.Logging.LogScopeItems logItems)
        {
            if (this.HigherServerSchemaVersion.HasValue)
                logItems.Add("HiVersion", this.HigherServerSchemaVersion);
        }
        #endregion

        public void CheckSchemaVersion(uint serverMainVersion, uint clientMainVersion)
        {
            // An equal or lower server version leaves the field as it was, e.g. server 3 with
            // client 3 keeps it null.
            if (serverMainVersion > clientMainVersion)
                HigherServerSchemaVersion = serverMainVersion;
        }
    }
}
