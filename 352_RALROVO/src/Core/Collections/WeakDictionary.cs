/*
 * Maps class-typed keys to values, holding each key only through a WeakReferenceKey wrapper inside
 * a ConcurrentDictionary. Adds wrap the caller's key; the Tkey-typed views (Keys, Values,
 * enumeration) read each wrapper's Target and drop entries whose key is gone. Dead entries stay in
 * the inner dictionary and in Count until PurgeCollected removes them. The same store is also
 * exposed through a second interface keyed by the wrappers themselves.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace RALROVO.Core.Collections
{
	public class WeakDictionary<Tkey, Tvalue> : IDictionary<Tkey, Tvalue>, IDictionary<WeakReferenceKey<Tkey>, Tvalue> where Tkey : class
	{
		/// <summary>
		/// Keys are typed object so both wrappers and raw keys can be passed to lookups; every
		/// stored key is a WeakReferenceKey, which the casts below rely on.
		/// </summary>
		readonly ConcurrentDictionary<object, Tvalue> m_InnerDictionary;

		public IDictionary<Tkey, Tvalue> AsDictionary { get { return this; } }
		public IDictionary<WeakReferenceKey<Tkey>, Tvalue> AsWeakDictionary { get { return this; } }

		public WeakDictionary()
		{
			m_InnerDictionary = new ConcurrentDictionary<object, Tvalue>();
		}
		public WeakDictionary(TimeSpan ts, TaskScheduler shd) : this()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Copies the entries into an array so callers can enumerate while other threads add or
		/// remove.
		/// </summary>
		KeyValuePair<object, Tvalue>[] GetSnapshot()
		{
			return m_InnerDictionary.ToArray();
		}

		/// <summary>
		/// The first pass scans a copy and collects wrappers whose target is no longer alive; the
		/// second removes them. An entry that another thread has already removed just makes
		/// TryRemove return false.
		/// </summary>
		public void PurgeCollected()
		{
			List<WeakReferenceKey<Tkey>> uncollected = new List<WeakReferenceKey<Tkey>>();
			foreach(var item in m_InnerDictionary.ToArray())
			{
				var weakref = (WeakReferenceKey<Tkey>)item.Key;
				if(!weakref.IsAlive)
				{
					uncollected.Add(weakref);
				}
			}
			foreach(var item in uncollected)
			{
				Tvalue discard;
				m_InnerDictionary.TryRemove(item, out discard);
			}
		}

		#region Dictionary<Tkey, Tvalue> Members

		/// <summary>
		/// Uses TryAdd, so adding a key that is already present keeps the existing value and
		/// reports nothing.
		/// </summary>
		public void Add(Tkey key, Tvalue value)
		{
			m_InnerDictionary.TryAdd(new WeakReferenceKey<Tkey>(key), value);
		}

		public bool ContainsKey(Tkey key)
		{
			// The key is passed unwrapped; whether it matches a stored wrapper depends on how
			// WeakReferenceKey defines equality and hashing.
			return m_InnerDictionary.ContainsKey(key);
		}

		public ICollection<Tkey> Keys
		{
			get
			{
				// Reads targets from a snapshot and skips null ones, so collected keys never
				// appear; the result is a copied array, not a live view.
				return GetSnapshot().Select(x => ((WeakReferenceKey<Tkey>)x.Key).Target).Where(x => x != null).ToArray();
			}
		}

		public bool Remove(Tkey key)
		{
			Tvalue discard;
			return m_InnerDictionary.TryRemove(key, out discard);
		}

		public bool TryGetValue(Tkey key, out Tvalue value)
		{
			return m_InnerDictionary.TryGetValue(key, out value);
		}

		public Tvalue GetOrAdd(Tkey key, Tvalue value)
		{
			return m_InnerDictionary.GetOrAdd(new WeakReferenceKey<Tkey>(key), value);
		}

		public Tvalue GetOrAdd(Tkey key, Func<Tvalue> factory)
		{
			// Adapts the parameterless factory to the key-taking signature; as with any
			// ConcurrentDictionary factory, it can run more than once under contention.
			return m_InnerDictionary.GetOrAdd(new WeakReferenceKey<Tkey>(key), (object x) => factory());
		}

		public Tvalue GetOrAdd(Tkey key, Func<object, Tvalue> factory)
		{
			return m_InnerDictionary.GetOrAdd(new WeakReferenceKey<Tkey>(key), factory);
		}

		public Tvalue GetOrAdd(WeakReferenceKey<Tkey> key, Tvalue value)
		{
			return m_InnerDictionary.GetOrAdd(key, value);
		}

		public Tvalue GetOrAdd(WeakReferenceKey<Tkey> key, Func<Tvalue> factory)
		{
			return m_InnerDictionary.GetOrAdd(key,(object x) => factory());
		}

		public Tvalue GetOrAdd(WeakReferenceKey<Tkey> key, Func<object, Tvalue> factory)
		{
			return m_InnerDictionary.GetOrAdd(key, factory);
		}

		public Tvalue AddOrUpdate(Tkey key, Func<object, Tvalue> addValueFactory, Func<object, Tvalue, Tvalue> updateValueFactory)
		{
			return m_InnerDictionary.AddOrUpdate(new WeakReferenceKey<Tkey>(key), addValueFactory, updateValueFactory);
		}

		public Tvalue AddOrUpdate(WeakReferenceKey<Tkey> key, Func<object, Tvalue> addValueFactory, Func<object, Tvalue, Tvalue> updateValueFactory)
		{
			return m_InnerDictionary.AddOrUpdate(key, addValueFactory, updateValueFactory);
		}
		public bool TryAdd(Tkey key, Tvalue value)
		{
			return m_InnerDictionary.TryAdd(new WeakReferenceKey<Tkey>(key), value);
		}
		public bool TryAdd(WeakReferenceKey<Tkey> key, Tvalue value)
		{
			return m_InnerDictionary.TryAdd(key, value);
		}

		public ICollection<Tvalue> Values
		{
			get
			{
				// Each value is paired with its key's target before filtering, so only values
				// whose key is alive remain; entries (A→1, collected→2) give [1].
				return GetSnapshot().Select(x => new {key = ((WeakReferenceKey<Tkey>)x.Key).Target, val = x.Value })
					.Where(x => x.key != null)
					.Select(x => x.val).ToArray();
			}
		}

		public Tvalue this[Tkey key]
		{
			get
			{
				return m_InnerDictionary[key];
			}
			set
			{
				// The setter wraps the key while the getter passes it raw, so a set adds or
				// replaces through a new wrapper.
				m_InnerDictionary[new WeakReferenceKey<Tkey>(key)] = value;
			}
		}
		#endregion
		#region ICollection<KeyValuePair<Tkey,Tvalue>> Members

		public void Add(KeyValuePair<Tkey, Tvalue> item)
		{
			m_InnerDictionary.TryAdd(new WeakReferenceKey<Tkey>(item.Key), item.Value);
		}

		public void Clear()
		{
			m_InnerDictionary.Clear();
		}

		public bool Contains(KeyValuePair<Tkey, Tvalue> item)
		{
			// Checks the key only; the pair's value is not compared.
			return m_InnerDictionary.ContainsKey(item.Key);
		}

		public void CopyTo(KeyValuePair<Tkey, Tvalue>[] array, int arrayIndex)
		{
			var snapshot = m_InnerDictionary.ToArray();
			// Stops at the end of the target array rather than throwing, and copies dead entries
			// too, with a null key.
			for(int i = 0; i < snapshot.Length && arrayIndex + i < array.Length; i++)
			{
				array[arrayIndex + i] = new KeyValuePair<Tkey, Tvalue>(((WeakReferenceKey<Tkey>)snapshot[i].Key).Target, snapshot[i].Value);
			}
		}

		public int Count
		{
			// Includes dead entries until PurgeCollected runs, so it can exceed the number of
			// items enumerated.
			get { return m_InnerDictionary.Count; }
		}

		public bool Remove(KeyValuePair<Tkey, Tvalue> item)
		{
			// Removes by key alone, ignoring the pair's value.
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
			// Entries whose key has been collected are skipped.
			return GetSnapshot().Select(x => new KeyValuePair<Tkey, Tvalue>(((WeakReferenceKey<Tkey>)x.Key).Target, x.Value)).Where(x => x.Key != null).GetEnumerator();
		}
		#endregion



		#region IDictionary<WeakReferenceKey<Tkey>,Tvalue> Members

		public void Add(WeakReferenceKey<Tkey> key, Tvalue value)
		{
			m_InnerDictionary.TryAdd(key, value);
		}

		public bool ContainsKey(WeakReferenceKey<Tkey> key)
		{
			return m_InnerDictionary.ContainsKey(key);
		}

		ICollection<WeakReferenceKey<Tkey>> IDictionary<WeakReferenceKey<Tkey>, Tvalue>.Keys
		{
			get { throw new NotImplementedException(); }
		}

		public bool Remove(WeakReferenceKey<Tkey> key)
		{
			Tvalue discard;
			return m_InnerDictionary.TryRemove(key, out discard);
		}

		public bool TryGetValue(WeakReferenceKey<Tkey> key, out Tvalue value)
		{
			return m_InnerDictionary.TryGetValue(key, out value);
		}

		public Tvalue this[WeakReferenceKey<Tkey> key]
		{
			get
			{
				return m_InnerDictionary[key];
			}
			set
			{
				m_InnerDictionary[key] = value;
			}
		}

		void ICollection<KeyValuePair<WeakReferenceKey<Tkey>, Tvalue>>.Add(KeyValuePair<WeakReferenceKey<Tkey>, Tvalue> item)
		{
			throw new NotImplementedException();
		}

		void ICollection<KeyValuePair<WeakReferenceKey<Tkey>, Tvalue>>.Clear()
		{
			throw new NotImplementedException();
		}

		bool ICollection<KeyValuePair<WeakReferenceKey<Tkey>, Tvalue>>.Contains(KeyValuePair<WeakReferenceKey<Tkey>, Tvalue> item)
		{
			throw new NotImplementedException();
		}

		void ICollection<KeyValuePair<WeakReferenceKey<Tkey>, Tvalue>>.CopyTo(KeyValuePair<WeakReferenceKey<Tkey>, Tvalue>[] array, int arrayIndex)
		{
			throw new NotImplementedException();
		}

		int ICollection<KeyValuePair<WeakReferenceKey<Tkey>, Tvalue>>.Count
		{
			get { throw new NotImplementedException(); }
		}

		bool ICollection<KeyValuePair<WeakReferenceKey<Tkey>, Tvalue>>.IsReadOnly
		{
			get { throw new NotImplementedException(); }
		}

		bool ICollection<KeyValuePair<WeakReferenceKey<Tkey>, Tvalue>>.Remove(KeyValuePair<WeakReferenceKey<Tkey>, Tvalue> item)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region IEnumerable<KeyValuePair<WeakReferenceKey<Tkey>,Tvalue>> Members

		IEnumerator<KeyValuePair<WeakReferenceKey<Tkey>, Tvalue>> IEnumerable<KeyValuePair<WeakReferenceKey<Tkey>, Tvalue>>.GetEnumerator()
		{
			// Yields the wrappers themselves, so dead entries are included here.
			return GetSnapshot().Select(x=>new KeyValuePair<WeakReferenceKey<Tkey>,Tvalue>( (WeakReferenceKey<Tkey>) x.Key, x.Value)).GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Forwards to the Tkey-typed enumerator, so non-generic enumeration also skips dead
			// keys.
			return this.GetEnumerator();
		}

		#endregion
	}
}
