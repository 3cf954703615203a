/*
 * Opens the _BACKUP subfolder of the backup context's installation directory in Windows Explorer,
 * and enables the command only while that folder exists.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Input;

    public class OpenBackupFolderCommand : ICommand
    {

        private readonly Backup _backupContext;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public OpenBackupFolderCommand(Backup _backupContext)
        {
            this._backupContext = _backupContext;
        }

        public bool CanExecute(object parameter)
        {
            // WPF re-runs this check through RequerySuggested, so the button follows the folder
            // appearing or disappearing after input or focus changes.
            return Directory.Exists(Path.Combine(_backupContext.InstallationDirectory, "_BACKUP"));
        }

        public void Execute(object parameter)
        {
            // The check is repeated here because the folder can disappear between the last query
            // and the click.
            if (Directory.Exists(Path.Combine(_backupContext.InstallationDirectory, "_BACKUP")))
            {
                var startInfo = new ProcessStartInfo()
                {
                    Arguments = Path.Combine(_backupContext.InstallationDirectory, "_BACKUP"),
                    FileName = "explorer.exe"
                };
                Process.Start(startInfo);
            }
        }
    }
}
