using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Base class for all metadata items with a key and an untyped value.
    /// </summary>
    public abstract class MetadataItemBase : IRalrovoSerializable
    {
        /// <summary>
        /// Xml attribute for key.
        /// </summary>
        public const string XML_ATTRIBUTE_key = "key";

        /// <summary>
        /// Default name of an element (e.g. the XML element name).
        /// </summary>
        public abstract string DefaultName { get; }

        /// <summary>
        /// Key of the metadata item.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Untyped value of the metadata item.
        /// </summary>
        internal object Value { get; set; }

        /// <summary>
        /// Get the stored value in the requested type. If the value has another type, the default value will be returned.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <returns>Stored value or default value.</returns>
        public T GetValue<T>()
        {
            // A value of another type, or none, gives the type default, for example 0 for int, and
            // does not throw.
            return Value is T ? (T)Value : default(T);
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
            // A missing key attribute reads as an empty string, so Key is not null after reading.
            Key = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_key, string.Empty);
        }

        /// <summary>
        /// Serialize the element by using the given writer.
        /// </summary>
        /// <param name="writer">Writer to use for serializing.</param>
        public virtual void WriteTo(IWriter writer)
        {
            // Subclasses call this first, so the key attribute is written before the value.
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_key, Key);
        }
    }
}
