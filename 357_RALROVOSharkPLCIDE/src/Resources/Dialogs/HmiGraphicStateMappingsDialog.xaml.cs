/*
 * Exposes hotkey labels and event handlers for the state mappings dialog, all delegating to
 * CommonDialogMethods.
 */
using System.Windows;

using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public partial class HmiGraphicStateMappingsDialog : ResourceDictionary
    {
        /// <summary>
        /// Static readonly, so each label is built once from the matching
        /// StateMappingsDialogCommands key bindings when the class initializes.
        /// </summary>
        public static readonly string AddButtonHotkey = CommonDialogMethods.GetHotKey(StateMappingsDialogCommands.AddKeyBindings);
        public static readonly string RemoveButtonHotkey = CommonDialogMethods.GetHotKey(StateMappingsDialogCommands.RemoveKeyBindings);
        public static readonly string MoveUpButtonHotkey = CommonDialogMethods.GetHotKey(StateMappingsDialogCommands.MoveUpKeyBindings);
        public static readonly string MoveDownButtonHotkey = CommonDialogMethods.GetHotKey(StateMappingsDialogCommands.MoveDownKeyBindings);

        private void SelectFirstItem(object sender, RoutedEventArgs e)
        {
            CommonDialogMethods.SelectFirstItem(sender, e);
        }

        private void FocusValueTextBox(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The helper receives ValueTextBox as the name of the text box to focus.
            CommonDialogMethods.FocusValueTextBox(sender, e, "ValueTextBox");
        }
    }
}
