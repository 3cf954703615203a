using System.Collections.Generic;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// IndexOf within a range of a list, as List&lt;T&gt;.IndexOf(item, index[, count]) (written
    /// from 419's flat-view callers, which search from a previous index, then wrap to the start).
    /// </summary>
    public static class ListRangeIndexOfExtensions
    {
        public static int IndexOf<T>(this IList<T> list, T item, int index)
        {
            return list.IndexOf(item, index, list.Count - index);
        }

        public static int IndexOf<T>(this IList<T> list, T item, int index, int count)
        {
            var comparer = EqualityComparer<T>.Default;
            for (int i = index; i < index + count; i++)
                if (comparer.Equals(list[i], item))
                    return i;
            return -1;
        }
    }
}
