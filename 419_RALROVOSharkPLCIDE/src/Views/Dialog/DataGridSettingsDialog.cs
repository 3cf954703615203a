/*
 * Dialog logic for adjusting a DataGrid's columns. Each grid column is mirrored by a
 * DataGridSettingsColumnView, and add, remove and reset handlers keep those views in step with the
 * grid's Columns collection. Commands change display indexes and commit or cancel typed widths;
 * reordering is gated by the feature flags given at construction. Whenever a column's ErrorMessage
 * changes, UpdateResult shows the first column error and withholds the result until no errors
 * remain. On disposal the column positions are saved to the grid's session, and then the
 * subscription and the column views are released.
 */
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Controls.Wpf.DataGridExtensions;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DataGridSettingsDialog : DialogLogicBase<bool>, ILocallyCommandable
    {
        /// <summary>
        /// Fixed at construction and read only through the Can* properties.
        /// </summary>
        private DataGridSettingsFeatures m_Features;
        private DataGrid m_DataGrid;
        private DataGridSettingsColumnView m_SelectedColumn;       
        private ObservableCollectionImpl<DataGridSettingsColumnView> m_Children;
        private string m_ErrorMessage;
        private string m_HintMessage;

        private IDisposable m_ChildrenSubscription;

        public string ErrorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
            set
            {
                DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
            }
        }

        public string HintMessage
        {
            get
            {
                return m_HintMessage;
            }
            set
            {
                DoPropertyChange(ref m_HintMessage, "HintMessage", value);
            }
        }

        public IObservableList<DataGridSettingsColumnView> Columns
        {
            get
            {
                return m_Children;
            }
        }

        public DataGridSettingsColumnView SelectedColumn
        {
            get
            {
                return m_SelectedColumn;
            }
            set
            {
                DoPropertyChange(ref m_SelectedColumn, "SelectedColumn", value);
            }
        }

        public bool CanModifyWidth
        {
            get
            {
                return m_Features.HasFlag(DataGridSettingsFeatures.ModifyColumnWidth);
            }
        }

        public bool CanModifyVisibility
        {
            get
            {
                return m_Features.HasFlag(DataGridSettingsFeatures.ModifyColumnVisibility);
            }
        }

        public bool CanModifyOrder
        {
            get
            {
                return m_Features.HasFlag(DataGridSettingsFeatures.ModifyColumnOrder);
            }
        }

        public DataGridSettingsDialog(DataGrid dataGrid,
                                      DataGridSettingsFeatures features = DataGridSettingsFeatures.All)
        {
            m_DataGrid = dataGrid;
            m_Features = features;
            // The width hint appears only when width editing is allowed.
            if (CanModifyWidth)
            {
                HintMessage = GT._("DataGridSettingsDialog_Width_HintMessage");
            }
            // Children are built before commands, because the move commands' CanExecute checks
            // read Columns.
            InitializeChildren();
            InitializeCommands();
        }

        private void InitializeChildren()
        {
            m_Children = new ObservableCollectionImpl<DataGridSettingsColumnView>();

            // Views follow the grid's collection order, not display order.
            for (int i = 0; i < m_DataGrid.Columns.Count; i += 1)
            {
                DataGridSettingsColumnView columnView = new DataGridSettingsColumnView(m_DataGrid.Columns[i]);               
                // Each view's PropertyChanged is hooked so its error changes reach UpdateResult.
                columnView.PropertyChanged += OnColumnViewPropertyChanged;
                m_Children.Add(columnView);
            }
            
            // The subscription is kept so OnDisposing can stop these handlers before the views are
            // torn down.
            m_ChildrenSubscription = m_DataGrid.Columns.AddCollectionChangedHandler
                (
                    (DataGridColumn added) =>
                        {
                            DataGridSettingsColumnView columnView = new DataGridSettingsColumnView(added);                           
                            columnView.PropertyChanged += OnColumnViewPropertyChanged;
                            m_Children.Add(columnView);
                            UpdateResult();
                        },

                    (DataGridColumn removed) =>
                        {
                            // Linear search by wrapped column. The first match is unhooked,
                            // disposed and removed, and the result is recomputed.
                            for (int i = 0; i < m_Children.Count; i += 1)
                            {
                                if (m_Children[i].WrappedItem == removed)
                                {                                   
                                    m_Children[i].PropertyChanged -= OnColumnViewPropertyChanged;
                                    if (m_Children[i] != null)
                                    {
                                        ((IDisposable)m_Children[i]).Dispose();
                                    }
                                    m_Children.RemoveAt(i);                                   
                                    UpdateResult();
                                    return;
                                }
                            }
                        },

                    () =>
                        {    
                            // A reset empties the mirror from the end, rebuilds it from the grid's
                            // current columns and recomputes the result once at the end.
                            while (m_Children.Count > 0)
                            {
                                int lastIndex = m_Children.Count - 1;
                                DataGridSettingsColumnView columnView = m_Children[lastIndex];                                
                                columnView.PropertyChanged -= OnColumnViewPropertyChanged;
                                if (columnView != null)
                                {
                                    ((IDisposable)columnView).Dispose();
                                }
                                m_Children.RemoveAt(lastIndex);
                            }

                            for (int i = 0; i < m_DataGrid.Columns.Count; i += 1)
                            {
                                DataGridSettingsColumnView columnView = new DataGridSettingsColumnView(m_DataGrid.Columns[i]);                                
                                columnView.PropertyChanged += OnColumnViewPropertyChanged;
                                m_Children.Add(columnView);
                            }
                            UpdateResult();
                        }
                );
        }

        private void InitializeCommands()
        {
            CommandList.AddRange
            (
                new ICommand[]
                {
                    new RoutedCommandModel<object>(DataGridSettingsDialogCommands.MoveColumn, x =>
                                                                                              {
                                                                                                  // The parameter is a pair of column view and target
                                                                                                  // display index. Setting DisplayIndex writes
                                                                                                  // straight to the grid column.
                                                                                                  Tuple<DataGridSettingsColumnView, int> item = x as Tuple<DataGridSettingsColumnView, int>;
                                                                                                  item.Item1.DisplayIndex = item.Item2;
                                                                                              },
                                                                                              x => CanModifyOrder && (x is Tuple<DataGridSettingsColumnView, int> item && item.Item1 != null && item.Item2 != item.Item1.DisplayIndex)),
                    new RoutedCommandModel<object>(BaseCommands.MoveUp, x =>
                                                                        {
                                                                            DataGridSettingsColumnView column = x as DataGridSettingsColumnView;
                                                                            if (column == null || Columns == null || Columns.Count < 2)
                                                                            {
                                                                                return;
                                                                            }
                                                                            // A column at index 0 stays put; at index 3 it moves
                                                                            // to 2.
                                                                            if (column.DisplayIndex > 0)
                                                                            {
                                                                                column.DisplayIndex--;
                                                                            }
                                                                        },
                                                                        x => CanModifyOrder && (x is DataGridSettingsColumnView sender && Columns != null && Columns.Count >= 2 && sender.DisplayIndex > 0)),
                    new RoutedCommandModel<object>(BaseCommands.MoveDown, x =>
                                                                          {
                                                                              DataGridSettingsColumnView column = x as DataGridSettingsColumnView;
                                                                              if (column == null || Columns == null || Columns.Count < 2)
                                                                              {
                                                                                  return;
                                                                              }
                                                                              // The upper bound is Columns.Count - 1: with 5
                                                                              // columns, index 4 cannot move down.
                                                                              if (column.DisplayIndex < Columns.Count - 1)
                                                                              {
                                                                                  column.DisplayIndex++;
                                                                              }
                                                                          },
                                                                          x => CanModifyOrder && (x is DataGridSettingsColumnView sender && Columns != null && Columns.Count >= 2 && sender.DisplayIndex < Columns.Count - 1)),
                    new RoutedCommandModel<object>(DataGridSettingsDialogCommands.CommitWidth, x => (x as DataGridSettingsColumnView).CommitWidth(),
                                                                                       x => x is DataGridSettingsColumnView),
                    new RoutedCommandModel<object>(BaseCommands.Cancel, x =>
                                                                              {
                                                                                  if (x is DataGridSettingsColumnView)
                                                                                  {
                                                                                      ((DataGridSettingsColumnView)x).CancelWidth();
                                                                                  }
                                                                              },
                                                                              x => true),
                }
            );
        }

        private void OnColumnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only error changes matter here; other column property notifications are ignored.
            if (e.PropertyName.Equals("ErrorMessage"))
            {
                UpdateResult();
            }
        }

        public void UpdateResult()
        {
            // The first column with an error, in collection order, decides the message. For
            // example, a "Name" column holding "abc" gives "Name - Invalid width: abc" and clears
            // HasResult.
            DataGridSettingsColumnView columnView = m_Children.FirstOrDefault(ch => ch.ErrorMessage != null);
            if (columnView == null)
            {
                ErrorMessage = null;
                HasResult = true;
            }
            else
            {
                ErrorMessage = SH.Format("{0} - {1}", columnView.Header, columnView.ErrorMessage);
                HasResult = false;
            }
        }

        protected void SaveSession()
        {
            // A null session helper means there is nothing to save.
            DataGridSession session = m_DataGrid.GetDataGridSessionHelper();
            if (session != null)
            {
                session.CommitColumnPositions(m_DataGrid.Columns);
            }
        }

        protected override void OnDisposing()
        {
            // Positions are saved first, while the grid columns still hold the final edits. The
            // subscription is then dropped so no collection handler runs while the views are
            // released.
            SaveSession();
            base.OnDisposing();

            if (m_ChildrenSubscription != null)
            {
                m_ChildrenSubscription.Dispose();
                m_ChildrenSubscription = null;
            }

            // The same teardown as a reset, from the end: each view is unhooked, disposed and
            // removed.
            while (m_Children.Count > 0)
            {
                int lastIndex = m_Children.Count - 1;
                DataGridSettingsColumnView columnView = m_Children[lastIndex];                
                columnView.PropertyChanged -= OnColumnViewPropertyChanged;
                if (columnView != null)
                {
                    ((IDisposable)columnView).Dispose();
                }
                m_Children.RemoveAt(lastIndex);
            }
        }
    }
}
