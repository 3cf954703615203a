/*
 * Typed wrappers over ICloneable.Clone that cast the cloned object back to the caller's type, for
 * one object or for a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Extensions
{
    public static class CloneableExtensions
    {
        public static T CloneTyped<T>(this T cloneable) where T : ICloneable
        {
            return (T) cloneable.Clone();
        }

        public static IEnumerable<T> CloneTyped<T>(this IEnumerable<T> cloneable) where T : ICloneable
        {
            // Deferred: nothing is cloned until enumeration, and each enumeration clones the
            // elements again.
            return cloneable.Select( t => t.CloneTyped() );
        }
    }
}
