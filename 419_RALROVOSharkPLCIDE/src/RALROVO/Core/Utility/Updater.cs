using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// Written from its callers (419's parameter metadata editor; 371's controller state
    /// models call it the same way): brings a list to the new items in place, keeping equal items.
    /// </summary>
    public static class Updater
    {
        /// <summary>
        /// Makes the list hold the new items in their order: a slot already equal to the new item
        /// stays; otherwise it gets update(old, new) when an update is given (old is null past the
        /// list's end), else the new item itself; slots past the new items are removed.
        /// True when the list changed.
        /// </summary>
        /// <summary>
        /// (371's controller-state models): brings the target to the source through the target's own
        /// IUpdatable&lt;T&gt;; true when it took the source.
        /// </summary>
        public static bool Update<T>(T target, T source) where T : class
        {
            return ((IUpdatable<T>)target).Update(source);
        }

        public static bool UpdateList<T>(this IList<T> list, IEnumerable<T> newItems, Func<T, T, T> update)
        {
            var items = (newItems ?? Enumerable.Empty<T>()).ToArray();
            bool changed = false;
            for (int i = 0; i < items.Length; i++)
            {
                if (i < list.Count)
                {
                    if (EqualityComparer<T>.Default.Equals(list[i], items[i]))
                        continue;
                    list[i] = update != null ? update(list[i], items[i]) : items[i];
                }
                else
                    list.Add(update != null ? update(default(T), items[i]) : items[i]);
                changed = true;
            }
            while (list.Count > items.Length)
            {
                list.RemoveAt(list.Count - 1);
                changed = true;
            }
            return changed;
        }
    }
}
