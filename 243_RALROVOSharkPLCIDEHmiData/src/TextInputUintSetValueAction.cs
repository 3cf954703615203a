using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the TEXT_INPUT_UINT Shark control element
    /// </summary>
    [SerializationGuid("8F10D85E-4C72-469F-B003-0F29770270C4")]
    public class TextInputUintSetValueAction : TextInputSetValueAction<ushort>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_textInputUintSetValueAction = "textInputUintSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_textInputUintSetValueAction;
    }
}
