/*
 * Command that uninstalls everything the Uninstall context reports as installed. It is always
 * enabled, and Execute marks each installed group for removal before calling StartUninstallAll.
 * That order means every group already carries the Remove action when the uninstall begins.
 */
using System;
using System.Windows.Input;

namespace WpfSetup.Commands
{
    public class StartUninstallCommand : ICommand
    {
        private Uninstall _UninstallContext;


        public StartUninstallCommand(Uninstall setup)
        {
            this._UninstallContext = setup;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            LogController.Info("Uninstallation command started");
            _UninstallContext.InstalledGroups.ForEach(item =>
            {
                item.InstallationAction = Model.InstallationAction.Remove;
            }
            );
            _UninstallContext.StartUninstallAll();
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
