using System.Collections.Generic;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Written from its callers (the processor templates, which keep their data point names only when
    /// nothing changed): two dictionaries hold the same entries, whatever their order.
    /// </summary>
    internal static class DictionarySetEqualsExtensions
    {
        public static bool SetEquals<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, IReadOnlyDictionary<TKey, TValue> other)
        {
            if (other == null || dictionary.Count != other.Count)
                return false;
            var comparer = EqualityComparer<TValue>.Default;
            foreach (var entry in dictionary)
            {
                if (!other.TryGetValue(entry.Key, out var value) || !comparer.Equals(entry.Value, value))
                    return false;
            }
            return true;
        }
    }
}
