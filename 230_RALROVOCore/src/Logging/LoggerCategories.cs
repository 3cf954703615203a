/*
 * Assigns each logger category name a numeric id and a short display name. GetOrAdd registers a
 * new name once, abbreviating it to fit a reserved length and suffixing duplicates, and tracks the
 * longest short name so headers can pad to it. GetNames maps an id back to both names.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.Core.Logging
{
    public class LoggerCategoriesNames
    {
        public readonly string Name;
        public readonly string ShortName;

        public LoggerCategoriesNames(string name, string shortName)
        {
            Name = name;
            ShortName = shortName;
        }
    }

    public class LoggerCategories
    {
        private int m_ReservedLength;
        private Dictionary<int, LoggerCategoriesNames> m_IdToNames;
        private Dictionary<string, int> m_NameToId;
        private Dictionary<string, int> m_ShortNameToOccurCount;

        private int m_LastId;
        private int m_MaxShortNameLength;
        public int MaxShortNameLength { get { return m_MaxShortNameLength; } }

        /// <summary>
        /// Ids start at 1, so 0 never names a category.
        /// </summary>
        internal LoggerCategories(int reservedLength)
        {
            m_LastId = 0;
            m_ReservedLength = reservedLength;
            m_IdToNames = new Dictionary<int, LoggerCategoriesNames>();
            m_NameToId = new Dictionary<string, int>();
            m_ShortNameToOccurCount = new Dictionary<string, int>();
            m_MaxShortNameLength = 0;
        }

        internal LoggerCategoriesNames GetNames(int categoryId)
        {
            LoggerCategoriesNames result;
            // Returns null for an id that was never handed out.
            if (!m_IdToNames.TryGetValue(categoryId, out result))
            {
                result = null;
            }

            return result;
        }

        internal int GetOrAdd(string category)
        {
            int result;
            if (!m_NameToId.TryGetValue(category, out result))
            {
                result = Interlocked.Increment(ref m_LastId);
                var shortName = ShortenClassFullpath(category, m_ReservedLength);
                int occurCount;
                // A short name already taken gets a counter: the second occurrence becomes
                // "name~2", the third "name~3".
                if (m_ShortNameToOccurCount.TryGetValue(shortName, out occurCount))
                {
                    occurCount++;
                    m_ShortNameToOccurCount[shortName] = occurCount;
                    shortName = $"{shortName}~{occurCount}";
                }
                else
                {
                    m_ShortNameToOccurCount.Add(shortName, 1);
                }

                m_IdToNames.Add(result, new LoggerCategoriesNames(category, shortName));
                m_NameToId.Add(category, result);
                if (shortName.Length > MaxShortNameLength) { m_MaxShortNameLength = shortName.Length; }
            }

            return result;
        }

        internal static string ShortenClassFullpath(string category, int reservedLength)
        {
            if (string.IsNullOrWhiteSpace(category))
            {
                return string.Empty;
            }

            if (category.Length <= reservedLength)
            {
                return category;
            }

            var len = category.Length;
            var words = category.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            // Abbreviates middle segments from right to left to their lowercase first letter until
            // the estimated length fits; the first and last segments are always kept whole. E.g.
            // "Alpha.Beta.Gamma.Delta" (22) with a budget of 15: Gamma saves 4, giving 18, and
            // Beta saves 3, giving 15, so the result is "Alpha.b.g.Delta".
            for (int i = words.Length - 2; i > 0 && len > reservedLength; i--)
            {
                len -= words[i].Length - 1;
                words[i] = words[i].Substring(0, 1).ToLower();
            }

            // Joining the split segments also drops empty segments left by doubled dots.
            return string.Join(".", words);
        }
    }
}
