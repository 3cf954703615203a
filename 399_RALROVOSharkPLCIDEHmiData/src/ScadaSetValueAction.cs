/*
 * A set-value action for string values. Its element-name constant is private, so only DefaultName
 * exposes the name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("85D5E386-26BF-4487-9F4D-FE34E1684979")]
    public class ScadaSetValueAction : SetValueAction<string>
    {
        private new const string XML_ELEMENT_scadaSetValueAction = "scadaSetValueAction";

        public override string DefaultName => XML_ELEMENT_scadaSetValueAction;
    }
}
