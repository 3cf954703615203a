/*
 * Closes the generic text-input set-value action over string. MinValue, MaxValue and Step are
 * strings here, and a missing attribute reads back as null.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Text-input action for a string value.
    /// </summary>
    [SerializationGuid("E54178D6-BB74-4A69-AF87-5FD71741BBCB")]
    public class TextInputStringSetValueAction : TextInputSetValueAction<string>
    {
        public const string XML_ELEMENT_textInputStringSetValueAction = "textInputStringSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputStringSetValueAction;
    }
}
