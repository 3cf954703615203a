/*
 * Exposes the shared KeyManager record map through the dictionary interface. Each PropertyKey's
 * value is stored on its KeyManagerPropertyRecord, not in a table of this class's own, so every
 * instance sees the same state through KeyManager.m_KeyMap. Writes find or create the record and
 * then store the value on it. Removal sets the value back to PropertyDefinitionBase.UnsetValue and
 * leaves the record in place. Reads treat UnsetValue as absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
	/// <summary>
	/// Provides a dictionary accessor for data sitting behind the KeyManager. Useful for 
	/// forcing condition evaluation and such without the need to compare full property sets.
	/// </summary>
	internal class KeyManagerDictionaryAccessor : IDictionary<PropertyKey, object>
	{
		public KeyManagerDictionaryAccessor()
		{
		}

		/// <summary>
		/// Adding a key that already has a record overwrites its value rather than failing. A key
		/// with no record gets one from PropertyKey.CreateRecord, which goes through
		/// KeyManager.GetCreateRecord.
		/// </summary>
		public void Add(PropertyKey key, object value)
		{
			object rec = null;
			if (!KeyManager.m_KeyMap.TryGetValue(key, out rec))
				rec = PropertyKey.CreateRecord(key.Target, key.Property);
			((KeyManagerPropertyRecord)rec).Value = value;
		}

		public bool ContainsKey(PropertyKey key)
		{
			object rec = null;
			if (!KeyManager.m_KeyMap.TryGetValue(key, out rec)) return false;
			// A record can exist while holding UnsetValue, for example after Remove, so the record
			// being present does not mean the key is set. The check compares object references.
			return !(((KeyManagerPropertyRecord)rec).Value == PropertyDefinitionBase.UnsetValue);
		}

		public ICollection<PropertyKey> Keys { get { throw new NotImplementedException(); } }

		public bool Remove(PropertyKey key)
		{
			object rec = null;
			// Returns true whenever a record exists, even if its value was already UnsetValue.
			if (!KeyManager.m_KeyMap.TryGetValue(key, out rec)) return false;
			((KeyManagerPropertyRecord)rec).Value = PropertyDefinitionBase.UnsetValue;
			return true;
		}

		public bool TryGetValue(PropertyKey key, out object value)
		{
			if (KeyManager.m_KeyMap.TryGetValue(key, out value))
			{
				// The out parameter first receives the record and is then replaced by the value
				// stored on it.
				value = ((KeyManagerPropertyRecord)value).Value;
				return !(value == PropertyDefinitionBase.UnsetValue);
			}
			// A miss reports UnsetValue rather than null.
			value = PropertyDefinitionBase.UnsetValue;
			return false;
		}

		public ICollection<object> Values { get { throw new NotImplementedException(); } }

		public object this[PropertyKey key]
		{
			get
			{
				object value = null;
				if (!TryGetValue(key, out value)) throw new KeyNotFoundException();
				return value;
			}
			set
			{
				// Same find-or-create path as Add, so setting a key never throws for a missing
				// record.
				object rec = null;
				if (!KeyManager.m_KeyMap.TryGetValue(key, out rec))
					rec = PropertyKey.CreateRecord(key.Target, key.Property);
				((KeyManagerPropertyRecord)rec).Value = value;
			}
		}

		public void Add(KeyValuePair<PropertyKey, object> item)
		{
			throw new NotImplementedException();
		}

		public void Clear()
		{
			throw new NotImplementedException();
		}

		public bool Contains(KeyValuePair<PropertyKey, object> item)
		{
			throw new NotImplementedException();
		}

		public void CopyTo(KeyValuePair<PropertyKey, object>[] array, int arrayIndex)
		{
			throw new NotImplementedException();
		}

		public int Count { get { throw new NotImplementedException(); } }

		public bool IsReadOnly { get { throw new NotImplementedException(); } }

		public bool Remove(KeyValuePair<PropertyKey, object> item)
		{
			throw new NotImplementedException();
		}

		public IEnumerator<KeyValuePair<PropertyKey, object>> GetEnumerator()
		{
			throw new NotImplementedException();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			throw new NotImplementedException();
		}
	}
}
