/*
 * Base for keyed metadata entries: it persists only the Key attribute and holds the value as an
 * internal untyped object that GetValue<T> reads back typed.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class MetadataItemBase : IRalrovoSerializable
    {
        public string Key { get; set; }
        public const string XML_ATTRIBUTE_key = "key";
        public abstract string DefaultName { get; }

        internal object Value { get; set; }

        /// <summary>
        /// Works for any T without throwing: the is test guards the cast.
        /// </summary>
        public T GetValue<T>()
        {
            // Returns default(T) when Value is null or of another type; for example, a stored int
            // read with T = string gives null.
            if (Value is T) return (T)Value;
            return default(T);
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }
        public virtual void ReadFrom(IReader reader)
        {
            // A missing key is passed string.Empty as the fallback.
            Key = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_key, string.Empty);
        }
        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_key, Key);
        }
    }
}
