using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.Filtering
{
    /// <summary>Walks and clears a tree of filters (a view's current filter and the filters below it).</summary>
    public static class Helper
    {
        /// <summary>
        /// (419's and 424's grid columns, beside Sorting.Helper.GetSortForType): the column filter of a
        /// property: its value, as text, containing the entered text; a row without the property does not pass.
        /// </summary>
        public static FilterBase GetFilterForType(PropertyDefinitionBase targetProperty)
        {
            return ContainFilter.Create<object>(x => (targetProperty.IsDefinedFor(x) ? targetProperty.Get(x) : null, targetProperty.IsDefinedFor(x)));
        }

        /// <summary>The filter and every filter below it, depth first.</summary>
        public static IEnumerable<FilterBase> DescendantsAndSelf(this FilterBase filter)
        {
            if (filter == null)
                yield break;
            yield return filter;

            IEnumerable<FilterBase> children = null;
            if (filter is ChildFilterBase)
                children = new[] { ((ChildFilterBase)filter).Child };
            else if (filter is ChildrenFilterBase)
                children = ((ChildrenFilterBase)filter).Children;
            if (children == null)
                yield break;
            foreach (var child in children.Where(x => x != null))
                foreach (var descendant in child.DescendantsAndSelf())
                    yield return descendant;
        }

        /// <summary>True when a value filter in the tree has a valid value (filters).</summary>
        public static bool AnyChildIsFiletring(this FilterBase filter)
        {
            return filter.DescendantsAndSelf().OfType<IValueFilterBase>().Any(x => x.IsFiltering);
        }

        /// <summary>
        /// Drops the value of a value filter; the result is the activity to wait for before the next
        /// filter is cleared (none: the value is dropped at once).
        /// </summary>
        public static ActivityContextBase ClearFilterValue(this FilterBase filter)
        {
            var property = filter == null ? null : filter.GetType().GetProperty("FilterValue");
            var value = property == null ? null : property.GetValue(filter) as IFilterValue;
            if (value != null)
                value.Clear();
            return null;
        }
    }
}
