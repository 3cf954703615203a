/*
 * Code-behind for a resource dictionary whose one mouse handler toggles a CheckBox that another
 * element holds in its Tag. This makes that element act as a click target for the box.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    /// <summary>
    /// Interaction logic for ExportModbusTableDialog.xaml
    /// </summary>
    public partial class ExportModbusTableDialog : ResourceDictionary
    {
        void SwitchTaggedCheckBox(object sender, MouseButtonEventArgs e)
        {
            var senderFE = sender as FrameworkElement;
            if (senderFE != null)
            {
                var cb = senderFE.Tag as CheckBox;
                if (cb != null)
                {
                    // IsChecked is a nullable bool, so negation flips true and false but leaves
                    // null as null.
                    cb.IsChecked = !cb.IsChecked;
                }
            }
        }
    }
}
