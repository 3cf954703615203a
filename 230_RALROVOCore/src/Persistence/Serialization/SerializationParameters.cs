/*
 * String-keyed bag of values that are read back with a type check; SetData overwrites an existing
 * key.
 */
using System.Collections.Generic;

namespace RALROVO.Core.Persistence.Serialization
{
    public class SerializationParameters
    {        
        Dictionary<string, object> m_Data;

        public SerializationParameters ()
        {
            m_Data = new Dictionary<string, object> ();                        
        }

        public void SetData (string key, object value)
        {
            m_Data[key] = value;
        }

        public void RemoveData (string key)
        {
            if (m_Data.ContainsKey(key))
                m_Data.Remove (key);
        }

        public T GetData<T>(string key, T defaultValue)
        {
            object temp;
            m_Data.TryGetValue(key, out temp);
            // A missing key, a stored null or a value of another type all fall through to
            // defaultValue; an int stored under a key and read as string, for example, returns the
            // default.
            if (temp is T)
                return (T)temp;
            return defaultValue;
        }

        public bool TryGetData<T>(string key, out T value)
        {
            object temp;
            // Applies the same checks as GetData and reports a miss as false with default(T).
            if (m_Data.TryGetValue(key, out temp) && temp is T)
            {
                value = (T)temp;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
