/*
 * Closes the generic text-input set-value action over long, with its own serialization GUID and
 * element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("B7DCC849-B686-4817-8054-E36F9209DDE9")]
    public class TextInputLintSetValueAction : TextInputSetValueAction<long>
    {
        public const string XML_ELEMENT_textInputLintSetValueAction = "textInputLintSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputLintSetValueAction;
    }
}
