/*
 * Closes the generic text-input set-value action over short, with its own serialization GUID and
 * element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("8E5A7BFF-8DAD-464A-94BA-DB5C8373B12C")]
    public class TextInputIntSetValueAction : TextInputSetValueAction<short>
    {
        public const string XML_ELEMENT_textInputIntSetValueAction = "textInputIntSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputIntSetValueAction;
    }
}
