using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RALROVO.Core.Utility
{
    public static class EqualityComparers
    {
        /// <summary>
        /// Object's == compares references, and the hash uses the runtime's identity hash, which ignores overrides and accepts null.
        /// </summary>
        public static readonly IEqualityComparer<object> ReferenceEqualityComparer = EqualityComparerFactory.Create<object>( ( x, y ) => x == y, x => RuntimeHelpers.GetHashCode( x ) );
    }
}
