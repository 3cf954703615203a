/*
 * Holds at most one MetadataItem per key and serializes the items as a list of item elements. Set
 * adds or replaces by key, Remove and the indexer look entries up by key, and ReadFrom rebuilds
 * the whole set from the reader.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.AlarmServer.Shared.Data
{
    [SerializationGuid("67E43131-042D-4e9f-804C-FCD9B4AE97D6")]
    public class MetadataSet
        : IRalrovoSerializable
    {
        private Dictionary<string, MetadataItem> m_Metadata;

        public MetadataSet()
        {
            m_Metadata = new Dictionary<string, MetadataItem>();
        }

        #region Methods

        #region Manipulating Metadata

        /// <summary>
        /// The last item set for a key wins; a null item or a null key throws.
        /// </summary>
        public void Set(MetadataItem item)
        {
            m_Metadata[item.Key] = item;
        }

        public bool Remove(string key)
        {
            return m_Metadata.Remove(key);
        }
        #endregion

        #region Getting Metadata

        /// <summary>
        /// Returns a new list, so callers may change it without touching the set, though the items
        /// themselves are shared.
        /// </summary>
        public IEnumerable<MetadataItem> MetadataList
        {
            get
            {
                List<MetadataItem> retvalue = new List<MetadataItem>(m_Metadata.Values);
                return retvalue;
            }
        }

        /// <summary>
        /// A missing key returns null instead of throwing.
        /// </summary>
        public MetadataItem this[string key]
        {
            get
            {
                MetadataItem retvalue;
                if (m_Metadata.TryGetValue(key, out retvalue))
                {
                    return retvalue;
                }
                //else
                return null;
            }
        }

        #endregion

        public void Clear()
        {
            m_Metadata.Clear();
        }

        #endregion //Methods

        #region IRalrovoSerializable implementation
        public string DefaultName
        {
            get
            {
                return "metadata";
            }
        }

        /// <summary>
        /// The set is cleared only after the list is read, so a failing read keeps the old entries.
        /// Items with a null or empty key are dropped, and two items with the same key make
        /// Dictionary.Add throw.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
        {
            IList<MetadataItem> retvalue = reader.ReadListOfObjects<MetadataItem>(ServerConfiguration.AlarmServerFileXmlNamespace, "item");

            m_Metadata.Clear();

            foreach (MetadataItem temp in retvalue)
            {
                if (temp.Key != null && temp.Key != string.Empty)
                {
                    m_Metadata.Add(temp.Key, temp);
                }
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
        {
            writer.WriteListOfObjects<MetadataItem>(
                ServerConfiguration.AlarmServerFileXmlNamespace, 
                "item", 
                m_Metadata.Values);
        }

        #endregion
    }
}
