/*
 * Wraps a string-keyed dictionary of arbitrary objects: SetItem adds or overwrites a value, and
 * the indexer returns null for a missing key instead of throwing.
 */
using System.Collections.Generic;

namespace RALROVO.Core.Access.Connections
{
    /// <summary>
    /// Dictionary of client specific information.
    /// </summary>    
    public class SpecificInformationDictionary
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>   
        public SpecificInformationDictionary()
        {
            m_Dictionary = new Dictionary<string, object>();
        }
        #endregion

        #region Public
        
        public void SetItem(string key, object value)
        {
            m_Dictionary[key] = value;
        }

        public object this[string key]
        {
            get
            {
                object value = null;
                // On a miss TryGetValue leaves value as null, so a stored null and a missing key
                // look the same; a null key still throws ArgumentNullException.
                m_Dictionary.TryGetValue(key, out value);
                return value;
            }
        }
        #endregion 

        #region Private
        Dictionary<string, object> m_Dictionary;
        #endregion
    }
}
