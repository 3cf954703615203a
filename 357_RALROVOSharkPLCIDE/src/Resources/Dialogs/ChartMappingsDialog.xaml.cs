/*
 * Keeps a DataGrid's selected row visible by scrolling it into view whenever the selection
 * changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public partial class ChartMappingsDialog : ResourceDictionary
    {
        private void SelectionChanged_ScrollToSelected(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is DataGrid datagrid))
            {
                return;
            }

            var item = datagrid.SelectedItem;

            // Clearing the selection gives a null item, which is skipped.
            if (!(item is null))
            {
                datagrid.ScrollIntoView(item);
            }
        }
    }
}
