/*
 * Replaces the current window with a new InstallationWindow. The window given as data context is
 * hidden rather than closed, and then the splash screen is shown before the new window is built.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Windows.Input;
    using WpfSetup.Helpers;
    using WpfSetup.Model;
    using WpfSetup.View.Application;

    public  class ShowInstallationWindowCommand: ICommand
    {

        private readonly object _dataContext;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public ShowInstallationWindowCommand(object dataContext)
        {
            _dataContext = dataContext;
        }


        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (_dataContext is System.Windows.Window)
                (_dataContext as System.Windows.Window).Hide();

            // Called before the constructor so the splash appears ahead of the new window, and
            // each execution builds a separate InstallationWindow.
            App.ShowSplashScreen();
            var window = new InstallationWindow();
            window.Show();
        }
    }
}
