using System;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Metadata item with uri value.
    /// This class is deprectated because it has been renamed to <see cref="UriMetadataItem"/>.
    /// </summary>
    [SerializationGuid("1546D2AA-5575-4D97-9A0D-20D0B967D763")]
    [Obsolete]
    public class VarRefMetadataItem : MetadataItem<Uri>
    {
        /// <summary>
        /// Xml element name for uri metadata item.
        /// </summary>
        public const string XML_ELEMENT_varRefMetadata = "varRefMetadata";

        /// <summary>
        /// Default name (xml element name).
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // Kept so files saved with the varRefMetadata element still load; the factory
                // still writes Uri metadata under this name.
                return XML_ELEMENT_varRefMetadata;
            }
        }

        /// <summary>
        /// Serialize the element by using the given writer.
        /// </summary>
        /// <param name="writer">Writer to use for serializing.</param>
        public override void WriteTo(IWriter writer)
        {
            // Key first, then value, in the same order as ReadFrom.
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_key, Key);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_value, Value != null ? Value : null);
        }

        /// <summary>
        /// Deserialize the element by reading from the given reader.
        /// </summary>
        /// <param name="reader">Reader to read the serialized data from.</param>
        public override void ReadFrom(IReader reader)
        {
            // A missing key reads as an empty string; a missing value leaves Value unset, since
            // the setter ignores null.
            Key = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_key, string.Empty);
            Value = reader.ReadValueAsAttribute<Uri>("http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_value);
        }
    }
}
