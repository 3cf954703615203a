/*
 * Toggles a single installed product in or out of removal. CanExecute enables the command only for
 * an IProduct that reports itself installed. Each Execute flips the product between a Remove
 * action with Selected set and no action with Selected cleared.
 */
using System;
using System.Windows;
using System.Windows.Input;
using WpfSetup.Model;

namespace WpfSetup.Commands
{
    public class SetProductSingleRemoveCommand : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            return (parameter is IProduct)
                ? (parameter as IProduct).GetIsInstalled()
                : false;
        }

        public void Execute(object parameter)
        {
            if (parameter is IProduct)
            {
                var element = parameter as IProduct;
                // A second press undoes the first: Remove goes back to None, while None, Add or
                // Upgrade all become Remove.
                if((parameter as IProduct).InstallationAction == InstallationAction.Remove)
                {
                    element.InstallationAction = InstallationAction.None;
                    element.Selected = false;
                }
                else
                {
                    element.InstallationAction = InstallationAction.Remove;
                    element.Selected = true;
                }
            }
        }
    }
}
