using RALROVO.ApplicationModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Linq;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Resources.Dialog
{
    public partial class MqttParserEditorDialog : ResourceDictionary
    {
        /// <summary>
        /// Holds the type text box weakly so the dialog does not keep a closed view alive; the grid
        /// handlers only touch it while TryGetTarget succeeds.
        /// </summary>
        private WeakReference<TextBox> m_TbType = new WeakReference<TextBox>(null);

        #region Output delimiter events
        private void tb_TypeLoaded(object sender, RoutedEventArgs e)
        {
            TextBox tbType = sender as TextBox;
            m_TbType.SetTarget(tbType);
            // tb_TypeLoaded must run before dg_TypeLoaded for the grid to place the caret in this
            // box; otherwise the reference is still empty.
            RegisterTextBoxEvents(tbType, Definitions.Commands.ProcessorTemplateEditorCommands.CommitType);
        }
        private void dg_TypeLoaded(object sender, RoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                RegisterDataGridEvents(dataGrid, Definitions.Commands.ProcessorTemplateEditorCommands.CommitType, m_TbType);
            }
        }

        /// <summary>
        /// Gives focus to text box and sets event handlers
        /// </summary>
        /// <param name="textBox">Text box in which the new value is entered</param>
        /// <param name="commitCommand">Command to execute function of "committing" new entered info</param>
        private static void RegisterTextBoxEvents(TextBox textBox, System.Windows.Input.RoutedCommand commitCommand)
        {
            textBox.PreviewKeyDown += (s, a) =>
            {
                // Back or Delete clears the selector's chosen item, so after editing the text no
                // stale item stays selected.
                if (((s as TextBox).DataContext as ISelector<object>) != null)
                {
                    if ((a.Key == Key.Back) || (a.Key == Key.Delete))
                        ((s as TextBox).DataContext as ISelector<object>).SelectedItem = null;
                }
                // Return commits first, then both Return and Escape cancel the grid edit, so the
                // cell always leaves edit mode.
                if ((a.Key == Key.Return) || (a.Key == Key.Escape))
                {
                    // ENTER is pressed
                    if ((a.Key == Key.Return) && commitCommand.CanExecute(null, a.Source as IInputElement))
                        commitCommand.Execute(null, a.Source as IInputElement);

                    // ESCAPE - cancel (used with Return)
                    if (DataGrid.CancelEditCommand.CanExecute(null, a.Source as IInputElement))
                        DataGrid.CancelEditCommand.Execute(null, a.Source as IInputElement);
                }
            };

            // Focus is taken as soon as handlers are attached, so typing goes straight into the
            // box when it loads.
            textBox.Focus();
        }

        /// <summary>
        /// Sets proper events for selecting element from list by changing focus to text box with updated corresponding value
        /// </summary>
        /// <param name="dataGrid">Data grid of elements ("db.Section")</param>
        /// <param name="commitCommand"> Command to execute function of "committing" new selected info</param>
        /// <param name="textBoxRef">Text box with current value of selected element</param>
        private void RegisterDataGridEvents(DataGrid dataGrid, System.Windows.Input.RoutedCommand commitCommand, WeakReference<TextBox> textBoxRef)
        {
            // Select initially selected item
            object selItem = dataGrid.SelectedItem;
            if (selItem != null)
                dataGrid.ScrollIntoView(selItem);

            // On load the caret goes to the end and the whole text is selected, so typing replaces
            // the current value.
            UpdateTextBoxCaret(textBoxRef);

            // Register for a selection change and just select item from list
            // Register for key presses and...
            dataGrid.SelectionChanged += (s, a) =>
            {
                DataGrid dg = s as DataGrid;
                if (dg == null)
                    return;

                // Go to selected item
                object selected = dg.SelectedItem;
                if (selected == null)
                    return;

                dg.ScrollIntoView(selected);
                // On a selection change the caret moves but the text is not selected.
                UpdateTextBoxCaret(textBoxRef, false);
            };
            dataGrid.PreviewKeyDown += (s, a) =>
            {
                // ENTER is pressed
                if ((a.Key == Key.Return) || (a.Key == Key.Escape))
                {
                    if ((a.Key == Key.Return) && commitCommand.CanExecute(null, a.Source as IInputElement))
                        commitCommand.Execute(null, a.Source as IInputElement);
                    // ESCAPE - cancel (used with Return)
                    if (DataGrid.CancelEditCommand.CanExecute(null, a.Source as IInputElement))
                        DataGrid.CancelEditCommand.Execute(null, a.Source as IInputElement);
                }
            };
            // A double click commits the item and then runs Cancel, which closes the selection
            // without a further key press.
            dataGrid.MouseDoubleClick += (s, a) =>
            {
                if (commitCommand.CanExecute(null, a.Source as IInputElement))
                    commitCommand.Execute(null, a.Source as IInputElement);

                if (RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Cancel.CanExecute(null, a.Source as IInputElement))
                    RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Cancel.Execute(null, a.Source as IInputElement);
            };
        }

        private void UpdateTextBoxCaret(WeakReference<TextBox> weakTextBox, bool selectText = true)
        {
            if (weakTextBox.TryGetTarget(out TextBox textBox))
            {
                int count = (textBox.Text ?? string.Empty).Length;
                // An empty or null text leaves the caret and selection alone.
                if (count > 0)
                {
                    textBox.CaretIndex = count;

                    if(selectText)
                        textBox.SelectAll();
                }
            }
        }
        #endregion

        #region DataGrid Events
        /// <summary>
        /// Only a click on a Rectangle whose templated parent is the scroll viewer named
        /// "DG_ScrollViewer" (the empty grid area) clears the selection; clicks on rows fall
        /// through.
        /// </summary>
        private void dg_MouseDown_ClearSelection(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // Check original source and whether it has valid template parent
                var rect = e.OriginalSource as Rectangle;
                if (rect != null)
                {
                    var scrollViewer = rect.TemplatedParent as ScrollViewer;
                    if (scrollViewer != null && scrollViewer.Name == "DG_ScrollViewer")
                    {
                        // SelectedIndex -1 removes the selection; focus moves to the grid so keys
                        // still reach it.
                        dataGrid.SelectedIndex = -1;
                        dataGrid.Focus();
                    }
                }
            }
        }

        private void dg_Loaded_FilterCancel(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // Add Enter and Escape handlers
                dataGrid.AddHandler(CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(FilterCancel));
            }
        }
        /// <summary>
        /// Stops Cancel at the grid and turns it into CancelEdit, so Escape ends the cell edit
        /// without the Cancel going further up.
        /// </summary>
        private void FilterCancel(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Cancel)
            {
                // Catch enter (for datagrid) and cancel its edit
                e.Handled = true;

                // ESCAPE - cancel (used with Return)
                if (DataGrid.CancelEditCommand.CanExecute(null, e.Source as IInputElement))
                    DataGrid.CancelEditCommand.Execute(null, e.Source as IInputElement);
            }
        }
        #endregion
    }
}
