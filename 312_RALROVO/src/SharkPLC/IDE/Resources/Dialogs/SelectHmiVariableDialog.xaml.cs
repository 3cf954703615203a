/*
 * Code-behind for the variable selection dialog's resource dictionary. GetCell finds a data grid
 * cell even when its container has not been generated yet, using RefreshGenerator as a fallback.
 * dg_Loaded wires double-click and key handlers that run the Ok command or expand and collapse
 * items, and unwires them when the grid unloads.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.Controls.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
  /// <summary>Partial definition of select variable dialog.</summary>
  public partial class SelectHmiVariableDialog : ResourceDictionary
  {
    /// <summary>
    /// Regenerates and prepares the cell containers of a cells presenter.
    /// </summary>
    /// <param name="presenter">Cells presenter.</param>
    public static void RefreshGenerator(DataGridCellsPresenter presenter)
    {
      ItemCollection items = presenter.Items;
      IItemContainerGenerator itemContainerGenerator = presenter.ItemContainerGenerator;
      // Generation restarts at item 0 and moves forward, so each item's container is generated and
      // prepared in order; disposing the using block ends the generator session.
      GeneratorPosition positionFromIndex = itemContainerGenerator.GeneratorPositionFromIndex(0);
      using (itemContainerGenerator.StartAt(positionFromIndex, GeneratorDirection.Forward))
      {
        for (int index = 0; index < presenter.Items.Count; ++index)
        {
          // Only results that are UIElements are prepared; anything else is skipped.
          if (itemContainerGenerator.GenerateNext() is UIElement element)
            itemContainerGenerator.PrepareItemContainer((DependencyObject) element);
        }
      }
    }

    /// <summary>
    /// Retrieve the cell container for the the column in a row of the data grid control
    /// </summary>
    /// <param name="dataGrid">Data grid.</param>
    /// <param name="rowContainer">Row container.</param>
    /// <param name="column">Column index.</param>
    /// <returns>Cell container or null if it could not be retrieved.</returns>
    public static DataGridCell GetCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
    {
      if (rowContainer != null)
      {
        DataGridCellsPresenter presenter = VisualTreeHelpers.GetFirstChild<DataGridCellsPresenter>((DependencyObject) rowContainer);
        // A row whose template has not been applied has no presenter in its visual tree yet, so
        // the template is applied and the search repeated.
        if (presenter == null)
        {
          rowContainer.ApplyTemplate();
          presenter = VisualTreeHelpers.GetFirstChild<DataGridCellsPresenter>((DependencyObject) rowContainer);
        }
        if (presenter != null)
        {
          // A column with no container yet is handled by laying out the row, scrolling that column
          // into view and rerunning the generator before asking again; the result can still be
          // null.
          if (!(presenter.ItemContainerGenerator.ContainerFromIndex(column) is DataGridCell cell))
          {
            rowContainer.ApplyTemplate();
            rowContainer.UpdateLayout();
            dataGrid.ScrollIntoView((object) rowContainer, dataGrid.Columns[column]);
            SelectHmiVariableDialog.RefreshGenerator(presenter);
            cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
          }
          return cell;
        }
      }
      // A null row, or a row without a cells presenter, yields no cell.
      return (DataGridCell) null;
    }

    private void dg_Loaded(object sender, RoutedEventArgs e)
    {
      TweakedDataGrid dataGrid = sender as TweakedDataGrid;
      if (dataGrid == null)
        return;
      // Detaching here means the handlers below are added on the first Loaded only.
      dataGrid.Loaded -= new RoutedEventHandler(dg_Loaded);
      MouseButtonEventHandler mouseButtonEventHandler = (MouseButtonEventHandler) ((source, args) =>
      {
        // Double-clicks act only when they start inside a row, so clicks on headers or empty space
        // do nothing.
        if (VisualTreeHelpers.FindVisualParent<DataGridRow>(args.OriginalSource as UIElement) != null && BaseCommands.Ok.CanExecute((object) null, args.Source as IInputElement))
          BaseCommands.Ok.Execute((object) null, args.Source as IInputElement);
      });
      KeyEventHandler keyEventHandler = (KeyEventHandler) ((source, args) =>
      {
        if (args.Key == Key.Return && BaseCommands.Ok.CanExecute((object) null, args.Source as IInputElement))
          BaseCommands.Ok.Execute((object) null, args.Source as IInputElement);
        // Left and Right act only on a selected IExpandable item that is expandable; Handled is
        // set when the state changes, so the key is not processed further.
        if (args.Key != Key.Right && args.Key != Key.Left || !(args.Source is DataGrid grid) || !(grid.SelectedItem is IExpandable selectedItem) || !selectedItem.IsExpandable)
          return;
        if (args.Key == Key.Right && !selectedItem.IsExpanded)
        {
          selectedItem.IsExpanded = true;
          args.Handled = true;
        }
        if (args.Key != Key.Left || !selectedItem.IsExpanded)
          return;
        selectedItem.IsExpanded = false;
        args.Handled = true;
      });
      // Set to null first so the lambda can refer to itself and remove its own Unloaded
      // subscription along with the other two handlers.
      RoutedEventHandler secondHandler = (RoutedEventHandler) null;
      secondHandler = (RoutedEventHandler) ((source, args) =>
      {
        if (!(source is TweakedDataGrid tweakedDataGrid))
          return;
        tweakedDataGrid.Unloaded -= secondHandler;
        tweakedDataGrid.MouseDoubleClick -= mouseButtonEventHandler;
        tweakedDataGrid.PreviewKeyDown -= keyEventHandler;
      });
      dataGrid.MouseDoubleClick += mouseButtonEventHandler;
      dataGrid.PreviewKeyDown += keyEventHandler;
      dataGrid.Unloaded += secondHandler;
    }
  }
}
