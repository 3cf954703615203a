/*
 * Adds every element of a collection into an existing set in place and returns that same set.
 */
using System.Collections.Generic;

namespace RALROVO.Core.Extensions.Extensions
{
    public static class HashSet
    {
        public static System.Collections.Generic.HashSet<T> AddRange<T>(this System.Collections.Generic.HashSet<T> hashSet, ICollection<T> values)
        {
            // A null set or null values returns the set unchanged, possibly null, rather than
            // throwing.
            if (hashSet is null || values is null)
            {
                return hashSet;
            }

            foreach (var item in values)
            {
                // Elements already present are skipped by Add.
                hashSet.Add(item);
            }
            return hashSet;
        }
    }
}
