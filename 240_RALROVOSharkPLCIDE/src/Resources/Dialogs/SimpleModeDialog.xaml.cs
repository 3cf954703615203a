/*
 * Code-behind for the mode dialog: a radio button that receives focus also becomes checked.
 */
using System.Windows;
using controls = System.Windows.Controls;


namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public partial class SimpleModeDialog
    {
        private void RadioButton_GotFocus(object sender, RoutedEventArgs e)
        {
            var control = sender as controls.RadioButton;
            // Senders that are not RadioButtons are ignored.
            if(control != null)
            {
                control.IsChecked = true;
            }
        }
    }
}
