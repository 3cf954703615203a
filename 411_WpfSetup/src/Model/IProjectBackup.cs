/*
 * Contract for backing up a project directory and recording the result.
 */
using WpfSetup.Model.Helpers;

namespace WpfSetup.Model
{
    public interface IProjectBackup
    {
        string ProjectDirectory { get; }
        OperationResult BackupProjectResult { get; set; }
        void BackupProject();
    }
}
