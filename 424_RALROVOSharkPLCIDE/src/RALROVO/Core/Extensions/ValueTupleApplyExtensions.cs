using System;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// (written from its callers, the data block list's range filters): a pair's two items handed
    /// to a function, e.g. a (value, valid) pair converted to another value type.
    /// </summary>
    public static class ValueTupleApplyExtensions
    {
        public static TResult Apply<T1, T2, TResult>(this (T1, T2) tuple, Func<T1, T2, TResult> function)
        {
            return function(tuple.Item1, tuple.Item2);
        }
    }
}
