/*
 * An increment action over uint values; only its element name and serialization GUID differ from
 * IncrementValueAction<uint>.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("0BB45AC2-AFBC-49D4-BC7A-1FD83102DB3D")]
    public class UdintIncrementValueAction : IncrementValueAction<uint>
    {
        public new const string XML_ELEMENT_uDintIncrementValueAction = "uDintIncrementValueAction";

        public override string DefaultName => XML_ELEMENT_uDintIncrementValueAction;
    }
}
