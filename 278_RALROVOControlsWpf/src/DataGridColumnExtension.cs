/*
 * Attached properties that hold per-column sort and filter state on DataGridColumn objects. The
 * handlers of Filter, FilterCondition and FilterValue find the owning grid through the attached
 * DataGrid property. They then ask that grid's DataGridFilteringHelper, stored under
 * DataGridExtension.FilteringHelperProperty, for a delayed refresh of the view. FilterValue on
 * bool, enum and DateTime columns refreshes the view at once instead. No handler does anything
 * until DataGrid is set on the column, and FilterValue's handler also waits for Type, so both must
 * be set for filtering to react.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace RALROVO.Controls.Wpf
{
    public class DataGridColumnExtension
    {
        #region SortOrder

        /// <summary>
        /// SortOrder is a string, empty by default; nothing here reacts to its changes.
        /// </summary>
        public static readonly DependencyProperty SortOrderProperty = DependencyProperty.RegisterAttached("SortOrder",
            typeof(string), typeof(DataGridColumnExtension), new FrameworkPropertyMetadata(string.Empty, null));

        public static string GetSortOrder(DependencyObject obj)
        {
            return (string)obj.GetValue(SortOrderProperty);
        }

        public static void SetSortOrder(DependencyObject obj, string value)
        {
            obj.SetValue(SortOrderProperty, value);
        }
        #endregion

        #region ValuesCollection

        /// <summary>
        /// A per-column list of values, null by default; its setter is named SetValuesList.
        /// </summary>
        public static readonly DependencyProperty ValuesCollectionProperty = DependencyProperty.RegisterAttached("ValuesCollection",
            typeof(ObservableCollection<object>), typeof(DataGridColumnExtension), new UIPropertyMetadata(null));


        public static ObservableCollection<object> GetValuesCollection(DependencyObject obj)
        {
            return (ObservableCollection<object>)obj.GetValue(ValuesCollectionProperty);
        }

        public static void SetValuesList(DependencyObject obj, ObservableCollection<object> value)
        {
            obj.SetValue(ValuesCollectionProperty, value);
        }
        #endregion

        #region Filter

        public static readonly DependencyProperty FilterProperty = DependencyProperty.RegisterAttached("Filter",
            typeof(bool), typeof(DataGridColumnExtension), new FrameworkPropertyMetadata(false,
                (d, e) =>
                {
                    // Unlike the other two handlers, this one asks for a refresh whether Filter
                    // becomes true or false.
                    var dataGrid = (d as DataGridColumn).GetValue(DataGridProperty) as System.Windows.Controls.DataGrid;

                    if (dataGrid != null)
                    {
                        // The helper is stored on the grid, not on the column, so all columns of
                        // one grid reach the same helper.
                        var filteringHelper = (DataGridFilteringHelper)dataGrid.GetValue(DataGridExtension.FilteringHelperProperty);

                        if (filteringHelper != null)
                        {
                            filteringHelper.DelayedCollectionViewRefresh();
                        }
                    }
                }));

        public static bool GetFilter(DependencyObject obj)
        {
            return (bool)obj.GetValue(FilterProperty);
        }

        public static void SetFilter(DependencyObject obj, bool value)
        {
            obj.SetValue(FilterProperty, value);
        }

        #endregion

        #region FilterCondition

        public static readonly DependencyProperty FilterConditionProperty = DependencyProperty.RegisterAttached("FilterCondition",
            typeof(FilterCondition), typeof(DataGridColumnExtension), new FrameworkPropertyMetadata(FilterCondition.Equal,
                (d, e) =>
                {
                    // A condition change triggers a refresh only while Filter is on. While it is
                    // off the new condition is just stored, and it takes effect when Filter is
                    // next turned on, since that handler refreshes.
                    if ((bool)(d as DataGridColumn).GetValue(FilterProperty))
                    {
                        var dataGrid = (d as DataGridColumn).GetValue(DataGridProperty) as System.Windows.Controls.DataGrid;

                        if (dataGrid != null)
                        {
                            var filteringHelper = (DataGridFilteringHelper)dataGrid.GetValue(DataGridExtension.FilteringHelperProperty);

                            if (filteringHelper != null)
                            {
                                filteringHelper.DelayedCollectionViewRefresh();
                            }
                        }
                    }
                }));

        public static FilterCondition GetFilterCondition(DependencyObject obj)
        {
            return (FilterCondition)obj.GetValue(FilterConditionProperty);
        }

        public static void SetFilterCondition(DependencyObject obj, FilterCondition value)
        {
            obj.SetValue(FilterConditionProperty, value);
        }
        #endregion

        #region FilterValue

        public static readonly DependencyProperty FilterValueProperty = DependencyProperty.RegisterAttached("FilterValue",
            typeof(object), typeof(DataGridColumnExtension), new FrameworkPropertyMetadata(null,
                (d, e) =>
                {
                    var dataGridColumn = (d as DataGridColumn);

                    // A value change leads to a refresh only when Filter is on, DataGrid is set
                    // and Type is set.
                    if ((bool)dataGridColumn.GetValue(FilterProperty))
                    {
                        var dataGrid = (d as DataGridColumn).GetValue(DataGridProperty) as System.Windows.Controls.DataGrid;

                        if (dataGrid != null)
                        {
                            var type = (Type)dataGridColumn.GetValue(TypeProperty);

                            if (type != null)
                            {
                                // Bool, enum and DateTime columns refresh at once through
                                // DataGridExtension.GetCollectionView; other types go through the
                                // helper. The enum test compares BaseType with Enum, which holds
                                // for every enum type.
                                if (type == typeof(bool) || type.BaseType == typeof(Enum) || type == typeof(DateTime))
                                    DataGridExtension.GetCollectionView(dataGrid).Refresh();
                                else
                                {
                                    var filteringHelper = (DataGridFilteringHelper)dataGrid.GetValue(DataGridExtension.FilteringHelperProperty);

                                    if (filteringHelper != null)
                                    {
                                        filteringHelper.DelayedCollectionViewRefresh();
                                    }
                                }
                            }
                        }
                    }
                }));

        public static object GetFilterValue(DependencyObject obj)
        {
            return obj.GetValue(FilterValueProperty);
        }

        public static void SetFilterValue(DependencyObject obj, object value)
        {
            obj.SetValue(FilterValueProperty, value);
        }

        #endregion

        #region Type

        /// <summary>
        /// The column's value type. FilterValue uses it to choose the immediate or the delayed
        /// refresh, and does nothing while it is null.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.RegisterAttached("Type",
                    typeof(Type), typeof(DataGridColumnExtension), new FrameworkPropertyMetadata(null));

        public static Type GetType(DependencyObject obj)
        {
            return (Type)obj.GetValue(TypeProperty);
        }

        public static void SetType(DependencyObject obj, Type value)
        {
            obj.SetValue(TypeProperty, value);
        }
        #endregion

        #region DataGrid

        /// <summary>
        /// Registered with DataGrid as its owner type. Each filter handler reads it from the column
        /// to reach the grid and stops while it is null.
        /// </summary>
        public static readonly DependencyProperty DataGridProperty = DependencyProperty.RegisterAttached("DataGrid",
                    typeof(System.Windows.Controls.DataGrid), typeof(System.Windows.Controls.DataGrid), new FrameworkPropertyMetadata(null));

        public static System.Windows.Controls.DataGrid GetDataGrid(DependencyObject obj)
        {
            return (System.Windows.Controls.DataGrid)obj.GetValue(DataGridProperty);
        }

        public static void SetDataGrid(DependencyObject obj, System.Windows.Controls.DataGrid value)
        {
            obj.SetValue(DataGridProperty, value);
        }
        #endregion
    }
}
