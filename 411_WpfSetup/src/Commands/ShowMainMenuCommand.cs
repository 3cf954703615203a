/*
 * A command, enabled only while the context's CanExit is true, that closes every window bound to
 * the given context and shows the main window again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace WpfSetup.Commands
{
    /// <summary>Closes the window of a finished (or not started) job and shows the main menu again.</summary>
    public class ShowMainMenuCommand : ICommand
    {
        private readonly ActionCollector _Context;

        /// <summary>
        /// Hooked to RequerySuggested, so WPF asks CanExecute again when it re-queries commands and
        /// picks up changes to CanExit.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public ShowMainMenuCommand(ActionCollector context)
        {
            _Context = context;
        }

        public bool CanExecute(object parameter) => _Context.CanExit;

        public void Execute(object parameter)
        {
            // The list is materialized first, so Close can remove windows from
            // Application.Current.Windows without disturbing the loop.
            foreach (Window window in Application.Current.Windows.OfType<Window>().Where(w => w.DataContext == _Context).ToList())
                window.Close();
            Application.Current.MainWindow.Show();
        }
    }
}
