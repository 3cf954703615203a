/*
 * A decrement action over ulong values; only its element name and serialization GUID differ from
 * DecrementValueAction<ulong>.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("6B453B6C-8AD4-4845-88A1-D358E7D54D83")]
    public class UlintDecrementValueAction : DecrementValueAction<ulong>
    {
        public new const string XML_ELEMENT_uLintDecrementValueAction = "uLintDecrementValueAction";

        public override string DefaultName => XML_ELEMENT_uLintDecrementValueAction;
    }
}
