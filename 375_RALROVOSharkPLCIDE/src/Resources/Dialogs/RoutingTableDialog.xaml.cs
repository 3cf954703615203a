/*
 * Holds event handler code for a XAML resource dictionary. SelectFirstItem, attached to a
 * DataGrid, moves the selection to the first row whenever rows exist.
 */
namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.SharkPLC.IDE.View.Dialog.RoutingTableDialog;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Interaction logic for RoutingTableDialog.xaml
    /// </summary>
    public partial class RoutingTableDialog : ResourceDictionary
    {
        public void SelectFirstItem(object sender, RoutedEventArgs e)
        {
            var Grid = sender as DataGrid;
            if (Grid != null)
            {
                // Clearing first makes the later assignment of 0 a real change even when row 0 was
                // already selected, so selection handlers fire again. An empty grid is left with
                // no selection.
                if (Grid.SelectedIndex != -1) 
                    Grid.SelectedIndex = -1;
                if (Grid.Items.Count > 0)
                    Grid.SelectedIndex = 0;
            }
        }
    }
}
