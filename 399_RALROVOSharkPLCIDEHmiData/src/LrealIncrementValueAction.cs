/*
 * An increment action over double values; only its element name and serialization GUID differ from
 * the generic base.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("C08D716B-276B-4516-8BDF-2E94DBF3D5EA")]
    public class LrealIncrementValueAction : IncrementValueAction<double>
    {
        public new const string XML_ELEMENT_lRealIncrementValueAction = "lRealIncrementValueAction";

        public override string DefaultName => XML_ELEMENT_lRealIncrementValueAction;
    }
}
