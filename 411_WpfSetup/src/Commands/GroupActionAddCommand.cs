/*
 * Toggles a whole product group in or out of the install plan. It is enabled only while no product
 * in the group is installed, and each execution flips the group between Add and None, keeping
 * IsSelected in step with the action.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Linq;
    using System.Windows.Input;
    using WpfSetup.Model;

    public class GroupActionAddCommand : ICommand
    {

        private readonly InstallProductGroup _installProductGroup;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }


        public GroupActionAddCommand(InstallProductGroup productGroup)
        {
            this._installProductGroup = productGroup;
        }


        public bool CanExecute(object parameter)
        {
            // All() returns true for an empty Products list, so a group with no products stays
            // enabled.
            return _installProductGroup.Products.All(p => p.IsProductInstalled() == InstallationState.NotInstalled);
        }

        public void Execute(object parameter)
        {
            // A group whose action is anything other than Add or None, such as Remove, is left
            // unchanged.
            if (_installProductGroup.InstallationAction == InstallationAction.Add)
            {
                _installProductGroup.InstallationAction = InstallationAction.None;
                _installProductGroup.IsSelected = false;
            }
            else if (_installProductGroup.InstallationAction == InstallationAction.None)
            {
                _installProductGroup.InstallationAction = InstallationAction.Add;
                _installProductGroup.IsSelected = true;
            }
        }
    }
}
