/*
 * A command that is always enabled and shuts the WPF application down. Its CanExecuteChanged is
 * forwarded to CommandManager.RequerySuggested.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WpfSetup.Commands
{
    public class ApplicationExitCommand : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => Application.Current.Shutdown();
    }
}
