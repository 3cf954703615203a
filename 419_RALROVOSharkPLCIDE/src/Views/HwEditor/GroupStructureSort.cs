/*
 * Orders hardware-editor tree entries so that data points with a group name sort together with
 * that group. Each compared object is unwrapped to an Item and mapped to a representative: the
 * group for a group or grouped data point, itself otherwise. Representatives are compared by the
 * core sort when one is given, else by position in their parent's child list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.HwEditor
{
    internal class GroupStructureSort : ApplicationModel.View.Sorting.SortBase
    {
        #region Private fields

        private readonly ApplicationModel.View.Sorting.SortBase m_CoreSort;

        #endregion

        #region Properties

        public ApplicationModel.View.Sorting.SortBase CoreSort => m_CoreSort;

        #endregion

        #region Init & cleanup

        public GroupStructureSort(ApplicationModel.View.Sorting.SortUnion coreSort)
        {
            m_CoreSort = coreSort;
            // Re-raises the core sort's property changes under the same names on this sort.
            if (m_CoreSort != null) m_CoreSort.PropertyChanged += (s, a) => RaisePropertyChanged(a.PropertyName);
            SortActive = true;
            SortDirection = System.ComponentModel.ListSortDirection.Ascending;
        }

        #endregion

        #region Protected members

        protected override int CompareImplementation(object x, object y)
        {
            if (x == y) return 0;

            var item1 = GetItem(x);
            var item2 = GetItem(y);
            if (item1 == item2) return 0;

            var matchItem1 = FindSortItem(item1);
            var matchItem2 = FindSortItem(item2);
            // Same representative: a group itself sorts before its members (group G against a data
            // point in G gives -1), otherwise the two members are compared directly; this also
            // covers two data points whose groups were not found (both null).
            if (matchItem1 == matchItem2)
            {
                if (item1 == matchItem1) return -1;
                if (item2 == matchItem2) return 1;
                matchItem1 = item1;
                matchItem2 = item2;
            }
            else
            {
                // A data point whose group is not found is placed by itself.
                matchItem1 = matchItem1 ?? item1;
                matchItem2 = matchItem2 ?? item2;
            }

            return m_CoreSort != null
                ? m_CoreSort.Compare(matchItem1, matchItem2)
                : Comparer<int>.Default.Compare(((IList<object>)matchItem1.Parent.Children).IndexOf(matchItem1),
                    ((IList<object>)matchItem2.Parent.Children).IndexOf(matchItem2));
        }

        #endregion

        #region Private members

        private Item FindSortItem(Item item)
        {
            // Resolves a data point's group first from its reference target when that is a group
            // with the same name, then from a sibling group of that name; null when the name is
            // empty or no group matches.
            if (item.IsItem("group")) return item;
            if (item.IsItem("datapoint"))
            {
                var groupName = DataPointProperties.GroupProperty.Get(item);
                if (string.IsNullOrEmpty(groupName)) return null;
                var group = DataPointProperties.GroupReferenceProperty.Get(item).Target as Item;
                if (group.IsItem("group") && group.GetName() == groupName) return group;
                return item.Parent == null ? null : item.Parent.Children.OfType<Item>()
                    .WhereIsItem("group").FirstOrDefault(gr => gr.GetName() == groupName);
            }

            return item;
        }

        private Item GetItem(object x)
        {
            // Views are unwrapped recursively until a non-view object remains.
            if (x is ApplicationModel.IModelView<object> view) return GetItem(view.WrappedItem);
            if (x is Item item) return item;
            return x as Item;
        }

        #endregion
    }
}
