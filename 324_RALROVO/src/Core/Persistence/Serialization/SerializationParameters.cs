/*
 * Holds named values of any type for a serialization pass. Each key keeps the last value set, and
 * reads check the stored value's runtime type.
 */
using System.Collections.Generic;

namespace RALROVO.Core.Persistence.Serialization
{
	public class SerializationParameters
	{
		private Dictionary<string, object> m_Data;

		public SerializationParameters()
		{
			m_Data = new Dictionary<string, object>();
		}

		public void SetData(string key, object value)
		{
			m_Data[key] = value;
		}

		public void RemoveData(string key)
		{
			if (m_Data.ContainsKey(key))
			{
				m_Data.Remove(key);
			}
		}

		public T GetData<T>(string key) => GetData(key, default(T));

		/// <summary>
		/// Returns defaultValue when the key is missing or the stored value is not a T. A stored
		/// null also gives defaultValue, because null is T is false.
		/// </summary>
		public T GetData<T>(string key, T defaultValue)
		{
			object result;
			m_Data.TryGetValue(key, out result);
			if (result is T)
			{
				return (T)result;
			}
			return defaultValue;
		}

		public bool TryGetData<T>(string key, out T value)
		{
			object o;
			if (m_Data.TryGetValue(key, out o) && o is T)
			{
				value = (T)o;
				return true;
			}
			value = default(T);
			return false;
		}
	}
}
