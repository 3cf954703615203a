/*
 * Binds string metadata items to the element name stringMetadata and their own serialization GUID;
 * nothing is added to the generic MetadataItem base.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("5603EC55-F689-4E7E-9622-48B899DE8188")]
    public class StringMetadataItem : MetadataItem<string>
    {
        public override string DefaultName { get { return XML_ELEMENT_stringMetadata; } }

        public const string XML_ELEMENT_stringMetadata = "stringMetadata";
    }
}
