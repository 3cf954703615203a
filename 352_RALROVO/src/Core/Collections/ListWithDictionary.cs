using System.Collections.Generic;

namespace RALROVO.Core.Collections {
	// This class defines a generic key-value list collection
	public class ListWithDictionary<TKey, TValue> : List<TValue> {

		// Instance fields
		private Dictionary<TKey, TValue> m_Dictionary = new Dictionary<TKey, TValue>();

		// Properties
		public Dictionary<TKey, TValue> Dictionary {
			get { return m_Dictionary; }
		}

		// Construction
		public ListWithDictionary() { }

		// Adding an item
		public void Add(TKey key, TValue value) {
			// The dictionary is written first so a duplicate key throws before the list is
			// changed.
			m_Dictionary.Add(key, value);
			base.Add(value);
		}

		// Removing an item
		public void Remove(TKey key) {
			TValue value = (TValue) m_Dictionary[key];
			m_Dictionary.Remove(key);
			// List removal takes the first equal value, which may be another key's entry if values
			// repeat.
			base.Remove(value);
		}

		// Clearing all items
		public void Clear() {
			// This hides List.Clear rather than overriding it, so clearing through a List
			// reference leaves the dictionary filled.
			m_Dictionary.Clear();
			base.Clear();
		}

		// Checking if a key exists
		public bool ContainsKey(TKey key) {
			return m_Dictionary.ContainsKey(key);
		}

		// Attempting to get an item by key
		public bool TryGetValue(TKey key, out TValue value) {
			value = default(TValue);
			if(m_Dictionary.ContainsKey(key)) {
				value = m_Dictionary[key];
				return true;
			}
			return false;
		}

		// Getting an item by key
		public TValue GetValue(TKey key) {
			return m_Dictionary[key];
		}
	}
}
