/*
 * Helpers for converting names between a dollar-escaped dotted form and the plain form, and for
 * splitting names at dots.
 */
using System.Linq;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// This class provides extension methods for string manipulation.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Strips existing dollar signs first, so escaping an already escaped name gives the same
        /// result. For example, "a.b" unescapes to "a.b", each dot becomes "$.$" to give "a$.$b",
        /// and the wrapping gives "$a$.$b$". Passing "$a$.$b$" in again yields "$a$.$b$". Null or
        /// whitespace-only text comes back unchanged.
        /// </summary>
        public static string GetEscaped(this string text,bool lower=false)
        {
            if (text == null || text.Trim() == "") return text;
            return '$' + text.GetUnescaped(lower).Replace(".", "$.$") + '$';
        }
        public static string GetUnescaped(this string text, bool lower = false)
        {
            if (text == null || text.Trim() == "") return text;

            // Removes every dollar sign anywhere in the text, lowering it first with the invariant
            // culture when asked.
            if (!lower)
            {
                if (text.Contains('$'))
                    return text.Replace("$", "");
                else
                    return text;
            }
            else
            {
                if (text.Contains('$'))
                    return text.ToLowerInvariant().Replace("$", "");
                else
                    return text.ToLowerInvariant();
            }
        }
        private static readonly char[] m_DotSeparator = new[] { '.' };
        public static string[] SplitByDot(this string s)
        {
            // Null gives an empty array instead of throwing.
            if (s == null) return new string[0];
            return s.Split(m_DotSeparator);
        }
        
    }
}
