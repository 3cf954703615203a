using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs;

/// <summary>
/// Inteaction logic for the analog button dialog
/// </summary>
public partial class AnalogButtonsDialog : ResourceDictionary
{
	/// <summary>
	/// Marks all text in a textbox as selected
	/// </summary>
	public void SelectAllText(object sender, RoutedEventArgs e)
	{
		CommonDialogMethods.SelectAllText(sender, e);
	}

	/// <summary>
	/// Adjust the focus
	/// </summary>
	public void SetKeyboardFocus(object sender, RoutedEventArgs e)
	{
		if (sender is not FrameworkElement fwe)
			return;

		if (!fwe.IsKeyboardFocused)
		{
			// Focus is moved only if the element does not already have it.
			Keyboard.Focus(fwe);
		}

		// e can be null when this is called directly, as FocusValueTextBox does.
		if (e != null) e.Handled = true;
	}

	/// <summary>
	/// Selects the first item of the data grid
	/// </summary>
	public void SelectFirstItem(object sender, RoutedEventArgs e)
	{
		// Inital selection of the HMI Template element
		if (sender is not DataGrid dataGrid)
			return;

		// Cleared first so that setting index 0 is a real change even when row 0 was already
		// selected, and selection handlers run again.
		if (dataGrid.SelectedIndex != -1)
			dataGrid.SelectedIndex = -1;

		// An empty grid is left with no selection.
		if (dataGrid.Items.Count > 0)
			dataGrid.SelectedIndex = 0;
	}

	/// <summary>
	/// Adjust the focus
	/// </summary>
	public void FocusValueTextBox(object sender, SelectionChangedEventArgs e)
	{
		// Improvement of the Data Grids (Copy/Paste, Fill Down/Right)
		if (sender is not DataGrid grid)
			return;

		// With several rows selected, focus stays on the grid so multi-row actions act on the grid
		// rather than one value editor.
		if (grid.SelectedItems.Count > 1)
		{
			Keyboard.Focus(grid);

			e.Handled = true;
			return;
		}

		// Adjust the focus directly on the content control
		if (grid.Parent is not Grid parent)
			return;

		// The editor is expected as a ContentControl sibling of the grid in the same parent Grid;
		// the first one found is used.
		ContentControl? editor = parent.Children.OfType<ContentControl>().FirstOrDefault();
		TextBox? editorText = editor?.GetFirstChildByName<TextBox?>("ValueTextBox");

		if (editorText != null)
		{
			if (editorText.IsVisible && editorText.IsEnabled)
				SetKeyboardFocus(editorText, null!);

			// Marked handled even when the text box is hidden or disabled and focus does not move.
			e.Handled = true;
		}
	}
}
