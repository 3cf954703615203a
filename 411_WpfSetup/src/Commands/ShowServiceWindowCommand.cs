using System;
using System.Windows.Input;
using WpfSetup.View.Application;

namespace WpfSetup.Commands
{
    /// <summary>Opens the service window of a job's products (their Windows services and logs) once the job may be left.</summary>
    public class ShowServiceWindowCommand : ICommand
    {
        private readonly ActionCollector _Context;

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

        public void Execute(object parameter)
        {
            new ServiceWindow { DataContext = _Context }.Show();
        }
    }
}
