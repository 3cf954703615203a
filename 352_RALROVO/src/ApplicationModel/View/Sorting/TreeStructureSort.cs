/*
 * Orders tree nodes so that an ancestor comes before its descendants and siblings follow an
 * optional core sort, with AbsoluteOrder as the tie-breaker. A comparison first climbs both nodes
 * to the ancestors that share a parent, then compares those ancestors.
 */
using System;
using System.ComponentModel;

namespace RALROVO.ApplicationModel.View.Sorting
{
    public class TreeStructureSort : SortBase
    {
        private SortBase m_CoreSort;
        /// <summary>
        /// Gets the sort that is used for sorting objects on the same tree level.
        /// </summary>
        public SortBase CoreSort
        {
            get
            {
                return this.m_CoreSort;
            }
            private set
            {
                // Each new core sort is given the handler, and its property changes are raised
                // again as this sort's own.
                this.DoPropertyChange(ref this.m_CoreSort, "CoreSort", value);

                if (this.m_CoreSort != null)
                    this.m_CoreSort.PropertyChanged += m_CoreSort_PropertyChanged;
            }
        }

        private void m_CoreSort_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(e.PropertyName);
        }

        public TreeStructureSort(SortBase coreSort = null)
        {
            // Active and ascending, so the base Compare never inverts the tree order.
            this.SortActive = true;
            this.CoreSort = coreSort;
            this.SortDirection = ListSortDirection.Ascending;
        }

        /// <summary>
        /// Example: if x sits at depth 3 below y at depth 1, x climbs to depth 1, reaches y, and y
        /// becomes null, so x sorts after its ancestor. If y is below x instead, y climbs to x and
        /// x becomes null. Otherwise both nodes climb together until their parents match.
        /// </summary>
        private Tuple<ITreeOrder<object>, ITreeOrder<object>> FindComparableParents(ITreeOrder<object> x, ITreeOrder<object> y)
        {            
            // first, align depths
            if (x.Depth > y.Depth)
            {
                for (; x != null && x.Depth > y.Depth; x = x.ParentInfo.Parent as ITreeOrder<object>) ;
                if (x == y)
                    y = null;
            }
            else
                while(y != null && y.Depth > x.Depth)
                    y = y.ParentInfo.Parent as ITreeOrder<object>;

            if (x == y)
                x = null;

            if (x != null && y != null)
                for (; x.ParentInfo.Parent != y.ParentInfo.Parent; x = x.ParentInfo.Parent as ITreeOrder<object>, y = y.ParentInfo.Parent as ITreeOrder<object>) ;

            return Tuple.Create(x, y);
        }

        protected override int CompareImplementation(Object x, Object y)
        {
            var tox = x as ITreeOrder<object>;
            var toy = y as ITreeOrder<object>;

            if (x == y)
                return 0;

            if (x == null)
                return -1;
            if (y == null)
                return 1;

            var tomp = FindComparableParents(tox, toy);

            // A null side means that node is the other's ancestor, and the ancestor sorts first.
            if (tomp.Item1 == null)
                return -1;
            if (tomp.Item2 == null)
                return 1;

            int telum = 0;

            // First, try ChildSorter
            if (CoreSort != null)
            {
                // The core sort sees the sibling ancestors rather than the original nodes and
                // applies its own direction.
                telum = m_CoreSort.Compare(tomp.Item1, tomp.Item2);
            }

            // Fallback to absolute order as passed down through tree
            if (telum == 0)
                telum = tomp.Item1.AbsoluteOrder.CompareTo(tomp.Item2.AbsoluteOrder);

            return telum;
        }
    }
}
