/*
 * Key-value pairs and plugin payloads live in dictionaries and are serialized as lists of small
 * item structs. PersistentKeyValueStorage maps string keys to string values. On write it wraps
 * each pair in a PersistentKeyValueItem that carries the storage's namespace, and on read it
 * rebuilds the dictionary from those items. PluginData keys plugin payloads by Guid, serializes
 * them through PluginDataItem as abstract objects, and can merge another PluginData into itself
 * entry by entry.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Represents a persistent key-value items with fixed namespace.
    /// </summary>
    [SerializationGuid("36337086-F99C-4862-A192-DB4819D08601")]
    public struct PersistentKeyValueItem : IRalrovoSerializable
    {
        /// <summary>
        /// Namespace is not serialized. ReadFrom and WriteTo use it to qualify the 'k' and 'v'
        /// names, so it must be set before either one is called.
        /// </summary>
        public string Namespace;
        public string Key;
        public string Value;

        /// <summary>
        /// Key and Value start as null here and are filled by ReadFrom.
        /// </summary>
        public PersistentKeyValueItem(string nmspace) : this(nmspace, null, null)
        {
        }

        public PersistentKeyValueItem(string nmspace, string key, string value)
        {
            Namespace = nmspace;
            Key = key;
            Value = value;
        }

        public string DefaultName
        {
            get
            {
                return "pkvi";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        public void ReadFrom(IReader reader)
        {
            // The key is stored as an attribute and the value as a child element.
            Key = reader.ReadValueAsAttribute<string>(Namespace, "k");
            Value = reader.ReadValueAsElement<string>(Namespace, "v");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(Namespace, "k", Key);
            writer.WriteValueAsElement<string>(Namespace, "v", Value);
        }
    }

    /// <summary>
    /// Represents named list of key-value pairs.
    /// </summary>
    [SerializationGuid("2C00B737-9B4C-4D42-9F1C-69573B44F146")]
    [Obsolete("Rad bych to dal pryc")]
    public class PersistentKeyValueStorage : IRalrovoSerializable
    {
        private string m_Namespace;
        private Dictionary<string, string> m_KeyValueStorage;

        public PersistentKeyValueStorage(string nmspace)
        {
            m_Namespace = nmspace;
            m_KeyValueStorage = new Dictionary<string, string>();
        }

        public void AddToKeyValueStorage(string key, string value)
        {
            // Dictionary.Add throws on a duplicate key, and the indexer in GetFromKeyValueStorage
            // throws on a missing one. TryGetValueFromKeyValueStorage is the lookup that does not
            // throw, and RemoveFromKeyValueStorage ignores keys that are absent.
            m_KeyValueStorage.Add(key, value);
        }

        public string GetFromKeyValueStorage(string key)
        {
            return m_KeyValueStorage[key];
        }

        public void RemoveFromKeyValueStorage(string key)
        {
            m_KeyValueStorage.Remove(key);
        }

        public void ClearKeyValueStorage()
        {
            m_KeyValueStorage.Clear();
        }

        public bool TryGetValueFromKeyValueStorage(string key, out string value)
        {
            return m_KeyValueStorage.TryGetValue(key, out value);
        }

        public string DefaultName
        {
            get
            {
                return "pkvs";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void ReadFrom(IReader reader)
        {
            // Reading replaces the whole contents. The dictionary is cleared first, and a key
            // repeated in the stored list makes Add throw.
            m_KeyValueStorage.Clear();

            foreach(var pkv in reader.ReadListOfObjects<PersistentKeyValueItem>(m_Namespace, "vals", "pkvi", m_Namespace))
            {
                m_KeyValueStorage.Add(pkv.Key, pkv.Value);
            }
        }

        public void WriteTo(IWriter writer)
        {
            // Each pair becomes a new item carrying this storage's namespace, so every item writes
            // its 'k' and 'v' under the same namespace as the list.
            writer.WriteListOfObjects(m_Namespace, "vals", "pkvi", m_KeyValueStorage.Select(x => new PersistentKeyValueItem(m_Namespace, x.Key, x.Value)));
        }
    }

    [SerializationGuid("601C9763-43E5-4D64-A92F-93454D6BBC37")]
    struct PluginDataItem : IRalrovoSerializable
    {
        public Guid Id;
        /// <summary>
        /// The payload is typed as mergeable so that PluginData.Merge can call Merge on it
        /// directly.
        /// </summary>
        public Core.Extensibility.IMergeableAndSerializable Data;

        public string DefaultName
        {
            get
            {
                return "pdi";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        public void ReadFrom(IReader reader)
        {
            Id = reader.ReadValueAsAttribute<Guid>("http://dev.jalmedor.eu/scada/datapoints", "id", Guid.Empty);
            // The payload is read as an abstract object and cast with 'as'. An object that does
            // not implement the mergeable interface therefore becomes null Data instead of failing
            // the cast.
            Data = reader.ReadAbstractObject("http://dev.jalmedor.eu/scada/datapoints", "d") as Core.Extensibility.IMergeableAndSerializable;
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "id", Id);
            // A null payload writes only the id.
            if(Data != null)
            {
                writer.WriteAbstractObject("http://dev.jalmedor.eu/scada/datapoints", "d", (IRalrovoSerializable)Data);
            }
        }
    }

    [SerializationGuid("EE713482-066C-4A58-945A-C0AD93E4DE1B")]
    public class PluginData : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
        Dictionary<Guid, PluginDataItem> m_Items;

        public IEnumerable<object> Plugins
        {
            get
            {
                // Yields the payload of each entry, null payloads included.
                return m_Items.Values.Select(pdi => pdi.Data);
            }
        }

        public PluginData()
        {
            m_Items = new Dictionary<Guid, PluginDataItem>();
        }

        public T GetData<T>(Guid id)
        {
            PluginDataItem pdi;
            // Returns default(T) both when the id is unknown and when the stored payload is not a
            // T; null payloads also fail the 'is' test. A default result therefore does not tell
            // these cases apart.
            if(m_Items.TryGetValue(id, out pdi) && pdi.Data is T)
            {
                return (T)pdi.Data;
            }

            return default(T);
        }

        public void SetData<T>(Guid id, T data) where T : Core.Extensibility.IMergeableAndSerializable
        {
            // Assigning through the indexer replaces any existing entry for the id instead of
            // throwing.
            m_Items[id] = new PluginDataItem() {Id = id, Data = data};
        }

        public string DefaultName
        {
            get
            {
                return "pluginData";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void ReadFrom(IReader reader)
        {
            // Read items are added to the existing entries without clearing them. An id that is
            // already present, or repeated in the stored list, makes Add throw.
            var data = reader.ReadListOfObjects<PluginDataItem>("http://dev.jalmedor.eu/scada/datapoints", "pdis");
            if(data != null)
            {
                foreach (var item in data)
                {
                    m_Items.Add(item.Id, item);
                }
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/datapoints", "pdis", m_Items.Values);
        }

        internal void Merge(PluginData other)
        {
            // Entries found only in other are added as they are. For a shared id, the stored
            // payload merges the other payload into itself, unless the stored payload is null.
            foreach(var item in other.m_Items)
            {
                PluginDataItem lhs;
                if(!m_Items.TryGetValue(item.Key, out lhs))
                {
                    m_Items.Add(item.Key, item.Value);
                    continue;
                }

                // A stored entry without data is replaced by the other entry when that one has data.
                if(lhs.Data == null)
                {
                    if(item.Value.Data != null)
                    {
                        m_Items[item.Key] = item.Value;
                    }
                    continue;
                }

                // At this point the stored payload is non-null; the other payload is passed as is,
                // even when it is null.
                lhs.Data.Merge(item.Value.Data);
            }
        }
    }
}
