/*
 * Describes a table index as a uniqueness flag plus an ordered list of column names. SSIndexes
 * holds such indexes in a list that can be enumerated, read by position and searched by column
 * list. Indexes passed to its constructor are stored as clones, while Add stores the given
 * instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RALROVO.Core.Persistence.Fingerprint;

namespace RALROVO.StructuredStorage.Shared
{
    public class SSIndex
    {
        public readonly bool Unique;

        public readonly string[] Columns;

        public SSIndex(bool unique, string[] columns)
        {
            Unique = unique;
            Columns = columns;
        }

        /// <summary>
        /// Adds Unique and then each column name in order, so column order changes the fingerprint.
        /// A single zero byte stands for a null or empty column list, so those two cases give the
        /// same data.
        /// </summary>
        internal void AddDataToFingeprint(FingerprintGenerator fingerprint)
        {
            fingerprint.AddData(Unique);
            if (Columns == null || Columns.Length == 0)
            {
                fingerprint.AddData((byte)0);
                return;
            }
            foreach (var column in Columns)
            {
                fingerprint.AddData(column);
            }
        }

        internal SSIndex Clone()
        {
            return new SSIndex(this.Unique, SSUtils.CloneStringArray(this.Columns));
        }
    }

    public class SSIndexes : IEnumerable<SSIndex>
    {
        List<SSIndex> m_Indexes;

        public SSIndexes()
        {
            m_Indexes = new List<SSIndex>();
        }

        /// <summary>
        /// Stores the copies made by SSIndex.Clone, not the given instances.
        /// </summary>
        public SSIndexes(IEnumerable<SSIndex> indexes)
        {
            m_Indexes = new List<SSIndex>();
            foreach (var idx in indexes)
            {
                m_Indexes.Add(idx.Clone());
            }
        }

        public int Count
        {
            get { return m_Indexes != null ? m_Indexes.Count : 0; }
        }

        public SSIndex this[int idx]
        {
            get { return m_Indexes[idx]; }
        }

        /// <summary>
        /// Returns the first index whose columns equal columnNames in the same order, compared with
        /// case-insensitive ordinal comparison, or null if there is none. For example, {"A","B"}
        /// matches ["a","b"] but not ["b","a"].
        /// </summary>
        public SSIndex FindByColumnNames(string[] columnNames)
        {
            foreach (var idx in m_Indexes)
            {
                if (idx.Columns.SequenceEqual(columnNames, System.StringComparer.OrdinalIgnoreCase))
                {
                    return idx;
                }
            }
            return null;
        }

        /// <summary>
        /// Wraps the live list, so indexes added later through Add show up in the returned
        /// collection.
        /// </summary>
        public ReadOnlyCollection<SSIndex> GetReadOnlyIndexes()
        {
            return new ReadOnlyCollection<SSIndex>(m_Indexes);
        }

        public IEnumerator<SSIndex> GetEnumerator()
        {
            foreach (var i in m_Indexes) { yield return i; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var i in m_Indexes) { yield return i; }
        }

        internal void Add(SSIndex index)
        {
            m_Indexes.Add(index);
        }
    }
}
