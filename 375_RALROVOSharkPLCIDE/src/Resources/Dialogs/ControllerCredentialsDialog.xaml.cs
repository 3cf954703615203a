/*
 * When a PasswordBox in this resource dictionary is initialized with a ControllerCredentialsDialog
 * as its data context, hands that dialog a reference to the box.
 */
using System.Windows.Controls;
using System.Windows;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public partial class ControllerCredentialsDialogCB : ResourceDictionary
    {
        public ControllerCredentialsDialogCB()
        {
        }

        private void PasswordBox_Initialized(object sender, System.EventArgs e)
        {
            if (sender is PasswordBox pb && pb.DataContext is ControllerCredentialsDialog dlg)
                dlg.PasswordBox = pb;
        }
    }
}
