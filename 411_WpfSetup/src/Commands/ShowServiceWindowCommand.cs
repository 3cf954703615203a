using System;
using System.Windows.Input;

namespace WpfSetup.Commands
{
    /// <summary>Opens the service tools (the backup window) from a job's window once the job may be left.</summary>
    public class ShowServiceWindowCommand : ICommand
    {
        private readonly ActionCollector _Context;
        private readonly ShowBackupWindowCommand _ShowBackupWindowCommand = new ShowBackupWindowCommand(null);

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public ShowServiceWindowCommand(ActionCollector context)
        {
            _Context = context;
        }

        public bool CanExecute(object parameter) => _Context.CanExit;

        public void Execute(object parameter) => _ShowBackupWindowCommand.Execute(parameter);
    }
}
