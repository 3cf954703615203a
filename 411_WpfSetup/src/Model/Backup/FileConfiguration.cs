namespace WpfSetup.Model.Backup
{
    /// <summary>
    /// A product's configuration file: its name and the subfolder (of the product's installation
    /// folder, and of its backup folder) it lies in; empty for the installation folder itself.
    /// </summary>
    public class FileConfiguration
    {
        public string FileName { get; }

        public string BackupFolderSufix { get; }

        public FileConfiguration(string fileName, string backupFolderSufix)
        {
            FileName = fileName;
            BackupFolderSufix = backupFolderSufix ?? string.Empty;
        }
    }
}
