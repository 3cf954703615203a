/*
 * Records the clicked button's CommandParameter as the chosen action on the view-model dialog,
 * then runs the Ok command if allowed.
 */
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public partial class RetrieveVariablesDialog
    {
        private void SetResultButtons_Click( object sender, RoutedEventArgs args )
        {
            if( !(sender is Button button) )
                return;

            if( !(button.DataContext is RALROVO.SharkPLC.IDE.Views.Dialog.RetrieveVariablesDialog dialog) )
                return;

            // CommandParameter must hold a RetrieveVariablesDialogAction, or this cast throws.
            dialog.SetResult( (RetrieveVariablesDialogAction)button.CommandParameter );
            if( BaseCommands.Ok.CanExecute( null, args.Source as IInputElement ) )
                BaseCommands.Ok.Execute( null, args.Source as IInputElement );
        }
    }
}
