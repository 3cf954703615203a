/*
 * Opens one of the external links listed by ExternalLinksController, chosen by a string key passed
 * as the command parameter.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Input;
    using WpfSetup.Controller;

    public class OpenLinkCommand : ICommand
    {

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public OpenLinkCommand()
        {

        }

        public bool CanExecute(object parameter)
        {
            // A null or non-string parameter, or a key with no matching entry, disables the
            // command.
            if (parameter is string)
                return ExternalLinksController.Links.Any(l => l.Key == (string)parameter);
            else return false;
        }

        public void Execute(object parameter)
        {
            if (parameter is string)
            {
                if (ExternalLinksController.Links.Any(l => l.Key == (string)parameter))
                {
                    // The link is passed to Process.Start, and if several entries share the key,
                    // the first one is used.
                    Process.Start(ExternalLinksController.Links.First(l => l.Key == (string)parameter).Link);
                }
            }
        }
    }
}
