using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    /// <summary>
    /// Interaktionslogik für ReAssignHmiTemplateDialog.xaml
    /// </summary>
    public partial class ReAssignHmiTemplateDialog : ResourceDictionary
    {

        /// <summary>
        /// drop down automatically when key is pressed down (during COMBOBOX focus).
        /// It is good and comfortable when user uses keyboard.
        /// </summary>
        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            var comboBox = sender as ComboBox;

            // A sender that is not a ComboBox gives null and is ignored; a list that is already
            // open is left alone.
            if (comboBox != null && !comboBox.IsDropDownOpen)
            {
                comboBox.IsDropDownOpen = true;
            }
        }
    }
}
