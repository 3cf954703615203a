using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Resources.AddressViewEditor
{
  public partial class AddressViewEditor_DataBlocksView : ResourceDictionary
  {
    #region Event Handlers
    /// <summary>
    /// Set by InitializingNewItem and cleared by the next BeginningEdit, linking the two events for
    /// one new row.
    /// </summary>
    private bool m_InitializingNewItem = false;

    /// <summary>
    /// Handler for the event that creates a new item in the
    /// table of parameters associated with the data blocks.
    /// </summary>
    /// <param name="sender">DataGrid sender.</param>
    /// <param name="e">InitializingNewItemEvent.</param>
    private void TweakedDataGrid_InitializingNewItem(object sender, InitializingNewItemEventArgs e)
    {
      m_InitializingNewItem = true;
    }
    /// <summary>
    /// Handler for the event that opens a new item in the
    /// table of parameters associated with the data blocks.
    /// </summary>
    /// <param name="sender">DataGrid sender.</param>
    /// <param name="e">DataGridBeginningEditEventArgs.</param>
    private void TweakedDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
      if (m_InitializingNewItem)
      { // Hack to make first click on scaling factor enter edit mode
        (sender as DataGrid).CommitEdit(DataGridEditingUnit.Row, true);
        m_InitializingNewItem = false;
      }
    }

    /// <summary>
    /// Handler for the event that indicates a selection or selection
    /// change from the table of parameters associated with the data blocks.
    /// </summary>
    /// <param name="sender">DataGrid sender.</param>
    /// <param name="e">SelectionChangedEventArgs.</param>
    private void TweakedDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var grid = sender as TweakedDataGrid;
      if (grid != null)
      {
        // Only a pure removal that leaves the placeholder row selected is repaired; changes that
        // add items are left alone.
        if (e.RemovedItems.Count > 0 && e.AddedItems.Count == 0 && grid.SelectedItem == CollectionView.NewItemPlaceholder)
        { // Guard against unwanted deselection of NewItemPlaceholder row
          object savedRow = grid.SelectedItem;
          // Resetting to null and back raises a fresh selection, so the placeholder row stays
          // shown as selected.
          grid.SelectedItem = null;
          grid.SelectedItem = savedRow;
        }
      }
    }
    #endregion
  }
}
