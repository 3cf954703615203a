/*
 * Closes the generic text-input set-value action over byte, giving it its own serialization GUID
 * and element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("F84D20BD-3ED6-49D0-BC54-23ADA3EBABDD")]
    public class TextInputUsintSetValueAction : TextInputSetValueAction<byte>
    {
        public const string XML_ELEMENT_textInputUsintSetValueAction = "textInputUsintSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputUsintSetValueAction;
    }
}
