using System;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Metadata item with uri value.
    /// </summary>
    [SerializationGuid("0D40C89A-30DA-4857-96A7-03498A337BE5")]
    public class UriMetadataItem : MetadataItem<Uri>
    {
        /// <summary>
        /// Xml element name for uri metadata item.
        /// </summary>
        public const string XML_ELEMENT_uriMetadata = "uriMetadata";

        /// <summary>
        /// Default name (xml element name).
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // Saved files use this element name for Uri metadata; renaming it stops them
                // loading.
                return XML_ELEMENT_uriMetadata;
            }
        }

        /// <summary>
        /// Serialize the element by using the given writer.
        /// </summary>
        /// <param name="writer">Writer to use for serializing.</param>
        public override void WriteTo(IWriter writer)
        {
            // This writes the key itself instead of calling base.WriteTo, so the key still comes
            // before the value.
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_key, Key);
            // A null Uri is passed to the writer as null, since the value is written even when
            // unset.
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_value, Value != null ? Value : null);
        }

        /// <summary>
        /// Deserialize the element by reading from the given reader.
        /// </summary>
        /// <param name="reader">Reader to read the serialized data from.</param>
        public override void ReadFrom(IReader reader)
        {
            // A missing key attribute reads as an empty string; the value setter below ignores a
            // null Uri.
            Key = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_key, string.Empty);
            Value = reader.ReadValueAsAttribute<Uri>("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_value);
        }
    }
}
