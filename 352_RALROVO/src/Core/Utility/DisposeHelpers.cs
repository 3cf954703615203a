using System;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// Disposes the subscriptions and sessions a view holds in fields and clears the fields, so a
    /// second cleanup does nothing (written from its callers in 262, 312, 340, 419).
    /// </summary>
    public static class DisposeHelpers
    {
        public static void Cleanup<T>(ref T field) where T : class, IDisposable
        {
            var value = field;
            field = null;
            if (value != null) value.Dispose();
        }

        public static void Cleanup<T1, T2>(ref T1 first, ref T2 second) where T1 : class, IDisposable where T2 : class, IDisposable
        {
            Cleanup(ref first);
            Cleanup(ref second);
        }

        public static void Cleanup<T1, T2, T3>(ref T1 first, ref T2 second, ref T3 third) where T1 : class, IDisposable where T2 : class, IDisposable where T3 : class, IDisposable
        {
            Cleanup(ref first);
            Cleanup(ref second);
            Cleanup(ref third);
        }
    }
}
