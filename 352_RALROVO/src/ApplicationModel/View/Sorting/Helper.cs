/*
 * Chooses a sort implementation for a property's value type and cycles sort state when a column is
 * picked on a SortUnion, either as the only sorted column or as one of several ordered columns.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RALROVO.ApplicationModel.View.Sorting
{
    public static class Helper
    {
        /// <summary>
        /// Returns the sort implementation for the given type.
        /// </summary>
        public static SortBase GetSortForType(PropertyDefinitionBase targetProperty)
        {
            // The lookup needs an exact type match, so a derived or unlisted type falls through to
            // the enum check.
            if (m_RegisteredSorts.ContainsKey(targetProperty.PropertyValueType))
            {
                // Each registered sort type needs a constructor that Activator can call with the
                // property definition; strings get the plain ordinal-free Sort<string>, not
                // NameStringSort.
                return Activator.CreateInstance(m_RegisteredSorts[(targetProperty.PropertyValueType)], targetProperty) as SortBase;
            }
            else if (targetProperty.PropertyValueType.IsEnum)
            {
                return new EnumSort(targetProperty);
            }
            else
            {
                // With no matching sort, both overloads return null and callers must handle a
                // column that cannot be sorted.
                return null;
            }
        }

        public static SortBase GetSortForType(PropertyDefinitionBase targetProperty, int sortOrder, ListSortDirection sortDirection)
        {
            var sort = GetSortForType(targetProperty);

            if (sort != null) {
                sort.SortOrder = sortOrder;
                sort.SortDirection = sortDirection;
            }

            return sort;
        }

        private static Dictionary<Type, Type> m_RegisteredSorts = new Dictionary<Type, Type>
        {
            { typeof(int), typeof(Sort<Int32>) },
            { typeof(int?), typeof(NullableSort<Int32>) },
            { typeof(double), typeof(Sort<Double>) },
            { typeof(double?), typeof(NullableSort<Double>) },
            { typeof(bool), typeof(Sort<bool>) },
            { typeof(bool?), typeof(NullableSort<bool>) },
            { typeof(string), typeof(Sort<string>) },
            {typeof(DateTime), typeof(Sort<DateTime>) },
            {typeof(DateTime?), typeof(NullableSort<DateTime>) },
            { typeof(TimeSpan), typeof(Sort<TimeSpan>) }
        };

        /// <summary>
        /// Method used to retrieve and select sorts.
        /// </summary>
        public static void SetSort(this SortUnion sortUnion, SortBase sort)
        {
            // Single-column cycle: every other sort is cleared, and the picked one goes none →
            // ascending → descending → none, keeping order 1 while active.
            if (sort == null)
                return;

            if (sortUnion.Sorts == null || sortUnion.Sorts.Count() == 0)
                return;

            foreach(var item in sortUnion.Sorts)
            {
                if(item != null && item != sort)
                {
                    item.SortOrder = 0;
                    item.SortDirection = null;
                }
            }

            if(!sort.SortDirection.HasValue)
            {
                sort.SortOrder = 1;
                sort.SortDirection = ListSortDirection.Ascending;
            }
            else if (sort.SortDirection == ListSortDirection.Ascending)
            {
                sort.SortOrder = 1;
                sort.SortDirection = ListSortDirection.Descending;
            }
            else if (sort.SortDirection == ListSortDirection.Descending)
            {
                sort.SortOrder = 0;
                sort.SortDirection = null;
            }
        }

        /// <summary>
        /// Multi-column cycle. Example: A is 1 ascending and B is 2 ascending. Picking C (none)
        /// gives cnt 2, so C becomes 3 ascending. Picking A turns it descending and keeps order 1.
        /// Picking A again clears it, and the final renumbering makes B 1 and C 2.
        /// </summary>
        public static void SetSortMultiselect(this SortUnion sortUnion, SortBase sort)
        {
            if (sort == null)
                return;

            if (sortUnion.Sorts == null || sortUnion.Sorts.Count() == 0)
                return;

            // Compacts the orders of active sorts to 1..n, so cnt is the number of active sorts
            // and a new sort goes last.
            int cnt = ResetSortOrder(sortUnion.Sorts);

            if (!sort.SortDirection.HasValue)
            {
                sort.SortOrder = cnt + 1;
                sort.SortDirection = ListSortDirection.Ascending;
            }
            else if (sort.SortDirection == ListSortDirection.Ascending)
            {
                sort.SortDirection = ListSortDirection.Descending;
            }
            else if (sort.SortDirection == ListSortDirection.Descending)
            {
                sort.SortOrder = 0;
                sort.SortDirection = null;
            }

            ResetSortOrder(sortUnion.Sorts);
        }

        private static int ResetSortOrder(IEnumerable<SortBase> sortCollection)
        {
            int cnt = 0;

            if (sortCollection == null || sortCollection.Count() == 0)
                return cnt;

            // Only sorts with SortOrder above zero are renumbered, in their current order; a
            // cleared sort keeps order 0.
            foreach (var item in sortCollection.Where(s => s != null && s.SortActive).OrderBy(s => s.SortOrder))
            {
                item.SortOrder = ++cnt;
            }

            return cnt;
        }
    }
}
