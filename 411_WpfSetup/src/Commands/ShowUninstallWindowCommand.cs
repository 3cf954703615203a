/*
 * Replaces the current window with a new UninstallWindow. The window given as data context is
 * hidden rather than closed, and the splash screen is shown before the new window is built.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Windows.Input;
    using WpfSetup.Controller;
    using WpfSetup.Helpers;
    using WpfSetup.Model;
    using WpfSetup.View.Application;

    public class ShowUninstallWindowCommand: ICommand
    {

        private readonly object _dataContext;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }


        public ShowUninstallWindowCommand(object dataContext)
        {
            _dataContext = dataContext;
        }


        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A data context that is not a Window, including null, skips the hide step, and the
            // new window still opens.
            if (_dataContext is System.Windows.Window)
                (_dataContext as System.Windows.Window).Hide();

            App.ShowSplashScreen();
            var window = new UninstallWindow();
            window.Show();
        }
    }
}
