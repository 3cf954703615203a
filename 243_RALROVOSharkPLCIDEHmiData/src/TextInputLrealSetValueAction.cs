using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the TEXT_INPUT_LREAL Shark control element
    /// </summary>
    [SerializationGuid("D9E76033-B7AA-460C-AA63-39058322E0B6")]
    public class TextInputLrealSetValueAction : TextInputSetValueAction<double>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_textInputLrealSetValueAction = "textInputLrealSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_textInputLrealSetValueAction;
    }
}
