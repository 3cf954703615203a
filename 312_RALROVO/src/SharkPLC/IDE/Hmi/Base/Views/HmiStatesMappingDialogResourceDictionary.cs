/*
 * Code-behind for the mapping dialog's WPF resource dictionary. It exposes hotkey display strings
 * built from the Add, Remove, Move Up and Move Down key bindings, plus event handlers that
 * delegate to shared dialog helpers.
 */
using RALROVO.Controls.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    // Code Behind
    public partial class HmiStatesMappingDialogResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// AddButtonHotkey
        /// </summary>
        public static readonly string AddButtonHotkey = CommonDialogMethods.GetHotKey(IDE.Definitions.Commands.StatesMappingDialogCommands.AddKeyBindings);

        /// <summary>
        /// RemoveButtonHotkey
        /// </summary>
        public static readonly string RemoveButtonHotkey = CommonDialogMethods.GetHotKey(IDE.Definitions.Commands.StatesMappingDialogCommands.RemoveKeyBindings);

        /// <summary>
        /// MoveUpButtonHotkey
        /// </summary>
        public static readonly string MoveUpButtonHotkey = CommonDialogMethods.GetHotKey(IDE.Definitions.Commands.StatesMappingDialogCommands.MoveUpKeyBindings);

        /// <summary>
        /// MoveDownButtonHotkey
        /// </summary>
        public static readonly string MoveDownButtonHotkey = CommonDialogMethods.GetHotKey(IDE.Definitions.Commands.StatesMappingDialogCommands.MoveDownKeyBindings);

		/// <summary>
		/// Each handler passes its sender and event arguments unchanged to the shared helper, so
		/// behaviour changes belong in the helper.
		/// </summary>
		public void SelectAllText(object sender, RoutedEventArgs e)
		{
			CommonDialogMethods.SelectAllText(sender, e);
		}

		public void SetKeyboardFocus(object sender, RoutedEventArgs e)
		{
			CommonDialogMethods.SetKeyboardFocus(sender, e);
		}

		public void SelectFirstItem(object sender, RoutedEventArgs e)
		{
			CommonDialogMethods.SelectFirstItem(sender, e);
		}

		public void FocusValueTextBox(object sender, SelectionChangedEventArgs e)
		{
			// The element name "ValueTextBox" is passed to the helper together with the selection
			// event.
			CommonDialogMethods.FocusValueTextBox(sender, e, "ValueTextBox");
		}
	}
}
