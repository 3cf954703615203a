using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the TEXT_INPUT_DINT Shark control element
    /// </summary>
    [SerializationGuid("2FF6CA06-CFFA-4DF4-98C3-94B1967B5CE1")]
    public class TextInputDintSetValueAction : TextInputSetValueAction<int>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_textInputDintSetValueAction = "textInputDintSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_textInputDintSetValueAction;
    }
}
