using System.Collections.Generic;

namespace RALROVO.Core.Utility
{
    public static class EqualityComparers
    {
        /// <summary>
        /// Object's == compares references, but the hash calls GetHashCode, which throws on null.
        /// </summary>
        public static readonly IEqualityComparer<object> ReferenceEqualityComparer = EqualityComparerFactory.Create<object>( ( x, y ) => x == y, x => x.GetHashCode() );
    }
}
