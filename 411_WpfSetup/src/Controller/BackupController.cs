/*
 * Copies files and folders for one product into a shared run folder. The run-folder name is fixed
 * once per process, so every controller created in that run writes under the same timestamped
 * folder. Each copy returns an OperationResult named after the product: a warning if the source is
 * missing, complete on success, or an error carrying the exception message.
 */
using System;
using System.IO;
using WpfSetup.Model;
using WpfSetup.Model.Backup;

namespace WpfSetup.Controller
{
    /// <summary>
    /// Copies a product's configuration files and project folders into
    /// &lt;installation directory&gt;\_BACKUP\&lt;start time of this run&gt;\&lt;product&gt;, the folder the
    /// backup window opens. A missing file or folder gives a warning, a failed copy an error result.
    /// </summary>
    public class BackupController
    {
        public const string BackupFolderName = "_BACKUP";

        /// <summary>
        /// Set once, when the type is first used. Hyphens and an underscore stand in for colons,
        /// which Windows folder names cannot contain.
        /// </summary>
        private static readonly string _RunFolderName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");

        private readonly string _InstallationPath;
        private readonly string _ProductName;

        public string BackupPath { get; }

        public BackupController(string rootInstallationPath, string installationPath, string productName)
        {
            _InstallationPath = installationPath;
            _ProductName = productName;
            // For root R and product P this gives R\_BACKUP\<run>\P, so different products in one
            // run never share a folder.
            BackupPath = Path.Combine(rootInstallationPath, BackupFolderName, _RunFolderName, productName);
        }

        public OperationResult BackupFile(FileConfiguration fileConfiguration)
        {
            // The source is the file under its subfolder of the product's install path. The same
            // subfolder is recreated under BackupPath, so the relative layout is kept.
            string source = Path.Combine(_InstallationPath, fileConfiguration.BackupFolderSufix, fileConfiguration.FileName);
            if (!File.Exists(source))
            {
                LogController.Warning($"Backup ({_ProductName}): {source} not found.");
                return Named(OperationResult.ResultBackupWarning);
            }
            try
            {
                // CreateDirectory builds every missing level and does nothing if the folder
                // already exists. The copy that follows overwrites a file from an earlier attempt
                // in the same run.
                string folder = Directory.CreateDirectory(Path.Combine(BackupPath, fileConfiguration.BackupFolderSufix)).FullName;
                File.Copy(source, Path.Combine(folder, fileConfiguration.FileName), true);
                LogController.Action(LogController.BackupActionName, $"{_ProductName}: {source}");
                return Named(OperationResult.ResultBackupComplete);
            }
            catch (Exception ex)
            {
                LogController.Error($"{LogController.BackupActionName} ({_ProductName})", ex);
                return new OperationResult(_ProductName, false, ex.Message, OperationResultSeverity.Error, ActionStepType.BackupError);
            }
        }

        public OperationResult BackupDirectory(string directory)
        {
            // A missing source is only a warning, so the other backups of the product still run.
            if (!Directory.Exists(directory))
            {
                LogController.Warning($"Backup ({_ProductName}): {directory} not found.");
                return Named(OperationResult.ResultBackupWarning);
            }
            try
            {
                // The trailing separator is trimmed so the folder keeps its name. Without it,
                // GetFileName of a path ending in a backslash would return an empty string and the
                // tree would land directly in BackupPath.
                CopyDirectory(new DirectoryInfo(directory), Path.Combine(BackupPath, Path.GetFileName(directory.TrimEnd('\\', '/'))));
                LogController.Action(LogController.BackupActionName, $"{_ProductName}: {directory}");
                return Named(OperationResult.ResultBackupComplete);
            }
            catch (Exception ex)
            {
                LogController.Error($"{LogController.BackupActionName} ({_ProductName})", ex);
                return new OperationResult(_ProductName, false, ex.Message, OperationResultSeverity.Error, ActionStepType.BackupError);
            }
        }

        /// <summary>
        /// Recursive copy that overwrites existing files. If it fails partway, the files already
        /// copied stay in the target.
        /// </summary>
        private static void CopyDirectory(DirectoryInfo source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(target, file.Name), true);
            foreach (DirectoryInfo child in source.GetDirectories())
                CopyDirectory(child, Path.Combine(target, child.Name));
        }

        private OperationResult Named(OperationResult result)
        {
            // Changes the result object it was given and returns that same object.
            result.OperationName = _ProductName;
            return result;
        }
    }
}
