/*
 * Decides, item by item, whether a row of a DataGrid stays visible under the filters set on its
 * columns. The Filter property callback in DataGridExtension creates one DataGridFilter for the
 * grid and installs its Filter method as the collection view's Filter predicate, so the view calls
 * it for each item when it refreshes. For each column whose column-level Filter flag is set, the
 * method reads that column's attached condition, declared type and filter value. It then reads the
 * item's public property named by the column's SortMemberPath through reflection and compares the
 * two in a way chosen by the declared type. A row is kept only when no active column rejects it,
 * and a column with missing settings, an unresolved property or unparsable numeric text is ignored
 * rather than rejecting the row.
 */
using RALROVO.Controls.Wpf.DataGridExtensions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Globalization;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Holds only a grid reference and keeps no per-item state; Filter is called once per item by
    /// the collection view, and its result depends only on the item and the column settings at that
    /// moment.
    /// </summary>
    public class DataGridFilter
    {
        #region Fields and properties

        /// <summary>
        /// Set once by the constructor and never replaced, because the setter is private; Filter
        /// reads this grid's Columns on every call, so columns added or changed later take part in
        /// the next evaluation.
        /// </summary>
        DataGrid m_CurrentDataGrid;
        /// <summary>
        /// Current DataGrid
        /// </summary>
        public DataGrid CurrentDataGrid
        {
            get { return m_CurrentDataGrid; }
            private set { m_CurrentDataGrid = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of DataGridFilter class
        /// </summary>
        /// <param name="dataGrid">The filter is dedicated to this DataGrid</param>
        public DataGridFilter(DataGrid dataGrid)
        {
            CurrentDataGrid = dataGrid;
        }

        #endregion

        #region Filtering methods

        /// <summary>
        /// A method that is registered as a filter for one CollectionView object. 
        /// It performs filtering over all cells in current row.
        /// </summary>
        public bool Filter(object currentItem)
        {
            // A null item is hidden before any column is examined, even when no column has an
            // active filter.
            if (currentItem == null)
            {
                return false;
            }

            // The type comes from the runtime object rather than from the collection, so items of
            // different classes in one source resolve their own properties.
            Type currentItemType = currentItem.GetType();

            // Columns are checked in the order of the Columns collection; the first column that
            // rejects the row ends the call with false, so the result is the AND of all active
            // column filters.
            foreach (DataGridColumn column in this.CurrentDataGrid.Columns)
            {
                // Only columns whose column-level Filter flag is true take part; ClearFilters in
                // DataGridExtension sets this flag to false on every column, after which every
                // non-null row passes.
                if ((bool)column.GetValue(DataGridColumnExtension.FilterProperty))
                {
                    // fetches the filter condition from the column
                    FilterCondition filterCondition = (FilterCondition)column.GetValue(DataGridColumnExtension.FilterConditionProperty);
                    // fetches the property supporting the column
                    Type propertyType = (Type)column.GetValue(DataGridColumnExtension.TypeProperty);
                    // fetches the filter value from the column
                    object filterValue = column.GetValue(DataGridColumnExtension.FilterValueProperty);

                    // Stays null when the column has no SortMemberPath, which makes the column
                    // neutral below.
                    PropertyInfo columnPropertyInfo = null;

                    // Find the value of the cell coresponding to the column
                    if (column.SortMemberPath != null && column.SortMemberPath != string.Empty)
                    {
                        // GetProperty matches one public property by exact, case-sensitive name,
                        // so a dotted path such as "Address.City" finds nothing and the column is
                        // ignored.
                        columnPropertyInfo = currentItemType.GetProperty(column.SortMemberPath);
                    }

                    // A missing property, filter value or declared type leaves the column neutral
                    // instead of rejecting the row. The type blocks below are separate ifs keyed
                    // on the column's declared Type, not on the property's real type, and at most
                    // one of them matches a given type.
                    if (columnPropertyInfo != null && filterValue != null && propertyType != null)
                    {
                        //Varies how to compare values due to its type.
                        // IValueCollection
                        if (propertyType == typeof(IValuesCollection))
                        {
                            // For value collections both sides are compared through
                            // IComparable.CompareTo; only Equal and NotEqual are evaluated, so any
                            // other condition lets the row pass for this column.
                            IComparable comparableFilterValue = filterValue as IComparable;
                            IComparable cellValue = (IComparable)columnPropertyInfo.GetValue(currentItem);

                            // A null cell can never be equal, so Equal hides the row, while
                            // NotEqual below treats the same null cell as passing.
                            if (filterCondition == FilterCondition.Equal)
                            {
                                if (cellValue == null)
                                {
                                    return false;
                                }

                                // Any nonzero CompareTo result counts as a mismatch, whichever
                                // side sorts first.
                                if (cellValue.CompareTo(comparableFilterValue) != 0)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.NotEqual)
                            {
                                if (cellValue == null)
                                {
                                    // This column passes; the remaining column filters are
                                    // still checked.
                                    continue;
                                }

                                if (cellValue.CompareTo(comparableFilterValue) == 0)
                                {
                                    return false;
                                }
                            }
                        }

                        // BOOL
                        if (propertyType == typeof(bool) || propertyType == typeof(Boolean))
                        {
                            // The filter value is unboxed directly, so for this type it is held as
                            // a bool rather than as text; only Equal and NotEqual are evaluated
                            // here.
                            bool boolFilterValue = (bool)filterValue;
                            object boolCellValue = columnPropertyInfo.GetValue(currentItem);
                            // A null cell is left to the null checks below.
                            bool boolCellValueX = boolCellValue != null && (bool)boolCellValue;

                            // Equal hides a row whose cell is null or differs; with a filter of
                            // true only rows whose cell is true stay visible.
                            if (filterCondition == FilterCondition.Equal)
                            {
                                if (boolCellValue == null)
                                {
                                    return false;
                                }

                                if (boolCellValueX != boolFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.NotEqual)
                            {
                                if (boolCellValue == null)
                                {
                                    // This column passes; the remaining column filters are
                                    // still checked.
                                    continue;
                                }

                                if (boolCellValueX == boolFilterValue)
                                {
                                    return false;
                                }
                            }
                        }

                        //ENUM
                        if (propertyType.BaseType == typeof(System.Enum))
                        {
                            // Enum cells and filter values are compared through their int form, so
                            // Equal and NotEqual test the underlying number rather than the name.
                            object enumCellValue = columnPropertyInfo.GetValue(currentItem);

                            if (filterCondition == FilterCondition.Equal)
                            {
                                if (enumCellValue == null)
                                {
                                    return false;
                                }

                                if ((int)enumCellValue != (int)filterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.NotEqual)
                            {
                                if (enumCellValue == null)
                                {
                                    // This column passes; the remaining column filters are
                                    // still checked.
                                    continue;
                                }

                                if ((int)enumCellValue == (int)filterValue)
                                {
                                    return false;
                                }
                            }
                            // Contain treats the enum as bit flags and passes when cell and filter
                            // share a set bit: for cell 5 and filter 4, 5 & 4 = 4 and the row
                            // passes; for filter 2, 5 & 2 = 0 and the row is hidden.
                            if (filterCondition == FilterCondition.Contain)
                            {
                                if (enumCellValue == null)
                                {
                                    return false;
                                }

                                if (((int)enumCellValue & (int)filterValue) <= 0)
                                {
                                    return false;
                                }
                            }
                            // NotContain is the inverse test: any shared bit hides the row, so
                            // cell 5 passes with filter 2 and is hidden with filter 4.
                            if (filterCondition == FilterCondition.NotContain)
                            {
                                if (enumCellValue == null)
                                {
                                    // This column passes; the remaining column filters are
                                    // still checked.
                                    continue;
                                }

                                if (((int)enumCellValue & (int)filterValue) > 0)
                                {
                                    return false;
                                }
                            }
                        }

                        // int
                        if (propertyType == typeof(int) || propertyType == typeof(short) || propertyType == typeof(Int32))
                        {
                            // The numeric filter value is expected as text; a non-string value
                            // becomes null, and this column is then skipped.
                            string strFilterValue = filterValue as string;

                            // An empty text skips this column; later columns are still checked.
                            if (strFilterValue == string.Empty)
                            {
                                // The column is skipped.
                                continue;
                            }

                            // Parsed with the invariant culture, so "-12" works, but "1,000" or
                            // decimals skip this column.
                            int intFilterValue;
                            // Surrounding spaces are accepted, so " 42 " filters on 42, while
                            // out-of-range text such as "3000000000" fails TryParse and also
                            // leaves this column neutral.
                            if (!int.TryParse(strFilterValue, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out intFilterValue))
                            {
                                continue;
                            }

                            object intCellValue = columnPropertyInfo.GetValue(currentItem);
                            // Converted to int so short properties work; a null cell is left to the
                            // null checks below.
                            int intCellValueX = intCellValue != null ? Convert.ToInt32(intCellValue, CultureInfo.InvariantCulture) : 0;

                            // Contain and NotContain have no numeric meaning and are not tested
                            // here, so with those conditions an int column lets every row pass.
                            if (filterCondition == FilterCondition.Equal)
                            {
                                if (intCellValue == null)
                                {
                                    return false;
                                }

                                if (intCellValueX != intFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.NotEqual)
                            {
                                if (intCellValue == null)
                                {
                                    // This column passes; the remaining column filters are
                                    // still checked.
                                    continue;
                                }

                                if (intCellValueX == intFilterValue)
                                {
                                    return false;
                                }
                            }
                            // Greater is strict: with filter "5", a cell of 7 passes, while a cell
                            // of 5 or 3 hides the row.
                            if (filterCondition == FilterCondition.Greater)
                            {
                                if (intCellValue == null)
                                {
                                    return false;
                                }
                                if (intCellValueX <= intFilterValue)
                                {
                                    return false;
                                }
                            }
                            // Less is strict as well; the inclusive conditions below differ only
                            // at equality, where a cell of 5 passes both GreaterOrEqual and
                            // LessOrEqual for the filter "5".
                            if (filterCondition == FilterCondition.Less)
                            {
                                if (intCellValue == null)
                                {
                                    return false;
                                }

                                if (intCellValueX >= intFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.GreaterOrEqual)
                            {
                                if (intCellValue == null)
                                {
                                    return false;
                                }

                                if (intCellValueX < intFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.LessOrEqual)
                            {
                                if (intCellValue == null)
                                {
                                    return false;
                                }

                                if (intCellValueX > intFilterValue)
                                {
                                    return false;
                                }
                            }
                        }

                        // double
                        if (propertyType == typeof(double) || propertyType == typeof(Double))
                        {
                            // This block follows the int rules, including the neutral result for
                            // empty, null or unparsable filter text.
                            string strFilterValue = filterValue as string;

                            // An empty text skips this column; later columns are still checked.
                            if (strFilterValue == string.Empty)
                            {
                                // The column is skipped.
                                continue;
                            }

                            // Uses the invariant culture, so the decimal separator is '.': "2.5"
                            // parses, while text that does not parse skips this column.
                            double dblFilterValue;
                            // AllowThousands lets "1,000.5" parse as 1000.5, so grouped text
                            // entered by a user still filters instead of being ignored.
                            if (!double.TryParse(strFilterValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture.NumberFormat, out dblFilterValue))
                            {
                                continue;
                            }
                            object dblCellValue = columnPropertyInfo.GetValue(currentItem);
                            // A null cell is left to the checks below; the unboxing throws for
                            // float properties.
                            double dblCellValueX = dblCellValue != null ? (double)dblCellValue : 0;

                            if (filterCondition == FilterCondition.Equal)
                            {
                                if (dblCellValue == null)
                                {
                                    return false;
                                }

                                // Equal and NotEqual compare the doubles exactly, so a cell of 2.5
                                // matches the text "2.50" because both produce the same value.
                                if (dblCellValueX != dblFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.NotEqual)
                            {
                                if (dblCellValue == null)
                                {
                                    // This column passes; the remaining column filters are
                                    // still checked.
                                    continue;
                                }

                                if (dblCellValueX == dblFilterValue)
                                {
                                    return false;
                                }
                            }
                            // The four ordering conditions keep the int semantics: Greater and
                            // Less strict, the OrEqual forms inclusive.
                            if (filterCondition == FilterCondition.Greater)
                            {
                                if (dblCellValue == null)
                                {
                                    return false;
                                }

                                if (dblCellValueX <= dblFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.Less)
                            {
                                if (dblCellValue == null)
                                {
                                    return false;
                                }
                                if (dblCellValueX >= dblFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.GreaterOrEqual)
                            {
                                if (dblCellValue == null)
                                {
                                    return false;
                                }

                                if (dblCellValueX < dblFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.LessOrEqual)
                            {
                                if (dblCellValue == null)
                                {
                                    return false;
                                }

                                if (dblCellValueX > dblFilterValue)
                                {
                                    return false;
                                }
                            }
                        }

                        // DateTime
                        if (propertyType == typeof(System.DateTime))
                        {
                            // The filter value is unboxed directly, so for this type it is held as
                            // a DateTime rather than text; comparisons include the time of day, so
                            // Equal needs an exact tick match.
                            DateTime dateTimeFilterValue = (DateTime)filterValue;
                            object dateTimeCellValue = columnPropertyInfo.GetValue(currentItem);
                            // A null cell is left to the null checks below.
                            DateTime dateTimeCellValueX = dateTimeCellValue != null ? (DateTime)dateTimeCellValue : default(DateTime);

                            if (filterCondition == FilterCondition.Equal)
                            {
                                if (dateTimeCellValue == null)
                                {
                                    return false;
                                }

                                if (dateTimeCellValueX != dateTimeFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.NotEqual)
                            {
                                if (dateTimeCellValue == null)
                                {
                                    // This column passes; the remaining column filters are
                                    // still checked.
                                    continue;
                                }

                                if (dateTimeCellValueX == dateTimeFilterValue)
                                {
                                    return false;
                                }
                            }
                            // Greater keeps only later moments: with a filter at noon, a cell at
                            // exactly noon is hidden and one a second later stays visible.
                            if (filterCondition == FilterCondition.Greater)
                            {
                                if (dateTimeCellValue == null)
                                {
                                    return false;
                                }

                                if (dateTimeCellValueX <= dateTimeFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.Less)
                            {
                                if (dateTimeCellValue == null)
                                {
                                    return false;
                                }
                                if (dateTimeCellValueX >= dateTimeFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.GreaterOrEqual)
                            {
                                if (dateTimeCellValue == null)
                                {
                                    return false;
                                }

                                if (dateTimeCellValueX < dateTimeFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.LessOrEqual)
                            {
                                if (dateTimeCellValue == null)
                                {
                                    return false;
                                }

                                if (dateTimeCellValueX > dateTimeFilterValue)
                                {
                                    return false;
                                }
                            }
                        }

                        // string - all others
                        if (propertyType != typeof(IValuesCollection)
                            && propertyType != typeof(int) && propertyType != typeof(short) && propertyType != typeof(Int32)
                            && propertyType != typeof(double) && propertyType != typeof(Double) && propertyType != typeof(Single) && propertyType != typeof(float)
                            && propertyType != typeof(bool) && propertyType != typeof(Boolean)
                            && propertyType.BaseType != typeof(System.Enum)
                            && propertyType != typeof(DateTime))
                        {
                            // Every declared type not handled above is compared as text: the
                            // filter value is cast to string and the cell is turned into text with
                            // ToString.
                            string strFilterValue = (string)filterValue;
                            // The empty default only gives the comparisons a value; null cells are
                            // still decided by the explicit null checks in each condition.
                            string strCellValue = string.Empty;
                            object cellValue = columnPropertyInfo.GetValue(currentItem);
                            if (cellValue != null)
                            {
                                strCellValue = cellValue.ToString();
                            }

                            if (filterCondition == FilterCondition.Equal)
                            {
                                if (cellValue == null)
                                {
                                    return false;
                                }

                                // Equal and NotEqual compare the texts exactly and
                                // case-sensitively, so "Pump" and "pump" are different values
                                // here.
                                if (strCellValue != strFilterValue)
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.NotEqual)
                            {
                                if (cellValue == null)
                                {
                                    // This column passes; the remaining column filters are
                                    // still checked.
                                    continue;
                                }

                                if (strCellValue == strFilterValue)
                                {
                                    return false;
                                }
                            }
                            // Contain lowers both sides with invariant rules before searching, so
                            // cell "Pump A" passes the filter "pump", and an empty filter text
                            // matches every non-null cell.
                            if (filterCondition == FilterCondition.Contain)
                            {
                                if (cellValue == null)
                                {
                                    return false;
                                }
                                if (!strCellValue.ToLowerInvariant().Contains(strFilterValue.ToLowerInvariant()))
                                {
                                    return false;
                                }
                            }
                            if (filterCondition == FilterCondition.NotContain)
                            {
                                if (cellValue == null)
                                {
                                    // This column passes; the remaining column filters are
                                    // still checked.
                                    continue;
                                }
                                // NotContain hides any row whose text includes the filter,
                                // ignoring case; with an empty filter text every non-null cell
                                // contains it, so those rows are hidden.
                                if (strCellValue.ToLowerInvariant().Contains(strFilterValue.ToLowerInvariant()))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            // Reached only when no active column rejected the row.
            return true;
        }

        #endregion
    }
}
