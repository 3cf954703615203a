/*
 * Stores string key-value pairs under an XML namespace and serializes them as a list of items,
 * each carrying the key as an attribute and the value as an element. PersistentKeyValueStorage
 * holds the dictionary. On writing, it wraps each pair in a PersistentKeyValueItem stamped with
 * its namespace; on reading, it rebuilds the dictionary from the items read. An item's Namespace
 * must be set before its ReadFrom or WriteTo, because both use it to qualify the names.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuid("36337086-F99C-4862-A192-DB4819D08601")]
    public struct PersistentKeyValueItem : IRalrovoSerializable
    {
        public string Namespace;
        public string Key;
        public string Value;

        /// <summary>
        /// Sets only the namespace and leaves key and value null, ready for ReadFrom to fill them.
        /// </summary>
        public PersistentKeyValueItem(string nmspace):this(nmspace, null, null)
        {

        }

        public PersistentKeyValueItem(string nmspace, string key, string value)
        {
            Namespace = nmspace;
            Key = key;
            Value = value;
        }

        public string DefaultName => "pkvi";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            // A missing key or value reads as null.
            Key = reader.ReadValueAsAttribute<string>(Namespace, "k", null);
            Value = reader.ReadValueAsElement<string>(Namespace, "v", null);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Namespace, "k", Key);
            writer.WriteValueAsElement(Namespace, "v", Value);
        }
    }

    [Obsolete("Rad bych to dal pryc")]
    [SerializationGuid("2C00B737-9B4C-4D42-9F1C-69573B44F146")]
    public class PersistentKeyValueStorage : IRalrovoSerializable
    {
        private string m_Namespace;
        private Dictionary<string, string> m_KeyValueStorage;

        public PersistentKeyValueStorage(string nmspace)
        {
            m_Namespace = nmspace;
            m_KeyValueStorage = new Dictionary<string, string>();
        }

        /// <summary>
        /// Добавляет новый элемент в хранилище.
        /// </summary>
        /// <param name="key">Ключ нового элемента.</param>
        /// <param name="value">Значение нового элемента.</param>
        public void AddToKeyValueStorage(string key, string value)
        {
            // Dictionary.Add throws on a key that is already present; existing values are not
            // overwritten.
            m_KeyValueStorage.Add(key, value);
        }

        /// <summary>
        /// Возвращает значение элемента из хранилища по ключу.
        /// </summary>
        /// <param name="key">Ключ элемента.</param>
        /// <returns>Значение элемента.</returns>
        public string GetFromKeyValueStorage(string key)
        {
            // The indexer throws KeyNotFoundException on a missing key;
            // TryGetValueFromKeyValueStorage is the non-throwing path.
            return m_KeyValueStorage[key];
        }

        /// <summary>
        /// Удаляет элемент из хранилища по ключу.
        /// </summary>
        /// <param name="key">Ключ элемента.</param>
        public void RemoveFromKeyValueStorage(string key)
        {
            // Removing a missing key does nothing.
            m_KeyValueStorage.Remove(key);
        }

        /// <summary>
        /// Очищают хранилище.
        /// </summary>
        public void ClearKeyValueStorage()
        {
            m_KeyValueStorage.Clear();
        }

        public bool TryGetValueFromKeyValueStorage(string key, out string value)
        {
            return m_KeyValueStorage.TryGetValue(key, out value);
        }

        public string DefaultName { get { return "pkvs"; } }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        public void ReadFrom(IReader reader)
        {
            // Clearing first makes ReadFrom a replacement; a repeated or null key in the input
            // makes Dictionary.Add throw.
            m_KeyValueStorage.Clear();
            // The storage's namespace qualifies the list names and is also passed as an extra
            // argument, because each item reads its key and value with its own Namespace.
            var values = reader.ReadListOfObjects<PersistentKeyValueItem>(m_Namespace, "vals", "pkvi", m_Namespace);
            foreach (var val in values)
            {
                m_KeyValueStorage.Add(val.Key, val.Value);
            }
        }

        public void WriteTo(IWriter writer)
        {
            // Each pair is wrapped with this storage's namespace so the item writes under the same
            // namespace that ReadFrom later uses.
            writer.WriteListOfObjects(m_Namespace, "vals", "pkvi", m_KeyValueStorage.Select(x => new PersistentKeyValueItem(m_Namespace, x.Key, x.Value)));
        }
    }
}
