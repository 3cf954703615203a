using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RALROVO.ApplicationModel.View.Sorting
{
    /// <summary>
    /// Base class for sorting handling.
    /// </summary>
    public abstract class SortBase : Core.Utility.PropertyChangedNotifierBase, System.Collections.IComparer
    {
        private int m_SortOrder;
        private ListSortDirection? m_SortDirection;

        /// <summary>
        /// Gets or sets the visible order of this sort relative to other sorts.
        /// </summary>
        public virtual int SortOrder
        {
            get { return m_SortOrder; }
            set
            {
                if (m_SortOrder != value)
                {
                    m_SortOrder = value;
                    RaisePropertyChanged("SortOrder");
                    RaisePropertyChanged("SortActive");
                }
            }
        }

        /// <summary>
        /// sets if this sort should be active.
        /// The default is that this value is derived from the SortOrder, but as this can't be influenced by the user (default behavior of the WpfDataGrid)
        /// it can be set manually to enable sorting for multiple columns
        /// </summary>
        public virtual bool SortActive
        {
            // A sort is active only while SortOrder is positive. A SortOrder of 0 disables it.
            get { return m_SortOrder > 0; }
            protected set
            {
                // Any true value forces order 1, which overwrites a previous multi-column
                // position.
                if (value)
                    SortOrder = 1;
                else
                    SortOrder = 0;
            }
        }

        /// <summary>
        /// The sorting direction of this sort descriptor.
        /// </summary>
        public virtual ListSortDirection? SortDirection
        {
            get { return m_SortDirection; }
            set
            {
                if (m_SortDirection != value)
                {
                    m_SortDirection = value;
                    RaisePropertyChanged("SortDirection");
                }
            }
        }

        /// <summary>
        /// Applies sorting to values x and y.
        /// </summary>
        public virtual int Compare(object x, object y)
        {
            // Returns 0, meaning no ordering, unless the sort is active and has a direction. A
            // descending sort negates the result, which also moves undefined and null values to
            // the end.
            return (SortActive && SortDirection.HasValue) ?
                (SortDirection == ListSortDirection.Ascending ? 1 : -1) * CompareImplementation(x, y)
                : 0;
        }

        protected abstract int CompareImplementation(object x, object y);
    }

    public static class Sort
    {

        public static Sort<T> Create<T>(PropertyDefinitionBase<T> targetProperty)
            where T : IComparable<T>
        {
            return new Sort<T>(targetProperty);
        }

        public static Sort<T> Create<T>(Func<object, Tuple<T, bool>> targetValue)
            where T : IComparable<T>
        {
            return new Sort<T>(targetValue);
        }

        public static Sort<T> Create<Ttarget, T>(Func<Ttarget, Tuple<T, bool>> targetValue)
            where T : IComparable<T>
        {
            // Objects that are not Ttarget are treated as undefined and sort first in ascending
            // order.
            return new Sort<T>(x => x is Ttarget ? targetValue((Ttarget)x) : Tuple.Create(default(T), false));
        }

        // The forms 424's grids use, the value and whether the row has it as a value tuple
        public static Sort<T> Create<T>(Func<object, (T, bool)> targetValue)
            where T : IComparable<T>
        {
            return new Sort<T>(targetValue);
        }

        public static Sort<T> Create<Ttarget, T>(Func<Ttarget, (T, bool)> targetValue)
            where T : IComparable<T>
        {
            return new Sort<T>(x => x is Ttarget ? targetValue((Ttarget)x) : (default(T), false));
        }

        public static Sort<T> Create<Ttarget, T>(Func<Ttarget, T> targetValue)
            where T : IComparable<T>
        {
            return new Sort<T>(x => x is Ttarget ? Tuple.Create(targetValue((Ttarget)x), true) : Tuple.Create(default(T), false));
        }

        public static NullableSort<T> Create<Ttarget, T>(Func<Ttarget, Tuple<T?, bool>> targetValue)
            where T : struct, IComparable<T>
        {
            return new NullableSort<T>(x => x is Ttarget ? targetValue((Ttarget)x) : Tuple.Create(default(T?), false));
        }

        public static NullableSort<T> Create<Ttarget, T>(Func<Ttarget, T?> targetValue)
            where T : struct, IComparable<T>
        {
            return new NullableSort<T>(x => x is Ttarget ? Tuple.Create(targetValue((Ttarget)x), true) : Tuple.Create(default(T?), false));
        }
    }
}
