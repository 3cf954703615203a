/*
 * Lets a mouse click on a panel toggle the CheckBox stored in that panel's Tag.
 */
using System.Windows;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public partial class ExportItemDialog:ResourceDictionary
    {
        #region Handlers Declarations
		
        private void SwitchTaggedCheckBox(object sender, MouseButtonEventArgs e)
        {
            var stackPanel = sender as FrameworkElement;
            if(stackPanel != null)
            {
                var checkBox = stackPanel.Tag as System.Windows.Controls.CheckBox;
                if(checkBox != null)
                {
                    // IsChecked is a nullable bool, so true and false swap while an indeterminate
                    // null stays null.
                    checkBox.IsChecked = !checkBox.IsChecked;
                }
            }
        }

        #endregion
    }
}
