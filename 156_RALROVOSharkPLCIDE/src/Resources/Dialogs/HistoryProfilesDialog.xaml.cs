using System.Windows;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs;

/// <summary>
/// Interaction logic for History Profile Dialog <see cref="RALROVO.SharkPLC.IDE.Views.Dialog.HistoryProfileDialog"/>
/// </summary>
public partial class HistoryProfilesDialog : ResourceDictionary
{
	#region Events

	/// <summary>
	/// Selects the first item of the data grid
	/// </summary>
	public void SelectFirstItem(object? sender, RoutedEventArgs e)
	{
		// Inital selection of the Histroy Profiles Dialog element
		if (sender is not DataGrid dataGrid)
			return;

		// Reset to -1 first so that selecting row 0 again still raises a selection change; an
		// empty grid stays unselected.
		if (dataGrid.SelectedIndex != -1)
			dataGrid.SelectedIndex = -1;

		if (dataGrid.Items.Count > 0)
			dataGrid.SelectedIndex = 0;
	}

	#endregion
}
