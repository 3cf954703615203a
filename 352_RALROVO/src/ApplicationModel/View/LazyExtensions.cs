using System;

namespace RALROVO.Core.Collections
{
    public static class LazyExtensions
    {
        /// <summary>Makes the lazy value (a timer, a cache) if it is not made yet.</summary>
        public static void Touch<T>(this Lazy<T> lazy)
        {
            var value = lazy.Value;
        }
    }
}
