/*
 * A decrement action over byte values; only its element name and serialization GUID differ from
 * DecrementValueAction<byte>.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("369AE8E5-FA5B-453D-B4A1-78D27E84A27B")]
    public class UsintDecrementValueAction : DecrementValueAction<byte>
    {
        public new const string XML_ELEMENT_uSintDecrementValueAction = "uSintDecrementValueAction";

        public override string DefaultName => XML_ELEMENT_uSintDecrementValueAction;
    }
}
