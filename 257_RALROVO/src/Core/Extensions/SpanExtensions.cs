using System;

namespace RALROVO.Core.Extensions
{
    public static class SpanExtensions
    {
        /// <summary>
        /// Compares two names ignoring case by the invariant culture's rules.
        /// </summary>
        public static bool InvariantCaseLessEquals(this ReadOnlySpan<char> value, ReadOnlySpan<char> other)
            => value.Equals(other, StringComparison.InvariantCultureIgnoreCase);
    }
}
