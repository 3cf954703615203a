/*
 * Shared no-op IDisposable. The private constructor leaves Instance as the only object.
 */
using System;

namespace RALROVO.Core.Utility
{
    public sealed class DefaultDisposable : IDisposable
    {
        DefaultDisposable() { }
        public static readonly DefaultDisposable Instance = new DefaultDisposable();

        public void Dispose() { }
    }
}
