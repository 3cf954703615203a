using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the TEXT_INPUT_ULINT Shark control element
    /// </summary>
    [SerializationGuid("9E96E3BF-DD0B-4E44-AB1D-6FCF6426FC7E")]
    public class TextInputUlintSetValueAction : TextInputSetValueAction<ulong>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_textInputUlintSetValueAction = "textInputUlintSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_textInputUlintSetValueAction;
    }
}
