/*
 * Contract for a data storage backup that records its result.
 */
using WpfSetup.Model.Helpers;

namespace WpfSetup.Model
{
    public interface IDataStorageBackup
    {
        OperationResult BackupDataStorageResult { get; set; }

        void BackupDataStorage();
    }
}
