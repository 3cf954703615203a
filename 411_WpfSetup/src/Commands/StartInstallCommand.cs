/*
 * Command that starts installing the selected products of an Installation context. CanExecute
 * allows the run only when at least one product is selected and no selected Add product has
 * errors. Execute logs the start and hands control to the context's ActionExecuted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using WpfSetup.Model;
using WpfSetup.Properties;

namespace WpfSetup.Commands
{
    public class StartInstallCommand : ICommand
    {
        private Installation _InstallationContext = null;

        public StartInstallCommand(Installation setup)
        {
            _InstallationContext = setup;
        }

        public bool CanExecute(object parameter)
        {
            var insttall = _InstallationContext.Products.Where(p => p.IsSelected);

            // Nothing selected disables the command.
            if (insttall.Count() > 0)
            {
                var boolCanInstall = new List<bool>();

                foreach (var product in insttall)
                {
                    if(product.InstallationAction == InstallationAction.Add)
                    {
                        boolCanInstall.Add(!product.HasErrors);
                    }
                    // Removals are always allowed; selected products with any other action add no
                    // entry, so they neither block nor enable the run.
                    if (product.InstallationAction == InstallationAction.Remove)
                    {
                        boolCanInstall.Add(true);
                    }
                }
                // Example: two Add products, one with errors, give [true, false], so the command
                // stays disabled; an empty list returns true.
                return boolCanInstall.All(r=>r);
            }
            else
            {
                return false;
            }
        }

        public void Execute(object parameter)
        {
            LogController.Info("Installation command started");
            _InstallationContext.ActionExecuted();
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
