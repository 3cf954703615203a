/*
 * Wraps a string-to-string dictionary as a favorite record whose equality and hash depend only on
 * its key/value pairs, not on insertion order. Every mutating member forwards to the inner
 * dictionary and clears the cached-hash flag when the contents may have changed. GetHashCode
 * recomputes the hash lazily from a key-sorted copy, so two records holding the same pairs hash
 * alike. Equals compares pair by pair, which makes records usable as keys in hash-based
 * collections.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Logging;
using RALROVO.Core.Collections;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.Server.Favorites
{
    public class FavoriteRecord : IDictionary<string, string>
    {
        /// <summary>
        /// Cached hash, meaningful only while m_HashIsValid is true; it is 0 for a new empty
        /// record.
        /// </summary>
        private int m_Hash;
        private bool m_HashIsValid;
        private IDictionary<string, string> m_Dict;


        public FavoriteRecord()
        {
            m_Dict = new Dictionary<string, string>();
            m_Hash = 0;
            m_HashIsValid = true;
        }
        /// <summary>
        /// With useAsRef true the record uses the caller's dictionary instance directly, and a null
        /// source falls back to a new empty dictionary. With useAsRef false a null source makes the
        /// Dictionary copy constructor throw before the fallback is reached.
        /// </summary>
        public FavoriteRecord(Dictionary<string, string> source, bool useAsRef)
        {
            m_Dict = (useAsRef ? source : new Dictionary<string, string>(source)) ?? new Dictionary<string, string>();

            m_Hash = 0;
            // An empty dictionary keeps the preset hash of 0, so the flag can start valid; any
            // entries force a recompute on first use.
            m_HashIsValid = m_Dict.Count == 0;
        }

        public void Add(string key, string value)
        {
            m_Dict.Add(key, value);
            m_HashIsValid = false;
        }

        public override int GetHashCode()
        {
            if (!m_HashIsValid)
            {
                // Sorting by key makes the result independent of insertion order. For example,
                // {"b":"2","a":"1"} fills the array as [hash("a"), hash("1"), hash("b"),
                // hash("2")].
                var ordered = new SortedDictionary<string, string>(m_Dict);

                int j = 0;
                int[] hashCodes = new int[2 * ordered.Count];
                foreach (KeyValuePair<string, string> item in ordered)
                {
                    hashCodes[j] = item.Key.GetHashCode();
                    // A null value contributes 0 instead of throwing.
                    hashCodes[j + 1] = item.Value?.GetHashCode() ?? 0;

                    j += 2;
                }

                m_Hash = HashUtils.CombineHashCodes(hashCodes);
                m_HashIsValid = true;
            }

            return m_Hash;
        }

        public override bool Equals(Object obj)
        {
            FavoriteRecord other = obj as FavoriteRecord;
            if (other == null)
                return false;

            // Equal counts, with every key of this record found in the other holding the same
            // value, means the two key sets are identical.
            if (other.m_Dict.Count != m_Dict.Count)
                return false;

            foreach (KeyValuePair<string, string> entry in m_Dict)
            {
                string value;
                if (!other.m_Dict.TryGetValue(entry.Key, out value))
                    return false;

                // Uses string equality, so two null values count as equal.
                if (entry.Value != value)
                    return false;
            }

            return true;
        }




        #region IDictionary<string, string> Members

        public bool ContainsKey(string key)
        {
            return m_Dict.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            bool removed = m_Dict.Remove(key);

            if (removed)
                m_HashIsValid = false;

            return removed;
        }

        public bool TryGetValue(string key, out string value)
        {
            return m_Dict.TryGetValue(key, out value);
        }

        ICollection<string> IDictionary<string, string>.Keys
        {
            get { return m_Dict.Keys; }
        }

        public ICollection<string> Values
        {
            get { return m_Dict.Values; }
        }

        public string this[string key]
        {
            get
            {
                return m_Dict[key];
            }
            set
            {
                m_Dict[key] = value;
                m_HashIsValid = false;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string, string>> Members

        public void Add(KeyValuePair<string, string> item)
        {
            m_Dict.Add(item.Key, item.Value);
            m_HashIsValid = false;
        }

        public void Clear()
        {
            // Clearing an empty record leaves the cached hash valid, because nothing changed.
            if (m_Dict.Count > 0)
            {
                m_Dict.Clear();
                m_HashIsValid = false;
            }
        }

        public bool Contains(KeyValuePair<string, string> item)
        {
            string value;
            return (m_Dict.TryGetValue(item.Key, out value) && item.Value == value);
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            m_Dict.CopyTo(array, arrayIndex);
        }

        int ICollection<KeyValuePair<string, string>>.Count
        {
            get { return m_Dict.Count; }
        }

        public bool IsReadOnly
        {
            get { return m_Dict.IsReadOnly; }
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            bool removed = ((ICollection<KeyValuePair<string, string>>)m_Dict).Remove(item);

            if (removed)
                m_HashIsValid = false;

            return removed;
        }

        #endregion

        #region IEnumerable<KeyValuePair<string, string>> Members

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return m_Dict.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_Dict.GetEnumerator();
        }

        #endregion
    }
}
