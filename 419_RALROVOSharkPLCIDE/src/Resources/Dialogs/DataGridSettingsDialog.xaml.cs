/*
 * Lets the user reorder the columns listed in a settings grid by drag and drop. When the grid
 * loads, each row already generated, and each row generated later, gets a drag helper once loaded,
 * and the grid gets a drop helper. A drag stores an index under a private key; the drop turns the
 * mouse position into a target index and runs MoveColumn. Unloading the grid or a row disposes and
 * clears its helper.
 */
namespace Resources.Dialogs
{
    using RALROVO.Controls.Wpf;
    using RALROVO.SharkPLC.IDE.Views.Dialog;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class DataGridSettingsDialog : ResourceDictionary
    {
        /// <summary>
        /// Format name under which the dragged index travels; the drag side writes it and
        /// IsDataObjectValid accepts only data carrying it.
        /// </summary>
        private const string DataObjectKey = "{388131F4-3C11-4668-8ACF-99C16B856EC2}";

        private void dg_Loaded(object sender, RoutedEventArgs args)
        {
            var dg = sender as DataGrid;
            if (dg == null)
            {
                return;
            }

            // Only rows that already have containers are found here; ContainerFromIndex gives null
            // for rows not yet generated, and those are picked up through LoadingRow below.
            for (int i = 0; i < dg.Items.Count; i++)
            {
                if (dg.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow row)
                {
                    AttachToRow(row);
                }
            }

            DragAndDrop.SetDropHelper(dg, new DropHelper2(dg, new DropMoveAction(dg)));
            dg.LoadingRow += dg_LoadingRow;
            dg.Unloaded += Cleanup;
        }

        private void Cleanup(object sender, RoutedEventArgs e)
        {
            if (sender is DataGrid dg)
            {
                dg.Loaded -= dg_Loaded;
                dg.LoadingRow -= dg_LoadingRow;

                var drop = DragAndDrop.GetDropHelper(dg);
                if (drop != null)
                {
                    drop.Dispose();
                    DragAndDrop.SetDropHelper(dg, null);
                }
            }
        }

        /// <summary>
        /// Rows already loaded are set up at once; others are set up when their Loaded event fires.
        /// </summary>
        private void AttachToRow(DataGridRow row)
        {
            if (row == null)
            {
                return;
            }

            if (row.IsLoaded)
            {
                OnRowLoaded(row);
            }
            else
            {
                row.Loaded += (s, args) =>
                {
                    if (!(s is DataGridRow newRow))
                    {
                        return;
                    }

                    OnRowLoaded(newRow);
                };
            }
        }

        private void OnRowLoaded(DataGridRow row)
        {
            DragAndDrop.SetDragHelper(row, new DragHelper(row, new DragMoveAction(row)));
            // The helper lives only while the row is loaded; on Unloaded it is disposed and
            // removed so a discarded or recycled row does not keep it.
            row.Unloaded += (_s, _args) =>
            {
                if (!(_s is DataGridRow dataGridRow))
                {
                    return;
                }

                var dragHelper = DragAndDrop.GetDragHelper(dataGridRow);
                if (dragHelper != null)
                {
                    dragHelper.Dispose();
                    DragAndDrop.SetDragHelper(dataGridRow, null);
                }
            };
        }

        private void dg_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            this.AttachToRow(e.Row);
        }

        public class DropHelper2 : DropHelper
        {
            public DropHelper2(DataGrid dg, DropMoveAction dropAction) : base(dg, dropAction)
            {
            }

            /// <summary>
            /// Passes the drop position, relative to the base helper's target, on to
            /// DropMoveAction, which works out the target row from it.
            /// </summary>
            protected override void OnDropFinished(object sender, DragEventArgs e)
            {
                (m_Drop as DropMoveAction).OnDropFinished(e.Data, e.GetPosition(m_Target));
            }
        }

        public class DragMoveAction : IDrag
        {
            private DataGridRow m_Model;

            public DragMoveAction(DataGridRow model)
            {
                m_Model = model;
            }

            public bool IsDraggable => this.GetIsDraggable();

            /// <summary>
            /// A row can be dragged only when its Tag holds the boolean true and it is not being
            /// edited.
            /// </summary>
            private bool GetIsDraggable()
            {
                if (!object.Equals(m_Model.Tag, true))
                {
                    return false;
                }

                if (m_Model.IsEditing)
                {
                    return false;
                }

                return true;
            }

