/*
 * Code-behind for a resource dictionary whose event handler selects the first row of a data grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public partial class GaugeSegmentsDialog : ResourceDictionary
    {
        public void SelectFirstItem(object sender, RoutedEventArgs e)
        {
            var g = sender as DataGrid;
            if (g is null)
                return;

            // Clearing to -1 first means setting 0 always raises a selection change. An empty grid
            // keeps no selection.
            if (g.SelectedIndex != -1)
                g.SelectedIndex = -1;
            if (g.Items.Count > 0)
                g.SelectedIndex = 0;
        }
    }
}
