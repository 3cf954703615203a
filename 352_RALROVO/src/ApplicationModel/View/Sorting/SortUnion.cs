/*
 * Combines child sorts into one comparer. A Bindable.Linq view keeps only the active children,
 * ordered by SortOrder, and comparison asks them in turn until one gives a non-zero result.
 * Property changes on active children are reported as a change of Sorts.
 */
using System;
using System.Linq;
using System.ComponentModel;
using RALROVO.Core.Extensions;
using RALROVO.Core.Collections;
using Bindable.Linq;

namespace RALROVO.ApplicationModel.View.Sorting
{
    /// <summary>
    /// A class combining the output of multiple sorts in their given order.
    /// </summary>
    public class SortUnion : SortBase
    {
        private IObservableList<SortBase> m_ActiveOrderedSorts;
        private IDisposable m_Subscription;

        public SortUnion(IObservableEnumerable<SortBase> sorts)
        {
            // As set here, the union is active and ascending, so SortBase.Compare passes its
            // result through with a factor of 1.
            this.SortActive = true;
            this.SortDirection = ListSortDirection.Ascending;
            this.Sorts = sorts.AsObservableList(false);
            this.m_ActiveOrderedSorts = sorts.AsBindable()
                .Where(srt => srt.SortActive)
                .OrderBy(x => x.SortOrder)
                .AsObservableList(false);

            m_ChildrenChangedHandler = (x, args) =>
            {
                RaisePropertyChanged("Sorts");
            };

            // The strong delegate is kept in m_ChildrenChangedHandler for the union's lifetime,
            // and children only receive the weak form returned by AsWeak.
            var weakhnd = m_ChildrenChangedHandler.AsWeak();
            m_Subscription = m_ActiveOrderedSorts.AddCollectionChangedHandler(
                added => { added.PropertyChanged += weakhnd; },
                removed => { removed.PropertyChanged -= weakhnd; },
                () => { }
            );

            // Children already present in the active view are subscribed as well.
            foreach (var item in m_ActiveOrderedSorts)
                item.PropertyChanged += weakhnd;
        }

        /// <summary>
        /// Contains an orderable collection of all child sorts of this instance.
        /// </summary>
        public IObservableList<SortBase> Sorts { get; private set; }

        protected override int CompareImplementation(object x, object y)
        {
            int telum = 0;
            // Each child applies its own direction. Example: the first child returns 0 for equal
            // names and a descending second child returns -1, so the union returns -1. The sum is
            // checked before each step, so the loop stops after the first non-zero result.
            for (int i = 0; i < m_ActiveOrderedSorts.Count && telum == 0; telum += m_ActiveOrderedSorts[i].Compare(x, y), i++)
                ;
            return telum;
        }

        private PropertyChangedEventHandler m_ChildrenChangedHandler;
    }
}
