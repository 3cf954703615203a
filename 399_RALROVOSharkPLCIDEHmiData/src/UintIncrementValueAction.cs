/*
 * An increment action over ushort values; only its element name and serialization GUID differ from
 * IncrementValueAction<ushort>.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("DA3C325E-9F57-4EC9-B59E-E069406D4856")]
    public class UintIncrementValueAction : IncrementValueAction<ushort>
    {
        public new const string XML_ELEMENT_uIntIncrementValueAction = "uIntIncrementValueAction";

        public override string DefaultName => XML_ELEMENT_uIntIncrementValueAction;
    }
}
