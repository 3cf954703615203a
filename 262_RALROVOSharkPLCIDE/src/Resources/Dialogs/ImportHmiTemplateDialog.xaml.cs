/*
 * Resource-dictionary code-behind in which a key press in the sender ComboBox opens its drop-down
 * list.
 */
namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using RALROVO.ApplicationModel.Definitions.Commands;

    public class ImportHmiTemplateDialog : ResourceDictionary
    {
        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            (sender as ComboBox).IsDropDownOpen = true;
        }
    }
}
