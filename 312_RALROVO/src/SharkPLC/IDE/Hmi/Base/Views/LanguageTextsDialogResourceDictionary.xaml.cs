/*
 * Code-behind for the dialog's resource dictionary. It offers static hotkey text for the add,
 * remove and move buttons, taken from the command key bindings. It also forwards the XAML event
 * handlers to the shared CommonDialogMethods helpers.
 */
using System.Windows;
using System.Windows.Controls;
using RALROVO.SharkPLC.IDE.Definitions.Commands;


namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	/// <summary>
	/// Interacción lógica para LanguageTextsDialog.xaml
	/// </summary>
	public partial class LanguageTextsDialogResourceDictionary
	{

		/// <summary>
		/// Each of these is computed once, when the class is first initialized, so later changes to
		/// the key bindings do not show here.
		/// </summary>
		public static readonly string AddButtonHotkey = CommonDialogMethods.GetHotKey(LanguageTextsDialogCommands.AddKeyBindings);
		public static readonly string RemoveButtonHotkey = CommonDialogMethods.GetHotKey(LanguageTextsDialogCommands.RemoveKeyBindings);
		public static readonly string MoveUpButtonHotkey = CommonDialogMethods.GetHotKey(LanguageTextsDialogCommands.MoveUpKeyBindings);
		public static readonly string MoveDownButtonHotkey = CommonDialogMethods.GetHotKey(LanguageTextsDialogCommands.MoveDownKeyBindings);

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
			// When the selection changes, focus goes to the text box named "LanguageTextBox".
			CommonDialogMethods.FocusValueTextBox(sender, e, "LanguageTextBox");
		}
	}
}
