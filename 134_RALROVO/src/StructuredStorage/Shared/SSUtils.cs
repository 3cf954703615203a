/*
 * Returns a shallow copy of a string array: null stays null, and an empty array gives a new empty
 * array.
 */
using System;

namespace RALROVO.StructuredStorage.Shared
{
    internal static class SSUtils
    {
        internal static string[] CloneStringArray(string[] values)
        {
            if (values == null)
            {
                return null;
            }

            string[] copy = new string[values.Length];
            Array.Copy(values, copy, values.Length);
            return copy;
        }
    }
}
