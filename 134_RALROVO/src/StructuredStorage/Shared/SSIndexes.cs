/*
 * Describes table indexes: SSIndex pairs a uniqueness flag with an ordered list of column names
 * and can add itself to a schema fingerprint. SSIndexes keeps a list of them, cloning each entry
 * when built from a sequence, and finds an index by its column list.
 */
using RALROVO.Core.Persistence.Fingerprint;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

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

        internal void AddDataToFingeprint(FingerprintGenerator fingerprint)
        {
            // Unique goes in first, then either one zero byte for a null or empty column list or
            // each name in order, so reordering columns changes the fingerprint.
            fingerprint.AddData(Unique);
            if (Columns == null || Columns.Length == 0)
            {
                fingerprint.AddData((byte)0);
            }
            else
            {
                foreach (var colName in Columns)
                    fingerprint.AddData(colName);
            }
        }

        internal SSIndex Clone() => new SSIndex(Unique, SSUtils.CloneStringArray(Columns));
    }

    public class SSIndexes : IEnumerable<SSIndex>
    {
        private List<SSIndex> m_Indexes;

        public SSIndexes()
        {
            m_Indexes = new List<SSIndex>();
        }
        /// <summary>
        /// Each entry is cloned, so the new collection holds its own SSIndex objects rather than
        /// the caller's.
        /// </summary>
        public SSIndexes(IEnumerable<SSIndex> indexes)
        {
            m_Indexes = new List<SSIndex>();
            foreach (var item in indexes)
            {
                m_Indexes.Add(item.Clone());
            }
        }

        public int Count { get => m_Indexes != null ? m_Indexes.Count : 0; }
        public SSIndex this[int idx] { get => m_Indexes[idx]; }

        /// <summary>
        /// Matches only the same names in the same order, ignoring case, and returns the first such
        /// index or null; a null columnNames, or an index with null Columns, makes SequenceEqual
        /// throw.
        /// </summary>
        public SSIndex FindByColumnNames(string[] columnNames)
        {
            foreach (var index in m_Indexes)
            {
                if (index.Columns.SequenceEqual(columnNames, StringComparer.OrdinalIgnoreCase))
                    return index;
            }
            return null;
        }

        /// <summary>
        /// ReadOnlyCollection wraps the live list, so later Add calls show through it.
        /// </summary>
        public ReadOnlyCollection<SSIndex> GetReadOnlyIndexes()
        {
            return new ReadOnlyCollection<SSIndex>(m_Indexes);
        }

        public IEnumerator<SSIndex> GetEnumerator()
        {
            foreach (var item in m_Indexes)
                yield return item;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var item in m_Indexes)
                yield return item;
        }

        /// <summary>
        /// Unlike the enumerable constructor, Add stores the given instance without cloning it.
        /// </summary>
        internal void Add(SSIndex index) => m_Indexes.Add(index);
    }
}
