/*
 * Reads a value's data as a nullable struct by converting the data's string form.
 */
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.Core.Extensions
{
    public static class ValueExtensions
    {
        public static T? GetValueOrNullOnMismatch<T>(this Value value) where T : struct
        {
            T result;
            // A failed conversion yields null, not default(T).
            if (Converters.ConvertFromString(value.Data.ToString(), out result, default(T), true))
                return result;
            return null;
        }
    }
}
