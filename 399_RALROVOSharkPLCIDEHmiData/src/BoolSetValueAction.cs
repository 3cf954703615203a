/*
 * A set-value action for a bool value, differing from SetValueAction<bool> only in its element
 * name and serialization GUID.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("24271679-5105-42CC-AD84-6F3E0BA7DF41")]
    public class BoolSetValueAction : SetValueAction<bool>
    {
        public new const string XML_ELEMENT_boolSetValueAction = "boolSetValueAction";

        public override string DefaultName => XML_ELEMENT_boolSetValueAction;
    }
}
