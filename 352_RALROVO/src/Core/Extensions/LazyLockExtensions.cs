using System;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Written from 340's callers (the deploy platforms' MEF imports): the lazy part is made on
    /// first access under the caller's composition lock.
    /// </summary>
    public static class LazyLockExtensions
    {
        public static T GetValue<T>(this Lazy<T> lazy, object locker)
        {
            lock (locker)
            {
                return lazy.Value;
            }
        }
    }
}
