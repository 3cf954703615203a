using System;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
    /// <summary>
    /// Compares reference types structurally when they implement IStructuralEquatable, otherwise by
    /// Object.Equals, and passes itself down so nested elements are compared the same way.
    /// </summary>
    class StructuralEqualityComparer<T> : IEqualityComparer, IEqualityComparer<T>
        where T : class
    {
        #region IEqualityComparer Members

        bool IEqualityComparer.Equals(object x, object y)
        {
            // A non-T argument becomes null, so it is equal only to another null or non-T
            // argument.
            return Equals(x as T, y as T);
        }

        int IEqualityComparer.GetHashCode(object obj)
        {
            // good hashes only for the top most level, same is getting done by custom IHashable implementations
            return obj.GetHashCode();
        }

        #endregion

        #region IEqualityComparer Members

        public bool Equals(T x, T y)
        {
            if (x == y)
                return true;
            // The structural path runs only when x implements the interface; if y does and x does
            // not, Object.Equals decides.
            if (x is IStructuralEquatable)
                return ((IStructuralEquatable)x).Equals(y, this);
            return Object.Equals(x, y);
        }

        // not good, but how can we incorporate structural eq into GetHashCode
        public int GetHashCode(T obj)
        {
            if (!(obj is IStructuralEquatable))
                return obj.GetHashCode();
            
            // Hashes with the framework structural comparer rather than this one, so nested hashes
            // follow that comparer's rules.
            return ((IStructuralEquatable)obj).GetHashCode(StructuralComparisons.StructuralEqualityComparer);
        }




        #endregion
    }
}
