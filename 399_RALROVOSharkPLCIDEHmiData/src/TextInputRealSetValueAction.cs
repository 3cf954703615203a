using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Text-input action for a float value, with limits and step of the same type.
    /// </summary>
    [SerializationGuid("E54178D6-BB74-4A69-AF87-5FD71741BBCB")]
    public class TextInputRealSetValueAction : TextInputSetValueAction<float>
    {
        public const string XML_ELEMENT_textInputRealSetValueAction = "textInputRealSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputRealSetValueAction;
    }
}
