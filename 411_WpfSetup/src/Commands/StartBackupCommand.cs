/*
 * A command that starts the backup of the model's products. It is enabled only while that product
 * list is not empty, and it is re-checked on RequerySuggested.
 */
using System;
using System.Linq;
using System.Windows.Input;

namespace WpfSetup.Commands
{
    public class StartBackupCommand : ICommand
    {
        private readonly Backup _BackupContext;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public StartBackupCommand(Backup backup)
        {
            _BackupContext = backup;
        }

        /// <summary>
        /// The list is fixed when Backup is constructed, so this becomes true or false once and
        /// stays that way.
        /// </summary>
        public bool CanExecute(object parameter) => _BackupContext.Products.Any();

        public void Execute(object parameter)
        {
            // The backup runs synchronously inside Execute, so the caller waits until every
            // product is done.
            LogController.Info("Backup command started");
            _BackupContext.StartBackup();
        }
    }
}
