/*
 * Provides one helper that makes a shallow copy of a string array, giving null for null input.
 */
using RALROVO.Core.Logging;
using System;

namespace RALROVO.StructuredStorage.Shared
{
    internal static class SSUtils
    {

        internal static string[] CloneStringArray(string[] values) {
            if (values == null)
                return null;
            var result = new string[values.Length];
            Array.Copy(values, result, values.Length);
            return result;
        }

    }

}
