/*
 * Command that upgrades all installed groups of an Upgrade context. It is enabled only when at
 * least one group is installed and none has errors. Execute sets every group's action to Upgrade
 * and then calls StartUpgrade.
 */
using System;
using System.Linq;
using System.Windows.Input;
using WpfSetup.Model;


namespace WpfSetup.Commands
{
    public class StartUpgradeCommand : ICommand
    {
        private Upgrade _UpgradeContext;

        public StartUpgradeCommand(Upgrade installationBase)
        {
            this._UpgradeContext = installationBase;
        }
        public bool CanExecute(object parameter)
        {
            // An empty group list disables the command, because Count > 0 fails before Any is
            // checked.
            bool canUpgrade = _UpgradeContext.InstalledGroups.Count > 0 && !_UpgradeContext.InstalledGroups.Any(g => g.HasErrors);
            return canUpgrade;
        }

        public void Execute(object parameter)
        {
            foreach(var item in _UpgradeContext.InstalledGroups)
            {
                item.InstallationAction = InstallationAction.Upgrade;
            }
            _UpgradeContext.StartUpgrade();
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
