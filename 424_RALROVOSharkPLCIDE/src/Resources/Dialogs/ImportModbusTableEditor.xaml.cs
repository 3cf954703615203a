using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
  // Code-behind for ImportModbusTableEditor.xaml
  public partial class ImportModbusTableEditor : ResourceDictionary
  {
    #region Event Handlers
    /// <summary>
    /// Weak references let the grids reach the text boxes without keeping them alive after the
    /// dialog's visual tree is discarded; a collected target simply means no caret update.
    /// </summary>
    private readonly WeakReference<TextBox> m_TbSingle = new WeakReference<TextBox>(null);
    private readonly WeakReference<TextBox> m_TbType = new WeakReference<TextBox>(null);

    /// <summary>
    /// Associate the event handler with a textbox (single read
    /// table definition) to manage user entries.
    /// </summary>
    /// <param name="sender">TextBox for single table.</param>
    /// <param name="e">Event arguments.</param>
    private void tb_SingleLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
      // Stored before the grid's Loaded handler reads it, so the grid can place the caret in this
      // box; if the grid loads first, the first caret update finds no target.
      this.m_TbSingle.SetTarget(sender as TextBox);
      RegisterTextBoxEvents(sender as TextBox, ImportModbusTableCommands.CommitVariable);
    }

    /// <summary>
    /// Associate the event handler with a textbox (type table definition)
    /// to manage user entries.
    /// </summary>
    /// <param name="sender">TextBox for type table.</param>
    /// <param name="e">Event arguments.</param>
    private void tb_TypeLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
      this.m_TbType.SetTarget(sender as TextBox);
      RegisterTextBoxEvents(sender as TextBox, ImportModbusTableCommands.CommitType);
    }

    /// <summary>
    /// Associate the event handler with a datagrid (single read
    /// table definition) to manage user entries.
    /// </summary>
    /// <param name="sender">Datagrid for single table.</param>
    /// <param name="e">Event arguments.</param>
    private void dg_SingleLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
      var datagrid = sender as DataGrid;
      if (datagrid != null)
      {
        RegisterDataGridEvents(datagrid, ImportModbusTableCommands.CommitVariable, this.m_TbSingle);
      }
    }

    /// <summary>
    /// Associate the event handler with a datagrid (type table definition)
    /// to manage user entries.
    /// </summary>
    /// <param name="sender">Datagrid for type table.</param>
    /// <param name="e">Event arguments.</param>
    private void dg_TypeLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
      var datagrid = sender as DataGrid;
      if (datagrid != null)
      {
        RegisterDataGridEvents(datagrid, ImportModbusTableCommands.CommitType, this.m_TbType);
      }
    }

    /// <summary>
    /// Defines the handlers for a TextBox that captures user input.
    /// </summary>
    /// <param name="textBox">Textbox reference.</param>
    /// <param name="commitCommand"> A RoutedEvent handle for the commit command.</param>
    private static void RegisterTextBoxEvents(System.Windows.Controls.TextBox textBox, System.Windows.Input.RoutedCommand commitCommand)
    {
      // Handlers are added once per Loaded event, so a control that is loaded again gets a second
      // subscription and commits twice.
      textBox.PreviewKeyDown += (s, ev) =>
      {
        // If the field is cleared, unselect the corresponding item
        var selector = (s as System.Windows.Controls.TextBox).DataContext as ISelector<object>;
        if (selector != null)
        {
          // Backspace or Delete clears the selection before the key edits the text, so a partly
          // erased entry never stays bound to the old item.
          if (ev.Key == System.Windows.Input.Key.Back || ev.Key == System.Windows.Input.Key.Delete)
          {
            selector.SelectedItem = null;
          }
        }

        // Respond to Return/Escape
        if (ev.Key == Key.Return || ev.Key == Key.Escape)
        {
          // If Return is pressed, commit the contents of the edit
          if (ev.Key == Key.Return && commitCommand.CanExecute(null, ev.Source as IInputElement))
          {
            // Commit runs before the edit is cancelled, so the typed value is taken while the edit
            // is still open.
            commitCommand.Execute(null, ev.Source as IInputElement);
          }

          // Return/Escape end the pending edit
          if (DataGrid.CancelEditCommand.CanExecute(null, ev.Source as IInputElement))
          {
            // Runs for both Return and Escape; Escape alone drops the edit without committing.
            DataGrid.CancelEditCommand.Execute(null, ev.Source as IInputElement);
          }
        }
      };

      // Focus immediately to capture Escape key
      textBox.Focus();
    }

    /// <summary>
    /// Register events inside the Datagrids to give input data format from the user.
    /// </summary>
    /// <param name="dataGrid">DataGrid reference.</param>
    /// <param name="commitCommand">RoutedEvent handle for the commit command.</param>
    /// <param name="textBoxRef">Text box reference.</param>
    private void RegisterDataGridEvents(DataGrid dataGrid, RoutedCommand commitCommand, WeakReference<TextBox> textBoxRef)
    {
      // Scroll to the selected row
      var firstRow = dataGrid.SelectedItem;
      // With no selection there is nothing to scroll to; ScrollIntoView is given only a real item.
      if (firstRow != null)
      {
        dataGrid.ScrollIntoView(firstRow);
      }

      // Move the caret to the end of the text box and select its text
      UpdateTextBoxCaret(textBoxRef, selectText: true);

      // Follows every later selection change, so the chosen row stays visible and the caret stays
      // at the end of the text.
      dataGrid.SelectionChanged += (s, ev) =>
      {
        var dg = s as DataGrid;
        if (dg == null)
        {
          return;
        }
        var selected = dg.SelectedItem;
        // A cleared selection, for example after Backspace in the text box, leaves scroll and
        // caret as they are.
        if (selected == null)
        {
          return;
        }
        dg.ScrollIntoView(selected);

        // Update the text box caret without selecting its text
        UpdateTextBoxCaret(textBoxRef, selectText: false);
      };

      dataGrid.PreviewKeyDown += (s, ev) =>
      {
        // Handle Return/Escape signals in the table
        if (ev.Key == Key.Return || ev.Key == Key.Escape)
        {
          // If Return is pressed, commit the contents of the edit
          if (ev.Key == Key.Return && commitCommand.CanExecute(null, ev.Source as IInputElement))
          {
            commitCommand.Execute(null, ev.Source as IInputElement);
          }

          // Return/Escape end the pending edit
          if (DataGrid.CancelEditCommand.CanExecute(null, ev.Source as IInputElement))
          {
            DataGrid.CancelEditCommand.Execute(null, ev.Source as IInputElement);
          }
        }
      };

      // A double click commits the row and then closes the dialog through Cancel, so the commit
      // must come first or the choice is lost.
      dataGrid.MouseDoubleClick += (s, ev) =>
      {
        // Commit the selection, then close
        if (commitCommand.CanExecute(null, ev.Source as IInputElement))
        {
          commitCommand.Execute(null, ev.Source as IInputElement);
        }
        if (ApplicationModel.Definitions.Commands.BaseCommands.Cancel.CanExecute(null, ev.Source as IInputElement))
        {
          ApplicationModel.Definitions.Commands.BaseCommands.Cancel.Execute(null, ev.Source as IInputElement);
        }
      };
    }

    /// <summary>
    /// Update displayed text that contains the descriptions of
    /// modbus tables.
    /// </summary>
    /// <param name="weakTextBox">Reference to the diplayed text in form of a Textbox.</param>
    /// <param name="selectText">A boolean indicating if a text must be selected.</param>
    private void UpdateTextBoxCaret(WeakReference<TextBox> weakTextBox, bool selectText = true)
    {
      TextBox textBox;
      if (weakTextBox.TryGetTarget(out textBox))
      {
        int caretIndex = (textBox.Text ?? "").Length;
        // An empty box keeps its caret; only non-empty text is moved to the end and optionally
        // selected.
        if (caretIndex > 0)
        {
          textBox.CaretIndex = caretIndex;
          if (selectText)
          {
            textBox.SelectAll();
          }
        }
      }
    }

    /// <summary>
    /// Handle the cancel event (from BaseCommands) within the Datagrid.
    /// </summary>
    /// <param name="sender">Datagrid sender.</param>
    /// <param name="e">Routed event arguments.</param>
    private void dg_import_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      var dataGrid = sender as DataGrid;
      if (dataGrid != null)
      {
        // handledEventsToo is false, so a Cancel already handled further down the tree never
        // reaches FilterCancel.
        dataGrid.AddHandler(System.Windows.Input.CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(FilterCancel), false);
      }
    }

    /// <summary>
    /// Handle cancel events - redirect to datagrid.
    /// </summary>
    /// <param name="sender">Sending object.</param>
    /// <param name="e">Event arguments.</param>
    private static void FilterCancel(object sender, ExecutedRoutedEventArgs e)
    {
      if (e.Command == ApplicationModel.Definitions.Commands.BaseCommands.Cancel)
      {
        // Marking Cancel handled inside the grid stops it from closing the dialog; it only ends
        // the cell edit here.
        e.Handled = true;
        if (DataGrid.CancelEditCommand.CanExecute(null, e.Source as IInputElement))
        {
          DataGrid.CancelEditCommand.Execute(null, e.Source as IInputElement);
        }
      }
    }
    #endregion
  }
}
