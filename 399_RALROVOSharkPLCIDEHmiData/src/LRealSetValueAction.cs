/*
 * A set-value action for double values, adding only its own element name and serialization GUID.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("932CC088-F006-4DB0-B36A-004D1E938137")]
    public class LRealSetValueAction : SetValueAction<double>
    {
        public new const string XML_ELEMENT_lRealSetValueAction = "lRealSetValueAction";

        public override string DefaultName => XML_ELEMENT_lRealSetValueAction;
    }
}
