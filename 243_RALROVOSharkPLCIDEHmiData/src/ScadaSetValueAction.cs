/*
 * Binds the generic set-value action to string, so the value attribute holds text. Its
 * element-name constant is private and reachable only through DefaultName.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("85D5E386-26BF-4487-9F4D-FE34E1684979")]
    public class ScadaSetValueAction : SetValueAction<string>
    {
        const string XML_ELEMENT_scadaSetValueAction = "scadaSetValueAction";

        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_scadaSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
