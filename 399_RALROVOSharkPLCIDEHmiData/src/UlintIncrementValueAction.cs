/*
 * An increment action over ulong values; only its element name and serialization GUID differ from
 * IncrementValueAction<ulong>.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("176D28C8-4D6F-4FFE-BDCE-54AED663B291")]
    public class UlintIncrementValueAction : IncrementValueAction<ulong>
    {
        public new const string XML_ELEMENT_uLintIncrementValueAction = "uLintIncrementValueAction";

        public override string DefaultName => XML_ELEMENT_uLintIncrementValueAction;
    }
}
