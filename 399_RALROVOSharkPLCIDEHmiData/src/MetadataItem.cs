using System;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Base class for metadata items.
    /// </summary>
    /// <typeparam name="T">Type of metadata value.</typeparam>
    public abstract class MetadataItem<T> : MetadataItemBase
    {
        /// <summary>
        /// Xml attribute for value.
        /// </summary>
        public const string XML_ATTRIBUTE_value = "value";

        /// <summary>
        /// Value of the metadata item.
        /// </summary>
        public T Value
        {
            get
            {
                // Reads the untyped base value, so a value of another type shows as default of T.
                return GetValue<T>();
            }
            set
            {
                // A null assignment is ignored, so a missing value attribute on read leaves the
                // earlier value in place.
                if (value != null)
                {
                    base.Value = value;
                }
            }
        }

        /// <summary>
        /// Deserialize the element by reading from the given reader.
        /// </summary>
        /// <param name="reader">Reader to read the serialized data from.</param>
        public override void ReadFrom(IReader reader)
        {
            // The key must be read before the value, matching the order WriteTo uses.
            base.ReadFrom(reader);
            Value = reader.ReadValueAsAttribute<T>("http://dev.vendor.example/shark-hmi", MetadataItem<T>.XML_ATTRIBUTE_value);
        }

        /// <summary>
        /// Serialize the element by using the given writer.
        /// </summary>
        /// <param name="writer">Writer to use for serializing.</param>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // Value hides the base property, so this writes the typed value.
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-hmi", MetadataItem<T>.XML_ATTRIBUTE_value, Value);
        }
    }
}
