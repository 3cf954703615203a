/*
 * Resource-dictionary code-behind that makes a double-click on the grid act like the Ok command.
 */
namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;
    using RALROVO.ApplicationModel.Definitions.Commands;

    public class SelectHmiTemplateDialog : ResourceDictionary
    {
        private void dgFilteredElements_Loaded(object sender, RoutedEventArgs e)
        {
            var dgFilteredElements = sender as DataGrid;
            // A sender that is not a DataGrid is ignored.
            if (dgFilteredElements != null)
            {
                dgFilteredElements.MouseDoubleClick += (s, a) =>
                {
                    // The command routes from the clicked element, and Execute runs only when
                    // CanExecute allows it.
                    if (BaseCommands.Ok.CanExecute(null, a.Source as IInputElement))
                        BaseCommands.Ok.Execute(null, a.Source as IInputElement);
                };
            }
        }
    }
}
