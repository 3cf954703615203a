using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the TEXT_INPUT_LINT Shark control element
    /// </summary>
    [SerializationGuid("B7DCC849-B686-4817-8054-E36F9209DDE9")]
    public class TextInputLintSetValueAction : TextInputSetValueAction<long>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_textInputLintSetValueAction = "textInputLintSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_textInputLintSetValueAction;
    }
}
