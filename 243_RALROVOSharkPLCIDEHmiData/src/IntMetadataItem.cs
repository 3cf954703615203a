/*
 * Binds integer metadata items to the element name intMetadata and their own serialization GUID;
 * nothing is added to the generic MetadataItem base.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("A6BFAAC9-3BF7-40E3-BB1C-0C229513E61C")]
    public class IntMetadataItem : MetadataItem<int>
    {
        public override string DefaultName { get { return XML_ELEMENT_intMetadata; } }

        public const string XML_ELEMENT_intMetadata = "intMetadata";
    }
}
