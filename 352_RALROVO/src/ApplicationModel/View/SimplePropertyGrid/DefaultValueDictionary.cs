/*
 * Wraps another dictionary and forwards every member to it. Only the indexer getter differs:
 * reading a missing key yields default(TValue) instead of throwing.
 */
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// A dictionary over a wrapped one whose indexer gives the default value for a missing key
    /// (the property views find the views of their stack by name through it).
    /// </summary>
    public class DefaultValueDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Starts as an empty Dictionary and can be replaced; every member reads it at call time.
        /// </summary>
        public IDictionary<TKey, TValue> Wrapped { get; set; } = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                // E.g. a missing key reads as null for a reference type and as 0 for int. Callers
                // that must tell a missing key from a stored default use TryGetValue or
                // ContainsKey.
                return Wrapped.TryGetValue(key, out value) ? value : default(TValue);
            }
            // Adds the key or overwrites its value; a missing key never throws here.
            set { Wrapped[key] = value; }
        }

        public ICollection<TKey> Keys { get { return Wrapped.Keys; } }
        public ICollection<TValue> Values { get { return Wrapped.Values; } }
        public int Count { get { return Wrapped.Count; } }
        public bool IsReadOnly { get { return Wrapped.IsReadOnly; } }
        public void Add(TKey key, TValue value) { Wrapped.Add(key, value); }
        public void Add(KeyValuePair<TKey, TValue> item) { Wrapped.Add(item); }
        public void Clear() { Wrapped.Clear(); }
        public bool Contains(KeyValuePair<TKey, TValue> item) { return Wrapped.Contains(item); }
        public bool ContainsKey(TKey key) { return Wrapped.ContainsKey(key); }
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { Wrapped.CopyTo(array, arrayIndex); }
        public bool Remove(TKey key) { return Wrapped.Remove(key); }
        public bool Remove(KeyValuePair<TKey, TValue> item) { return Wrapped.Remove(item); }
        public bool TryGetValue(TKey key, out TValue value) { return Wrapped.TryGetValue(key, out value); }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return Wrapped.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
