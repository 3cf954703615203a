/*
 * An increment action over short (Int16) values; only its element name and serialization GUID
 * differ from the generic base.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("91603C39-AEE4-45EF-91DE-741AD36B8E4C")]
    public class IntIncrementValueAction : IncrementValueAction<short>
    {
        public new const string XML_ELEMENT_intIncrementValueAction = "intIncrementValueAction";

        public override string DefaultName => XML_ELEMENT_intIncrementValueAction;
    }
}
