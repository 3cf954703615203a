/*
 * Closes the generic text-input set-value action over int, with its own serialization GUID and
 * element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("2FF6CA06-CFFA-4DF4-98C3-94B1967B5CE1")]
    public class TextInputDintSetValueAction : TextInputSetValueAction<int>
    {
        public const string XML_ELEMENT_textInputDintSetValueAction = "textInputDintSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputDintSetValueAction;
    }
}