            public DragDropEffects SupportedEffects => DragDropEffects.Move;

            public async Task<IDataObject> GetDataObject()
            {
                // The indexes are read before Task.Run because WPF elements may only be touched on
                // the thread that owns them; just the DataObject is built on the pool thread.
                int dgIndex = -1;
                DataGrid dg = VisualTreeHelpers.FindVisualParent<DataGrid>(m_Model);
                if (dg != null)
                {
                    dgIndex = dg.SelectedIndex;
                }

                // The grid's selected index wins; the row's own index is used only when nothing is
                // selected.
                int rowIndex = dgIndex == -1 ? m_Model.GetIndex() : -1;

                return await Task.Run(() =>
                {
                    DataObject result = new DataObject();
                    if (dgIndex != -1)
                    {
                        result.SetData(DataObjectKey, dgIndex);
                    }
                    else
                    {
                        result.SetData(DataObjectKey, rowIndex);
                    }
                    return result;
                });
            }

            public void OnDragFinished(DragDropEffects usedEffect)
            {
            }
        }

        public class DropMoveAction : IDrop
        {
            private DataGrid m_DataGrid;

            public DropMoveAction(DataGrid dataGrid)
            {
                m_DataGrid = dataGrid;
            }

            public object GetAdornerContent(IDataObject dataObject)
            {
                return null;
            }

            public bool IsDataObjectValid(IDataObject dataObject)
            {
                return dataObject != null && dataObject.GetDataPresent(DataObjectKey);
            }

            public void OnDropFinished(IDataObject dataObject, Point pos)
            {
                if (dataObject == null)
                {
                    return;
                }

                int sourceIndex = (int)dataObject.GetData(DataObjectKey);
                int targetIndex = 0;

                // Walks down from the bottom of the column headers: a drop in a generated row's
                // upper half targets that row, in its lower half the next one. With a 30 high
                // header and 20 high rows, Y = 55 lands 5 into row 1 and gives 1, while Y = 65
                // lands 15 into row 1 and gives 2. A drop at Y of 0 or above the grid targets 0.
                if (pos.Y > 0)
                {
                    double currentPos = 0;
                    var headerPresenter = m_DataGrid.GetFirstChild<System.Windows.Controls.Primitives.DataGridColumnHeadersPresenter>();
                    if (headerPresenter != null)
                    {
                        currentPos = headerPresenter.ActualHeight;
                    }

                    for (int i = 0; i < m_DataGrid.Items.Count; i++)
                    {
                        targetIndex = i + 1;

                        var dgRow = m_DataGrid.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                        if (dgRow != null)
                        {
                            double adjustedPos = pos.Y - currentPos;
                            if (adjustedPos < dgRow.ActualHeight)
                            {
                                if (adjustedPos >= (dgRow.ActualHeight / 2.0))
                                {
                                    break;
                                }
                                else
                                {
                                    targetIndex = i;
                                    break;
                                }
                            }

                            currentPos += dgRow.ActualHeight;
                            // Once the summed row heights pass the grid's height, the walk stops
                            // with the current row as target.
                            if (currentPos > m_DataGrid.ActualHeight)
                            {
                                targetIndex = i;
                                break;
                            }
                        }
                    }
                }

                // A drop below the last row leaves targetIndex one past it, so it is clamped: with
                // 3 items a target of 3 becomes 2.
                targetIndex = Math.Min(m_DataGrid.Items.Count - 1, targetIndex);

                if (targetIndex == sourceIndex)
                {
                    return;
                }

                // MoveColumn receives the dragged row's DataGridSettingsColumnView paired with the
                // target index, with the grid as command target.
                var data = Tuple.Create((m_DataGrid.ItemContainerGenerator.ContainerFromIndex(sourceIndex) as DataGridRow).DataContext as DataGridSettingsColumnView, targetIndex);
                DataGridSettingsDialogCommands.MoveColumn.Execute(data, m_DataGrid);
            }

            public void OnDropFinished(IDataObject dataObject)
            {
            }
        }

        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                // The width is committed as the text box is about to lose keyboard focus, using
                // the text box's data context.
                DataGridSettingsDialogCommands.CommitWidth.Execute(textBox.DataContext, textBox);
            }
        }
    }
}
