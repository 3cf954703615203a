/*
 * Contract for backing up a set of file configurations, with the outcome kept in
 * BackupConfigurationResult.
 */
using System.Collections.Generic;
using WpfSetup.Model.Backup;
using WpfSetup.Model.Helpers;

namespace WpfSetup.Model
{
    public interface IConfigurationBackup
    {
        List<FileConfiguration> Configurations { get; }
        OperationResult BackupConfigurationResult { get; set; }
        void BackupConfiguration();
    }
}
