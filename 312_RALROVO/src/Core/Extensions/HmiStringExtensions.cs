/*
 * Wraps and unwraps dot-separated names in dollar signs and splits names at their dots. GetEscaped
 * first strips any dollar signs through GetUnescaped and then brackets each segment, so "a.b"
 * becomes "a$.$b" and finally "$a$.$b$".
 */
using System;
using System.Linq;

namespace RALROVO.Core.Extensions
{
    public static class HmiStringExtensions
    {
        private static char[] m_DotSeparator = new[] { '.' };

        public static string GetEscaped(this string text, bool lower = false)
        {
            // Null or whitespace-only text comes back unchanged, so it never gets wrapped in bare
            // dollar signs.
            if (text == null || text.Trim() == "")
                return text;
            return "$" + text.GetUnescaped(lower).Replace(@".", "$.$") + "$";
        }

        public static string GetUnescaped(this string text, bool lower = false)
        {
            if (text == null || text.Trim() == "")
                return text;
            if (!lower)
            {
                // Every dollar sign is removed wherever it sits, not only at segment edges.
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

        public static string[] SplitByDot(this string s)
        {
            // A null name yields an empty array instead of throwing.
            if (s == null)
                return new string[0];
            return s.Split(m_DotSeparator);
        }
    }
}
