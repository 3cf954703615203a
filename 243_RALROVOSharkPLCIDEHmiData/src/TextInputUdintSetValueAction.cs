using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the TEXT_INPUT_UDINT Shark control element
    /// </summary>
    [SerializationGuid("DAD2DA1F-9F22-433C-BE35-B2337374F667")]
    public class TextInputUdintSetValueAction : TextInputSetValueAction<uint>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_textInputUdintSetValueAction = "textInputUdintSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_textInputUdintSetValueAction;
    }
}
