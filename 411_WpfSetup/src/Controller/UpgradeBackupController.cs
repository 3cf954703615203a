using System;
using System.IO;

namespace WpfSetup.Controller
{
    /// <summary>
    /// Controller na záloghu súborov pri update.
    /// </summary>
    [Obsolete]
    public static class UpgradeBackupController
    {
        /// <summary>
        /// Názov adresára pri update.
        /// </summary>
        public static readonly string BackupBaseDirectoryName = "_UpgradeBackup";
        
        /// <summary>
        /// Zálohuje konfiguračné súbory produktov s ktorými manipuluje používateľ alebo súbory s ktorými pracuje pri spustení.
        /// </summary>
        /// <param name="workingPath"></param>
        public static bool BackupConfigFile(string productName, string configName, string baseDirectory, string workingPath)
        {
            try
            {
                // Logs the backup start before any directory is created, so a log entry does not
                // mean the backup exists.
                LogController.Action(LogController.BackupActionName, productName);
                
                //založenie zálohy package root
                DirectoryInfo packagesDirectoryInfo = Directory.CreateDirectory(Path.Combine(baseDirectory, UpgradeBackupController.BackupBaseDirectoryName));

                //založenie zálohy aktuálneho produktu
                DirectoryInfo productDirectoryInfo = Directory.CreateDirectory(Path.Combine(packagesDirectoryInfo.FullName, productName));

                //záloha config súboru produktu
                File.Copy(Path.Combine(workingPath, configName),
                    Path.Combine(productDirectoryInfo.FullName, configName), true);

                return true;
            }
            catch (Exception exc)
            {
                LogController.Error(string.Format("{0} ({1})", LogController.BackupActionName, productName), exc);
                return false;
            }
        }
    }
}
