using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Metadata item with string value.
    /// </summary>
    [SerializationGuid("5603EC55-F689-4E7E-9622-48B899DE8188")]
    public class StringMetadataItem : MetadataItem<string>
    {
        /// <summary>
        /// Xml element name for string metadata item.
        /// </summary>
        public const string XML_ELEMENT_stringMetadata = "stringMetadata";

        /// <summary>
        /// Default name (xml element name).
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // This name is the XML element for string metadata; changing it breaks reading
                // saved files.
                return XML_ELEMENT_stringMetadata;
            }
        }
    }
}
