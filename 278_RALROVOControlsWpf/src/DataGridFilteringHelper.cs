/*
 * Watches a DataGrid's items and refreshes the grid's collection view after a delay when an item's
 * property changes. It also seeds each column's filter type and default filter value from the
 * first row. InitItemsOnCollectionChanged has the signature of a CollectionChanged handler. It
 * hooks RefreshCollectionView onto every added item and runs InitColumnFilterValues when items are
 * added at index 0. The refresh delay is read once from the grid's attached MinRefreshDelay
 * property on the dispatcher thread, then cached in MinRefreshDelay for later calls.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RALROVO.Controls.Wpf
{
    public class DataGridFilteringHelper : DispatcherObject
    {
        private DataGrid m_CurrentDataGrid;
        private TimeSpan? m_MinRefreshDelay;
        public DataGrid CurrentDataGrid
        {
            get { return m_CurrentDataGrid; }
            private set { m_CurrentDataGrid = value; }
        }

        public TimeSpan? MinRefreshDelay
        {
            get { return m_MinRefreshDelay; }
            private set { m_MinRefreshDelay = value; }
        }
        public DataGridFilteringHelper(DataGrid dataGrid)
        {
            CurrentDataGrid = dataGrid;
        }

        public void RefreshCollectionView(object sender, PropertyChangedEventArgs e)
        {
            DelayedCollectionViewRefresh();
        }

        /// <summary>
        /// Leaves the refresh timing to DelayedRefresh on the grid's collection view, passing the
        /// cached delay.
        /// </summary>
        public void DelayedCollectionViewRefresh()
        {
            if (!MinRefreshDelay.HasValue)
            {
                // Dispatcher.Invoke is synchronous and marshals to the thread that created this
                // helper. Dependency properties can only be read there, and the cache is filled
                // before the check below runs.
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action) (() =>
                {
                    // The attached value is cast to int, so the delay is in whole seconds; for
                    // example, 2 becomes TimeSpan 00:00:02.
                    MinRefreshDelay = TimeSpan.FromSeconds((int)CurrentDataGrid.GetValue(DataGridExtension.MinRefreshDelayProperty));
                }));
            }
            if (MinRefreshDelay.HasValue)
            {
                DataGridExtension.GetCollectionView(CurrentDataGrid).DelayedRefresh(MinRefreshDelay.Value);
            }
        }

        public void InitItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each new item is cast to INotifyPropertyChanged, so an item that does not implement
            // it throws InvalidCastException.
            if (e.NewItems != null)
                foreach (var newItem in e.NewItems)
                {
                    ((INotifyPropertyChanged)newItem).PropertyChanged += RefreshCollectionView;
                }

            // NewStartingIndex 0 covers the first item added to an empty collection as well as any
            // insert at the front.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex == 0)
            {
                InitColumnFilterValues();
            }
        }

        /// <summary>
        /// Only the first item of ItemsSource is inspected, once per column; if the source is
        /// empty, no column is touched.
        /// </summary>
        public void InitColumnFilterValues()
        {
            foreach (DataGridColumn c in CurrentDataGrid.Columns)
            {
                IEnumerator enumerator = CurrentDataGrid.ItemsSource.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    object row = enumerator.Current;
                    Type type = typeof(string);
                    // Type stays string when the column has no SortMemberPath or the row has no
                    // public property with that exact name. A dotted path such as "A.B" finds no
                    // property.
                    if (c.SortMemberPath != null)
                    {
                        PropertyInfo pi = row.GetType().GetProperty(c.SortMemberPath);
                        if (pi != null)
                        {
                            type = pi.PropertyType;
                            if (type.GetInterface("IValuesCollection") != null)
                            {
                                // Builds a throwaway instance with the parameterless constructor
                                // only to read its value list. The first entry becomes the default
                                // filter, and an empty or missing list clears the filter.
                                var o = Activator.CreateInstance(type) as DataGridExtensions.IValuesCollection;
                                if (o != null && o.ValuesCollection != null && o.ValuesCollection.Count > 0)
                                {
                                    c.SetValue(DataGridColumnExtension.ValuesCollectionProperty, o.ValuesCollection);
                                    c.SetValue(DataGridColumnExtension.FilterValueProperty, o.ValuesCollection[0]);
                                }
                                else
                                {
                                    c.SetValue(DataGridColumnExtension.FilterValueProperty, null);
                                }
                                // The column type is recorded as the interface, so none of the
                                // type checks below match and the filter set above is kept.
                                type = typeof(DataGridExtensions.IValuesCollection);
                            }
                        }
                    }
                    // Picks a default filter by type: true for bool, the first Enum.GetValues
                    // entry for enums, an empty string for int, short and double, and the current
                    // time for DateTime. Any other type, including string, keeps its existing
                    // filter value.
                    c.SetValue(DataGridColumnExtension.TypeProperty, type);
                    if (type == typeof(bool) ||
                        type == typeof(bool))
                    {
                        c.SetValue(DataGridColumnExtension.FilterValueProperty, true);
                    }
                    if (type.BaseType == typeof(System.Enum))
                    {
                        // An enum with no members makes GetValue(0) throw
                        // IndexOutOfRangeException.
                        c.SetValue(DataGridColumnExtension.FilterValueProperty, Enum.GetValues(type).GetValue(0));
                    }
                    if (type == typeof(int) ||
                        type == typeof(short) ||
                        type == typeof(int))
                    {
                        c.SetValue(DataGridColumnExtension.FilterValueProperty, "");
                    }
                    if (type == typeof(double) ||
                        type == typeof(double))
                    {
                        c.SetValue(DataGridColumnExtension.FilterValueProperty, "");
                    }
                    if (type == typeof(DateTime))
                    {
                        c.SetValue(DataGridColumnExtension.FilterValueProperty, DateTime.Now);
                    }
                    c.SetValue(DataGridColumnExtension.DataGridProperty, CurrentDataGrid);
                }
            }
        }
    }
}
