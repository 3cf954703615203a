using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Metadata item with int value.
    /// </summary>
    [SerializationGuid("A6BFAAC9-3BF7-40E3-BB1C-0C229513E61C")]
    public class IntMetadataItem : MetadataItem<int>
    {
        /// <summary>
        /// Xml element name for int metadata item.
        /// </summary>
        public const string XML_ELEMENT_intMetadata = "intMetadata";

        /// <summary>
        /// Default name (xml element name).
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // This name is the XML element for int metadata; changing it breaks reading saved
                // files.
                return XML_ELEMENT_intMetadata;
            }
        }
    }
}
