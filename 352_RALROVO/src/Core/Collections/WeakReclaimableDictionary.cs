/*
 * Keeps a value for each key in a ConcurrentDictionary whose keys report through IsAlive whether
 * their weakly held target still exists. Entries with dead keys stay stored until PurgeCollected
 * removes them. Keys and Values skip such entries, while Count, enumeration, CopyTo and the lookup
 * members still see them. Key matching uses the key type's own Equals and GetHashCode.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using proj = RALROVO.Core.Utility;

namespace RALROVO.Core.Collections
{
    public class WeakReclaimableDictionary<Tkey, Tvalue> : IDictionary<Tkey, Tvalue>
        where Tkey : class, IWeakReferenceProvider
    {
        private readonly ConcurrentDictionary<Tkey, Tvalue> m_InnerDictionary;

        public IDictionary<Tkey, Tvalue> AsDictionary  { get { return this; } }

        public WeakReclaimableDictionary()
        {
            m_InnerDictionary = new ConcurrentDictionary<Tkey, Tvalue>();
        }

        /// <summary>
        /// Removing entries while enumerating is allowed because ConcurrentDictionary's enumerator
        /// tolerates concurrent changes.
        /// </summary>
        public void PurgeCollected()
        {
            foreach (var item in m_InnerDictionary)
                if (!item.Key.IsAlive)
                {
                    Tvalue ov;
                    m_InnerDictionary.TryRemove(item.Key, out ov);
                }
        }

        #region IDictionary<Tkey,Tvalue> Members

        /// <summary>
        /// A key that is already present is ignored and keeps its existing value, instead of
        /// throwing.
        /// </summary>
        public void Add(Tkey key, Tvalue value)
        {
            m_InnerDictionary.TryAdd(key, value);
        }

        public bool ContainsKey(Tkey key)
        {
            return m_InnerDictionary.ContainsKey(key);
        }

        public ICollection<Tkey> Keys
        {
            // Returns a snapshot array, so later changes to the dictionary are not reflected in
            // it.
            get { return AsDictionary.Select(x => x.Key).Where(x => x.IsAlive).ToArray(); }
        }

        public bool Remove(Tkey key)
        {
            Tvalue ov;
            return m_InnerDictionary.TryRemove(key, out ov);
        }

        public bool TryGetValue(Tkey key, out Tvalue value)
        {
            return m_InnerDictionary.TryGetValue(key, out value);
        }

        public Tvalue GetOrAdd(Tkey key, Tvalue value)
        {
            return m_InnerDictionary.GetOrAdd(key, value);
        }

        public Tvalue GetOrAdd(Tkey key, Func<Tvalue> factory)
        {
            // The key passed to the inner factory is dropped, so the parameterless factory is
            // called only when the key is missing.
            return m_InnerDictionary.GetOrAdd(key, x => factory());
        }

        public Tvalue GetOrAdd(Tkey key, Func<Tkey, Tvalue> factory)
        {
            return m_InnerDictionary.GetOrAdd(key, factory);
        }

        public Tvalue AddOrUpdate(Tkey key, Func<Tkey, Tvalue> addValueFactory, Func<Tkey, Tvalue, Tvalue> updateValueFactory)
        {
            return m_InnerDictionary.AddOrUpdate(key, addValueFactory, updateValueFactory);
        }

        public bool TryAdd(Tkey key, Tvalue value)
        {
            return m_InnerDictionary.TryAdd(key, value);
        }


        public ICollection<Tvalue> Values
        {
            get { return this.Select(x=>new { key=x.Key , val = x.Value }).Where(x => x.key.IsAlive).Select(x=>x.val).ToArray(); }
        }

        public Tvalue this[Tkey key]
        {
            // Reading a missing key throws KeyNotFoundException; setting a key adds it or
            // overwrites its value.
            get { return m_InnerDictionary[key]; }
            set { m_InnerDictionary[key] = value; }
        }

        #endregion

        #region ICollection<KeyValuePair<Tkey,Tvalue>> Members

        public void Add(KeyValuePair<Tkey, Tvalue> item)
        {
            m_InnerDictionary.TryAdd(item.Key, item.Value);
        }

        public void Clear()
        {
            m_InnerDictionary.Clear();
        }

        /// <summary>
        /// Only the key is compared; the value in the pair is ignored.
        /// </summary>
        public bool Contains(KeyValuePair<Tkey, Tvalue> item)
        {
            return m_InnerDictionary.ContainsKey(item.Key);
        }

        /// <summary>
        /// The array must have room from arrayIndex for all entries, dead ones included, counted at
        /// the moment of the snapshot.
        /// </summary>
        public void CopyTo(KeyValuePair<Tkey, Tvalue>[] array, int arrayIndex)
        {
            var orig = m_InnerDictionary.ToArray();
            for (int i = 0; i < orig.Length; i++)
                array[arrayIndex + i] = new KeyValuePair<Tkey, Tvalue>(orig[i].Key, orig[i].Value);
        }

        public int Count
        {
            // Counts entries with dead keys too, so it can exceed Keys.Count.
            get { return m_InnerDictionary.Count; }
        }

        /// <summary>
        /// Removes by key alone, whatever value the pair carries.
        /// </summary>
        public bool Remove(KeyValuePair<Tkey, Tvalue> item)
        {
            return AsDictionary.Remove(item.Key);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region IEnumerable<KeyValuePair<Tkey,Tvalue>> Members

        public IEnumerator<KeyValuePair<Tkey, Tvalue>> GetEnumerator()
        {
            return m_InnerDictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
