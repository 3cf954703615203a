using System.Windows;
using System.Windows.Controls;

using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs;

/// <summary>
/// Interaction logic for ScadaStateMappingView.xaml
/// </summary>
public partial class ScadaStateMappingView : ResourceDictionary
{
	/// <summary>
	/// Marks all text in a textbox as selected
	/// </summary>
	public void SelectAllText(object sender, RoutedEventArgs e)
	{
		// Uses the shared helper, so this dialog selects text the same way as the other dialogs.
		CommonDialogMethods.SelectAllText(sender, e);
	}
}
