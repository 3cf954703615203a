/*
 * Toggles a whole product group for removal. It is enabled only while every product in the group
 * reports Installed, and each execution flips the group between Remove and None, with IsSelected
 * following the action.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Linq;
    using System.Windows.Input;
    using WpfSetup.Model;

    public class GroupActionRemoveCommand : ICommand
    {

        private readonly InstallProductGroup _installProductGroup;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }


        public GroupActionRemoveCommand(InstallProductGroup productGroup)
        {
            this._installProductGroup = productGroup;
        }


        public bool CanExecute(object parameter)
        {
            // IsProductInstalled runs for every product each time WPF re-queries through
            // RequerySuggested, and an empty group counts as all installed.
            return _installProductGroup.Products.All(p => p.IsProductInstalled() == InstallationState.Installed);
        }

        public void Execute(object parameter)
        {
            if (_installProductGroup.InstallationAction == InstallationAction.Remove)
            {
                _installProductGroup.InstallationAction = InstallationAction.None;
                _installProductGroup.IsSelected = false;
            }
            else if (_installProductGroup.InstallationAction == InstallationAction.None)
            {
                // Reached only from None, so a group already set to Add is not switched to Remove.
                _installProductGroup.InstallationAction = InstallationAction.Remove;
                _installProductGroup.IsSelected = true;
            }
        }
    }
}
