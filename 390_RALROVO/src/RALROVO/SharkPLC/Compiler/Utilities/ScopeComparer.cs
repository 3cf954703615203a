/*
 * Equality comparer for library elements used as scopes. Two Namespace elements match by full-name
 * identifier, and any other element matches only itself by reference. A single shared instance is
 * exposed because the constructor is private.
 */
using RALROVO.SharkPLC.Compiler.STLib;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
    public class ScopeComparer : IEqualityComparer<LibraryElement>
    {
        public static readonly ScopeComparer Instance = new ScopeComparer();

        public static bool Compare(LibraryElement scope1, LibraryElement scope2)
        {
            return Instance.Equals(scope1, scope2);
        }

        private ScopeComparer()
        {
        }

        #region IEqualityComparer<Scope> Members

        /// <summary>
        /// Two distinct Namespace objects with equal FullNameIdentifier compare equal, and two
        /// nulls compare equal by reference.
        /// </summary>
        public bool Equals(LibraryElement sc1, LibraryElement sc2)
        {
            // ReSharper disable once PossibleUnintendedReferenceComparison
            return ((object)sc1 == sc2) || (sc1 is Namespace && sc2 is Namespace && object.Equals(sc1.FullNameIdentifier, sc2.FullNameIdentifier));
        }

        /// <summary>
        /// Hashing mirrors Equals, so namespaces hash by identifier and equal namespaces land in
        /// the same bucket.
        /// </summary>
        public int GetHashCode(LibraryElement obj)
        {
            if (obj is Namespace)
                return obj.FullNameIdentifier.GetHashCode();
            return obj.GetHashCode();
        }

        #endregion
    }
}
