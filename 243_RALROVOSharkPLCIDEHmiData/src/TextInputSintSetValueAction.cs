using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the TEXT_INPUT_SINT Shark control element
    /// </summary>
    [SerializationGuid("CB4A9994-9BC8-438A-870A-4604D9F8A0E9")]
    public class TextInputSintSetValueAction : TextInputSetValueAction<sbyte>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_textInputSintSetValueAction = "textInputSintSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_textInputSintSetValueAction;
    }
}
