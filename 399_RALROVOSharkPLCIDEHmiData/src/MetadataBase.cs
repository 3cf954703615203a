using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Base class for all hmi elements containing metadata information.
    /// </summary>
    public abstract class MetadataBase: IRalrovoSerializable
    {
        /// <summary>
        /// Metadata dictionary.
        /// </summary>
        private Dictionary<string, ValueBase> m_Metadata;

        /// <summary>
        /// XML property for metadata.
        /// </summary>
        public const string XML_PROPERTY_metadata = "metadata";

        /// <summary>
        /// Constructor of a MetadataBase object.
        /// </summary>
        public MetadataBase()
        {
            // The dictionary exists from construction, so the indexer and AddMetadata never see a
            // null map.
            m_Metadata = new Dictionary<string, ValueBase>();
        }

        /// <summary>
        /// Default name of an element (e.g. the XML element name).
        /// </summary>
        public abstract string DefaultName { get; }

        /// <summary>
        /// Get metadata item by key. If there is no metadata item with that key, null will be returned.
        /// </summary>
        /// <param name="key">Key of metadata item.</param>
        public ValueBase this[string key]
        {
            get
            {
                ValueBase value;
                // A missing key gives null instead of throwing, and GetValue relies on that to
                // fall back to its default.
                if (m_Metadata.TryGetValue(key, out value))
                {
                    return value;
                }
                return null;
            }
        }

        /// <summary>
        /// Add a metadata item.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <param name="key">Key of value.</param>
        /// <param name="value">Actual value.</param>
        public void AddMetadata<T>(string key, T value)
        {
            // An existing key keeps its stored ValueBase and only its Value is replaced, so the
            // entry keeps the type it was first added with.
            if (m_Metadata.ContainsKey(key))
            {
                m_Metadata[key].Value = value;
            }
            else
            {
                // The generic argument at the first add fixes the entry's type, which decides
                // later whether WriteTo can save it.
                m_Metadata.Add(key, new GenericValue<T>(value));
            }
        }
         
        /// <summary>
        /// Get a stored value. If no value is stored with the given key, the default value will be returned.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <param name="key">Key of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Stored value or default value.</returns>
        public T GetValue<T>(string key, T defaultValue = default(T))
        {
            var returnValue = defaultValue;
            var value = this[key];
            if (value != null)
            {
                // Conversion is left to the stored value; the default is passed on so a type
                // mismatch still yields the caller's default.
                returnValue = value.GetValue<T>(defaultValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Get all keys for metadata.
        /// </summary>
        /// <returns>Keys of metadata entries.</returns>
        public IEnumerable<string> GetMetadataKeys()
        {
            // The keys are copied into an array, so callers may change metadata while walking the
            // result.
            return (from metadataItem in m_Metadata select metadataItem.Key).ToArray();
        }

        /// <summary>
        /// Get all keys for metadata with a specific type. Only matching entries will be returned.
        /// </summary>
        /// <typeparam name="TValue">Type of metadata item.</typeparam>
        public IEnumerable<string> GetMetadataKeys<TValue>()
        {
            // Only entries whose stored value is a GenericValue<TValue> are taken.
            return (from metadataItem in m_Metadata where metadataItem.Value is GenericValue<TValue> select metadataItem.Key).ToArray();
        }

        /// <summary>
        /// Get all keys and corresponding values for typed metadata.
        /// </summary>
        /// <typeparam name="TValue">Type of metadata item.</typeparam>
        public IEnumerable<Tuple<string, TValue>> GetMetadataKeyValuePairs<TValue>()
        {
            // The same filter applies here; the result is a copied array of tuples.
            return
                (from metadataItem
                     in m_Metadata
                 where metadataItem.Value is GenericValue<TValue>
                 select Tuple.Create(metadataItem.Key, metadataItem.Value.GetValue(default(TValue)))).ToArray();
        }

        /// <summary>
        /// GUID of this <see cref="IRalrovoSerializable"/> instance.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Deserialize the element by reading from the given reader.
        /// </summary>
        /// <param name="reader">Reader to read the serialized data from.</param>
        public virtual void ReadFrom(IReader reader)
        {
            // Only MetadataItemBase entries are kept; other objects in the list are skipped.
            var metadataItems = reader.ReadListOfAbstractObjects("http://dev.vendor.example/shark-hmi", MetadataBase.XML_PROPERTY_metadata).OfType<MetadataItemBase>().ToList();
            // With no metadata element the dictionary keeps what it held before reading.
            if (metadataItems != null && metadataItems.Count() > 0)
            {
                // Loop over metadata items
                foreach (var metadataItem in metadataItems)
                {
                    // Add items to internal dictionary
                    AddMetadata(metadataItem.Key, (metadataItem as dynamic).Value);
                }
            }
        }

        /// <summary>
        /// Serialize the element by using the given writer.
        /// </summary>
        /// <param name="writer">Writer to use for serializing..</param>
        public virtual void WriteTo(IWriter writer)
        {
            // Get all values that can be serialized
            var metadata = (from kvp in m_Metadata
                            select MetadataItemFactory.Create(kvp.Key, kvp.Value as dynamic) into metadataItem
                            where metadataItem != null
                            select metadataItem).Cast<MetadataItemBase>().ToArray();

            // Only write the metadata element when there are valid metadata entries
            if (metadata.Count() > 0)
            {
                // Write metadata items to stream
                writer.WriteListOfAbstractObjects("http://dev.vendor.example/shark-hmi", MetadataBase.XML_PROPERTY_metadata, metadata);
            }
        }
    }
}
