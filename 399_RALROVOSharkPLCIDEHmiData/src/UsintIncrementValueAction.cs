/*
 * An increment action over byte values; only its element name and serialization GUID differ from
 * IncrementValueAction<byte>.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("E38B075F-0843-4F21-A46A-48458668E917")]
    public class UsintIncrementValueAction : IncrementValueAction<byte>
    {
        public new const string XML_ELEMENT_uSintIncrementValueAction = "uSintIncrementValueAction";

        public override string DefaultName => XML_ELEMENT_uSintIncrementValueAction;
    }
}
