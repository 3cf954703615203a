/*
 * Keeps plugin payloads keyed by Guid, where each payload can merge with another and serialize
 * itself. GetData and SetData read and replace entries by id, with a type check on read. Merge
 * folds another instance into this one and hands same-id payloads to the existing payload's own
 * Merge. Items are serialized as a list of 'pdi' objects, each with an id attribute and the
 * payload written as an abstract object.
 */
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuid("601C9763-43E5-4D64-A92F-93454D6BBC37")]
    struct PluginDataItem : IRalrovoSerializable
    {
        public Guid Id;
        /// <summary>
        /// Merge calls Data.Merge on existing items; an item with null Data is replaced instead.
        /// </summary>
        public Core.Extensibility.IMergeableAndSerializable Data;

        public string DefaultName { get { return "pdi"; } }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        public void ReadFrom(IReader reader)
        {
            Id = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "id", Guid.Empty);
            // A payload that reads back as something other than IMergeableAndSerializable becomes
            // null through the as cast.
            Data = reader.ReadAbstractObject("http://dev.vendor.example/scada/datapoints", "d") as IMergeableAndSerializable;
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "id", Id);
            // A null payload writes only the id.
            if (Data != null)
                writer.WriteAbstractObject("http://dev.vendor.example/scada/datapoints", "d", Data);
        }
    }

    [SerializationGuid("EE713482-066C-4A58-945A-C0AD93E4DE1B")]
    public class PluginData : IRalrovoSerializable
    {
        private Dictionary<Guid, PluginDataItem> m_Items;

        public PluginData()
        {
            m_Items = new Dictionary<Guid, PluginDataItem>();
        }

        /// <summary>
        /// Yields each payload in dictionary order, null ones included.
        /// </summary>
        public IEnumerable<object> Plugins { get { return m_Items.Values.Select(pdi => pdi.Data); } }

        public T GetData<T>(Guid id)
        {
            PluginDataItem item;
            if (m_Items.TryGetValue(id, out item))
            {
                // Returns default(T) for an unknown id, a null payload, or a payload of another
                // type, for example null when T is a reference type.
                if (item.Data is T)
                {
                    return (T)item.Data;
                }
            }
            return default(T);
        }

        public void SetData<T>(Guid id, T data) where T : IMergeableAndSerializable
        {
            // Indexer assignment replaces an existing entry instead of throwing.
            m_Items[id] = new PluginDataItem { Id = id, Data = data };
        }
        public string DefaultName { get { return "pluginData"; } }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }


        public void ReadFrom(IReader reader)
        {
            // Entries are added without clearing first, so an id that is repeated in the input or
            // already present makes Dictionary.Add throw.
            IList<PluginDataItem> pdis = reader.ReadListOfObjects<PluginDataItem>("http://dev.vendor.example/scada/datapoints", "pdis");
            if (pdis != null)
            {
                foreach (PluginDataItem item in pdis)
                {
                    m_Items.Add(item.Id, item);
                }
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects("http://dev.vendor.example/scada/datapoints", "pdis", m_Items.Values);
        }

        /// <summary>
        /// Ids absent here are added as the same item, so both instances then refer to one payload
        /// object. An incoming null payload never replaces an existing one. Where both payloads
        /// exist, the existing payload's Merge receives the incoming payload, which may be null.
        /// </summary>
        internal void Merge(PluginData other)
        {
            foreach (KeyValuePair<Guid, PluginDataItem> item in other.m_Items)
            {
                PluginDataItem existingItem;
                if (!m_Items.TryGetValue(item.Key, out existingItem))
                {
                    m_Items.Add(item.Key, item.Value);
                }
                else if (existingItem.Data == null)
                {
                    if (item.Value.Data != null)
                    {
                        m_Items[item.Key] = item.Value;
                    }
                }
                else
                {
                    existingItem.Data.Merge(item.Value.Data);
                }
            }
        }
    }
}
