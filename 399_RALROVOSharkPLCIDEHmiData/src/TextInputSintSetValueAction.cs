/*
 * Closes the generic text-input set-value action over sbyte, giving it its own serialization GUID
 * and element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("CB4A9994-9BC8-438A-870A-4604D9F8A0E9")]
    public class TextInputSintSetValueAction : TextInputSetValueAction<sbyte>
    {
        public const string XML_ELEMENT_textInputSintSetValueAction = "textInputSintSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputSintSetValueAction;
    }
}
