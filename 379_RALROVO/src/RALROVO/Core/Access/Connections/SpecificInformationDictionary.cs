/*
 * Stores per-client values by string key for a client connection; setting an existing key replaces
 * its value.
 */
namespace RALROVO.Core.Access.Connections
{
    using System.Collections.Generic;

    public class SpecificInformationDictionary
    {
        private Dictionary<string, object> m_Dictionary;


        public SpecificInformationDictionary()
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
                object info = null;
                // A missing key leaves info null, so the indexer returns null rather than
                // throwing.
                m_Dictionary.TryGetValue(key, out info);
                return info;
            }
        }
    }
}
