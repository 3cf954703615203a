/*
 * Escapes a string by putting escapeChar before every occurrence of each listed character,
 * replacing one listed character at a time in the given order.
 */
namespace RALROVO.Core.Extensions;

public static class StringExtensions
{
    public static string Escape(this string s, char escapeChar, string charsToEscape)
    {
        string dirty = s;
        // "\/^$.|?*+()[]{}" default escape chars for java and .NET
        foreach (char c in charsToEscape)
        {
            dirty = dirty.Replace(string.Format("{0}", c), string.Format("{0}{1}", escapeChar, c));
        }

        return dirty;
    }
}
