/*
 * Toggles a single product, passed as the command parameter, between being added and not. It is
 * enabled only for an IProduct that GetIsInstalled reports as not installed.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Windows.Input;
    using WpfSetup.Model;

    public class SetProductSingleAddCommand : ICommand
    {

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // A null or non-IProduct parameter disables the command.
            if (parameter is IProduct)
            {
                var par = parameter as IProduct;
                return !par.GetIsInstalled();
            }
            else return false;
        }

        public void Execute(object parameter)
        {
            if (parameter is IProduct)
            {
                var par = parameter as IProduct;

                if ((parameter as IProduct).InstallationAction == InstallationAction.Add)
                {
                    par.InstallationAction = InstallationAction.None;
                    par.Selected = false;
                }
                else
                {
                    // Any action other than Add, including Remove, is replaced by Add, and
                    // Selected is set to match.
                    par.InstallationAction = InstallationAction.Add;
                    par.Selected = true;
                }
            }
        }
    }
}
