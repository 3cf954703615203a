/*
 * Routes every write and every indexer read of a dictionary through virtual hooks so that a
 * derived class can react to them, while other reads go straight to the wrapped dictionary. The
 * wrapped instance can be exchanged through a generic or a non-generic property.
 */
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Core.Collections
{
    /// <summary>
    /// A dictionary over the one in <see cref="Wrapped"/>: every change goes through the
    /// overridable AddItem/SetItem/RemoveItem/ClearItems, every read of a value through GetItem,
    /// so a derived class can observe them (their result is what the derived class reports).
    /// </summary>
    public class DictionaryWrapper<Tkey, Tvalue> : IDictionary<Tkey, Tvalue>, IDictionaryWrapper<Tkey, Tvalue>
    {
        private IDictionary<Tkey, Tvalue> m_Wrapped;

        public IDictionary<Tkey, Tvalue> Wrapped
        {
            get { return m_Wrapped; }
            set { m_Wrapped = value; }
        }

        IDictionary IDictionaryWrapper.Wrapped
        {
            // Returns null when the wrapped dictionary does not implement the non-generic
            // IDictionary; the setter throws InvalidCastException for a dictionary of other key or
            // value types.
            get { return m_Wrapped as IDictionary; }
            set { m_Wrapped = (IDictionary<Tkey, Tvalue>)value; }
        }

        protected virtual object GetItem(Tkey key)
        {
            // A missing key fails the way the wrapped dictionary's indexer does. TryGetValue and
            // the Keys and Values views never pass through this hook.
            return m_Wrapped[key];
        }

        protected virtual object AddItem(Tkey key, Tvalue value)
        {
            m_Wrapped.Add(key, value);
            // The base hooks return null, and the public members below discard the returned
            // object.
            return null;
        }

        protected virtual object SetItem(Tkey key, Tvalue value)
        {
            m_Wrapped[key] = value;
            return null;
        }

        protected virtual object RemoveItem(Tkey key)
        {
            m_Wrapped.Remove(key);
            return null;
        }

        protected virtual object ClearItems()
        {
            m_Wrapped.Clear();
            return null;
        }

        public Tvalue this[Tkey key]
        {
            // The hook returns object, so a value of another type returned by an override fails
            // this cast.
            get { return (Tvalue)GetItem(key); }
            set { SetItem(key, value); }
        }

        public ICollection<Tkey> Keys { get { return m_Wrapped.Keys; } }

        public ICollection<Tvalue> Values { get { return m_Wrapped.Values; } }

        public int Count { get { return m_Wrapped.Count; } }

        public bool IsReadOnly { get { return m_Wrapped.IsReadOnly; } }

        public void Add(Tkey key, Tvalue value)
        {
            AddItem(key, value);
        }

        public bool ContainsKey(Tkey key)
        {
            return m_Wrapped.ContainsKey(key);
        }

        public bool Remove(Tkey key)
        {
            // The key is checked first so that RemoveItem only ever sees present keys, and a miss
            // returns false without calling the hook.
            if (!m_Wrapped.ContainsKey(key)) return false;
            RemoveItem(key);
            return true;
        }

        public bool TryGetValue(Tkey key, out Tvalue value)
        {
            return m_Wrapped.TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<Tkey, Tvalue> item)
        {
            AddItem(item.Key, item.Value);
        }

        public void Clear()
        {
            ClearItems();
        }

        public bool Contains(KeyValuePair<Tkey, Tvalue> item)
        {
            return m_Wrapped.Contains(item);
        }

        public void CopyTo(KeyValuePair<Tkey, Tvalue>[] array, int arrayIndex)
        {
            m_Wrapped.CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<Tkey, Tvalue> item)
        {
            // The pair must match both key and value, but the removal itself is by key.
            if (!m_Wrapped.Contains(item)) return false;
            RemoveItem(item.Key);
            return true;
        }

        public IEnumerator<KeyValuePair<Tkey, Tvalue>> GetEnumerator()
        {
            return m_Wrapped.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Wrapped.GetEnumerator();
        }
    }
}
