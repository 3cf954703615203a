using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the TEXT_INPUT_USINT Shark control element
    /// </summary>
    [SerializationGuid("F84D20BD-3ED6-49D0-BC54-23ADA3EBABDD")]
    public class TextInputUsintSetValueAction : TextInputSetValueAction<byte>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_textInputUsintSetValueAction = "textInputUsintSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_textInputUsintSetValueAction;
    }
}
