// The two dictionaries a data point table item's metadata is built of (DpTableItem.Initialize), written from
// that caller: its definition's metadata seen through a layer of its own (StackedDictionary) and handed out read-only
// (ReadOnlyDictionary).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.Collections.Specialized
{
    /// <summary>
    /// A layer over <see cref="Wrapped"/>: a key set here hides the wrapped one; the rest read through. Writes and
    /// removals touch this layer only.
    /// </summary>
    public class StackedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Holds only this layer's own entries. No member of this class writes to Wrapped.
        /// </summary>
        private readonly Dictionary<TKey, TValue> m_Layer = new Dictionary<TKey, TValue>();

        public IDictionary<TKey, TValue> Wrapped { get; set; }

        /// <summary>
        /// These are the wrapped entries whose keys the layer does not hide; a null Wrapped yields
        /// none. Count and enumeration use this so that no key appears twice.
        /// </summary>
        private IEnumerable<KeyValuePair<TKey, TValue>> WrappedOnly =>
            (Wrapped ?? Enumerable.Empty<KeyValuePair<TKey, TValue>>()).Where(pair => !m_Layer.ContainsKey(pair.Key));

        public TValue this[TKey key]
        {
            // The lookup tries the layer first, then Wrapped. A key found in neither throws, with
            // the key's text as the message.
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException(key?.ToString());
            set => m_Layer[key] = value;
        }

        public ICollection<TKey> Keys => this.Select(pair => pair.Key).ToList();

        public ICollection<TValue> Values => this.Select(pair => pair.Value).ToList();

        /// <summary>
        /// For example, a layer {a, b} over a wrapped {b, c} gives 2 + 1 = 3, because b is counted
        /// only once, from the layer.
        /// </summary>
        public int Count => m_Layer.Count + WrappedOnly.Count();

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value) => m_Layer.Add(key, value);

        public void Add(KeyValuePair<TKey, TValue> item) => m_Layer.Add(item.Key, item.Value);

        public void Clear() => m_Layer.Clear();

        public bool Contains(KeyValuePair<TKey, TValue> item) => TryGetValue(item.Key, out var value) && Equals(value, item.Value);

        /// <summary>
        /// A key only in Wrapped still counts as present, even though Remove cannot take it away.
        /// </summary>
        public bool ContainsKey(TKey key) => m_Layer.ContainsKey(key) || (Wrapped?.ContainsKey(key) ?? false);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => this.ToList().CopyTo(array, arrayIndex);

        /// <summary>
        /// Removing a key that is set only in Wrapped returns false and leaves the key visible.
        /// Removing a layer key uncovers any wrapped value with the same key.
        /// </summary>
        public bool Remove(TKey key) => m_Layer.Remove(key);

        /// <summary>
        /// The pair must match the value seen now, which may come from Wrapped. Only the layer is
        /// then changed, so a match found only in Wrapped still returns false.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && m_Layer.Remove(item.Key);

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (m_Layer.TryGetValue(key, out value))
                return true;
            if (Wrapped != null)
                return Wrapped.TryGetValue(key, out value);
            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Layer entries come first, then the wrapped entries the layer does not hide.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => m_Layer.Concat(WrappedOnly).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// <see cref="Wrapped"/> seen read-only: a write throws.
    /// </summary>
    public class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Every read goes to Wrapped, so it must be set before first use, and changes made to
        /// Wrapped show through here.
        /// </summary>
        public IDictionary<TKey, TValue> Wrapped { get; set; }

        public TValue this[TKey key]
        {
            get => Wrapped[key];
            // Every mutating member throws NotSupportedException, whatever the key or state.
            set => throw new NotSupportedException();
        }

        public ICollection<TKey> Keys => Wrapped.Keys;

        public ICollection<TValue> Values => Wrapped.Values;

        public int Count => Wrapped.Count;

        public bool IsReadOnly => true;

        public void Add(TKey key, TValue value) => throw new NotSupportedException();

        public void Add(KeyValuePair<TKey, TValue> item) => throw new NotSupportedException();

        public void Clear() => throw new NotSupportedException();

        public bool Contains(KeyValuePair<TKey, TValue> item) => Wrapped.Contains(item);

        public bool ContainsKey(TKey key) => Wrapped.ContainsKey(key);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => Wrapped.CopyTo(array, arrayIndex);

        public bool Remove(TKey key) => throw new NotSupportedException();

        public bool Remove(KeyValuePair<TKey, TValue> item) => throw new NotSupportedException();

        public bool TryGetValue(TKey key, out TValue value) => Wrapped.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => Wrapped.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
