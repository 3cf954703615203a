/*
 * When either grid of the reference dialog loads, it gets a double-click handler that runs the Ok
 * command with the clicked element as target, so double-clicking a project or library acts like
 * pressing Ok.
 */
namespace Resources.Dialogs
{
    using RALROVO.ApplicationModel.Definitions.Commands;
    using System.Windows;
    using System.Windows.Controls;

    public partial class ChooseReferenceDialog : ResourceDictionary
    {
        private void dgProjects_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                dg.MouseDoubleClick += (s, a) =>
                {
                    // Checking CanExecute first means a double-click does nothing while Ok is
                    // unavailable.
                    if (BaseCommands.Ok.CanExecute(null, a.Source as IInputElement))
                    {
                        BaseCommands.Ok.Execute(null, a.Source as IInputElement);
                    }
                };
            }
        }

        private void dgLibraries_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                dg.MouseDoubleClick += (s, a) =>
                {
                    if (BaseCommands.Ok.CanExecute(null, a.Source as IInputElement))
                    {
                        BaseCommands.Ok.Execute(null, a.Source as IInputElement);
                    }
                };
            }
        }
    }

}
