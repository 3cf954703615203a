/*
 * Treats two StringView values as equal when their Name strings match, and hashes by that Name.
 */
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class StringViewNameEqualityComparer<T> : IEqualityComparer<StringView<T>> where T: class
    {
        public bool Equals(StringView<T> x, StringView<T> y) => x.Name == y.Name;

        public int GetHashCode(StringView<T> obj) => obj.Name.GetHashCode();
    }
}
