/*
 * Closes the generic text-input set-value action over double, giving it its own serialization GUID
 * and element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("D9E76033-B7AA-460C-AA63-39058322E0B6")]
    public class TextInputLrealSetValueAction : TextInputSetValueAction<double>
    {
        public const string XML_ELEMENT_textInputLrealSetValueAction = "textInputLrealSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputLrealSetValueAction;
    }
}
