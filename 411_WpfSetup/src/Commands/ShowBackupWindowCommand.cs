/*
 * Hides the window passed as the data context, if it is a Window, and shows one reused
 * BackupWindow bound to a new Backup model on every execution.
 */
using System;
using System.Windows.Input;
using WpfSetup.View.Application;

namespace WpfSetup.Commands
{
    public class ShowBackupWindowCommand : ICommand
    {
        /// <summary>
        /// Created on the first execution and kept, so later executions show the same window with
        /// its DataContext replaced.
        /// </summary>
        private BackupWindow _Instance;
        private object _DataContext;
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public ShowBackupWindowCommand(object dataContext)
        {
            _DataContext = dataContext;

        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (_DataContext is System.Windows.Window)
                (_DataContext as System.Windows.Window).Hide();

            if (_Instance == null)
                _Instance = new BackupWindow();

            _Instance.DataContext = new Backup();
            _Instance.Show();
        }
    }
}
