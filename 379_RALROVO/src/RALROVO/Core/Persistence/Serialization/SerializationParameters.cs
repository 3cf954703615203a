/*
 * A string-keyed bag of loosely typed values. Callers store anything and read it back by type,
 * falling back to a default when the key is missing or the stored value has another type.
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
            // Assigning through the indexer overwrites an existing key instead of throwing.
            m_Data[key] = value;
        }

        public void RemoveData(string key)
        {
            if (m_Data.ContainsKey(key))
                m_Data.Remove(key);
        }

        public T GetData<T>(string key, T defaultValue)
        {
            object value;
            m_Data.TryGetValue(key, out value);

            // A stored null never matches T, so GetData returns defaultValue for it and TryGetData
            // returns false.
            if (value is T)
            {
                return (T)value;
            }

            return defaultValue;
        }

        public bool TryGetData<T>(string key, out T value)
        {
            object val;
            if (m_Data.TryGetValue(key, out val) && val is T)
            {
                value = (T)val;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
