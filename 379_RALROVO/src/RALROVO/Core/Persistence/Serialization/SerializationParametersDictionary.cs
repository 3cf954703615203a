/*
 * Holds serialization parameters by name, and storing under an existing key replaces its earlier
 * value.
 */
using System.Collections.Generic;

namespace RALROVO.Core.Persistence.Serialization
{
    public class SerializationParametersDictionary
    {
        Dictionary<string, object> m_Dictionary;
        public SerializationParametersDictionary()
        {
            m_Dictionary = new Dictionary<string, object>();
        }
        public void SetItem(string key, object value)
        {
            m_Dictionary[key] = value;
        }
        public object this[string key]
        {
            get
            {
                object value = null;
                // A missing key leaves value null, so reading never throws, and a stored null
                // looks the same as an absent key.
                m_Dictionary.TryGetValue(key, out value);
                return value;
            }
        }
    }
}
