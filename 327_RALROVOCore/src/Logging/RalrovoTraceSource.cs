/*
 * Gives each logger category name a sequential integer id and a shortened display name. Middle
 * namespace segments are abbreviated to one lowercase letter until the name fits a reserved
 * length. Short names that collide get a "~n" suffix so each stays unique, and the longest short
 * name seen is tracked.
 */
using System;
using System.Threading;

namespace RALROVO.Core.Logging
{
    public class LoggerCategoriesNames
    {
        /// <summary>
        /// `Name` is the full category string as passed in; `ShortName` is the abbreviated,
        /// possibly suffixed, form.
        /// </summary>
        public readonly string Name;
        public readonly string ShortName;

        public LoggerCategoriesNames(string name, string shortName)
        {
            this.Name = name;
            this.ShortName = shortName;
        }
    }

    public class LoggerCategories
    {
        int m_ReservedLength;
        System.Collections.Generic.Dictionary<int, LoggerCategoriesNames> m_IdToNames;
        System.Collections.Generic.Dictionary<string, int> m_NameToId;
        /// <summary>
        /// Counts how many categories produced each unshortened short name; it drives the "~n"
        /// suffix.
        /// </summary>
        System.Collections.Generic.Dictionary<string, int> m_ShortNameToOccurCount;
        /// <summary>
        /// Incremented before use, so the first category gets id 1.
        /// </summary>
        int m_LastId;
        int m_MaxShortNameLength;

        public int MaxShortNameLength
        {
            get { return m_MaxShortNameLength; }
        }

        internal LoggerCategories(int reservedLength)
        {
            m_LastId = 0;
            m_ReservedLength = reservedLength;
            m_IdToNames = new System.Collections.Generic.Dictionary<int, LoggerCategoriesNames>();
            m_NameToId = new System.Collections.Generic.Dictionary<string, int>();
            m_ShortNameToOccurCount = new System.Collections.Generic.Dictionary<string, int>();
            m_MaxShortNameLength = 0;
        }

        /// <summary>
        /// Returns null for an id that `GetOrAdd` never issued.
        /// </summary>
        internal LoggerCategoriesNames GetNames(int categoryId)
        {
            LoggerCategoriesNames result;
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
                result = System.Threading.Interlocked.Increment(ref m_LastId);
                string shortName = ShortenClassFullpath(category, m_ReservedLength);

                int occurCount;
                // Collision example with reservedLength 3: "A.Bb.C" and "A.Bc.C" both shorten to
                // "A.b.C". The second one finds a count of 1, which becomes 2, giving "A.b.C~2"; a
                // third would get "~3".
                if (m_ShortNameToOccurCount.TryGetValue(shortName, out occurCount))
                {
                    ++occurCount;
                    m_ShortNameToOccurCount[shortName] = occurCount;
                    shortName = $"{shortName}~{occurCount}";
                }
                else
                {
                    m_ShortNameToOccurCount.Add(shortName, 1);
                }

                m_IdToNames.Add(result, new LoggerCategoriesNames(category, shortName));
                m_NameToId.Add(category, result);
                // The maximum is measured after the suffix is added, so it covers the displayed
                // form.
                if (shortName.Length > this.MaxShortNameLength)
                {
                    m_MaxShortNameLength = shortName.Length;
                }
            }
            return result;
        }

        /// <summary>
        /// Null or whitespace gives an empty string, and a name already within `reservedLength` is
        /// returned unchanged.
        /// </summary>
        internal static string ShortenClassFullpath(string category, int reservedLength)
        {
            if (System.String.IsNullOrWhiteSpace(category))
                return System.String.Empty;
            if (category.Length <= reservedLength)
                return category;

            // Running estimate of the joined length; shortening a segment to one character removes
            // (length - 1) characters.
            int charactersChence = category.Length;
            var fullNameParts = category.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            // Walks from the second-to-last segment toward the second. The first and last segments
            // are never shortened, so the result can still exceed `reservedLength`. Example with
            // 20: "Root.Network.Server.Worker.Conn" (31) becomes "Root.n.s.w.Conn" (15).
            for (int i = fullNameParts.Length - 2; (i > 0) && (charactersChence > reservedLength); --i)
            {
                charactersChence -= fullNameParts[i].Length - 1;
                fullNameParts[i] = fullNameParts[i].Substring(0, 1).ToLower();
            }
            string result = String.Join(".", fullNameParts);
            return result;
        }
    }
}
