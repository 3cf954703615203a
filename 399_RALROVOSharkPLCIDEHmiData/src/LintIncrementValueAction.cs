/*
 * An increment action over long values; only its element name and serialization GUID differ from
 * IncrementValueAction<long>.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("DED4DF87-0580-4ECE-80B0-77D8F07036FC")]
    public class LintIncrementValueAction : IncrementValueAction<long>
    {
        public new const string XML_ELEMENT_lIntIncrementValueAction = "lIntIncrementValueAction";

        public override string DefaultName => XML_ELEMENT_lIntIncrementValueAction;
    }
}
