/*
 * Closes the generic text-input set-value action over float, giving it its own serialization GUID
 * and element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("95726A12-B974-47CD-879A-E81ED2E4954E")]
    public class TextInputRealSetValueAction : TextInputSetValueAction<float>
    {
        public const string XML_ELEMENT_textInputRealSetValueAction = "textInputRealSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputRealSetValueAction;
    }
}
