/*
 * Limits DataGrid row copying to the cell in the grid's current column and drops every other cell
 * from the clipboard row content.
 */
using System.Windows;
using System.Windows.Controls;
using RALROVO.SharkPLC.IDE.Views;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    /// <summary>
    /// Interaction logic for DetectMbusMeter.Found.xaml
    /// </summary>
    public partial class DetectMbusMeterFound : ResourceDictionary
    {
        private void DataGrid_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid == null) { return; }
            var column = grid.CurrentColumn;
            if (column == null) { return; }
            // The loop walks backwards so that RemoveAt does not shift cells it has not visited
            // yet. A sender that is not a grid, or a grid with no current column, leaves the
            // content unchanged.
            for (int i = e.ClipboardRowContent.Count - 1; i >= 0; i--)
            {
                if (e.ClipboardRowContent[i].Column != column)
                {
                    e.ClipboardRowContent.RemoveAt(i);
                }
            }
        }
    }
}
