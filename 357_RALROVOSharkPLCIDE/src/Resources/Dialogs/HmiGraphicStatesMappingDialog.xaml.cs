/*
 * Code-behind for the graphic-state mapping dialog's resource dictionary. It offers hotkey strings
 * for the add, remove, move up and move down actions as static fields. Its private handlers pass
 * text selection, keyboard focus, first-item selection and value-box focus events on to the shared
 * CommonDialogMethods helpers.
 */
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public class HmiGraphicStatesMappingDialog : ResourceDictionary
    {
        /// <summary>
        /// These strings are computed once, when the type is initialized, so key bindings changed
        /// later are not reflected in them.
        /// </summary>
        public static readonly string AddButtonHotkey = CommonDialogMethods.GetHotKey(StateMappingsDialogCommands.AddKeyBindings);
        public static readonly string RemoveButtonHotkey = CommonDialogMethods.GetHotKey(StateMappingsDialogCommands.RemoveKeyBindings);
        public static readonly string MoveUpButtonHotkey = CommonDialogMethods.GetHotKey(StateMappingsDialogCommands.MoveUpKeyBindings);
        public static readonly string MoveDownButtonHotkey = CommonDialogMethods.GetHotKey(StateMappingsDialogCommands.MoveDownKeyBindings);

        private void SelectAllText(object sender, RoutedEventArgs e) => CommonDialogMethods.SelectAllText(sender, e);

        private void SetKeyboardFocus(object sender, RoutedEventArgs e) => CommonDialogMethods.SetKeyboardFocus(sender, e);

        private void SelectFirstItem(object sender, RoutedEventArgs e) => CommonDialogMethods.SelectFirstItem(sender, e);

        /// <summary>
        /// Passes the value text box name for the helper to look it up by; nameof keeps the string
        /// in step with the MappingsListView member.
        /// </summary>
        private void FocusValueTextBox(object sender, SelectionChangedEventArgs e) => CommonDialogMethods.FocusValueTextBox(sender, e, nameof(MappingsListView.ValueTextBox));
    }
}
