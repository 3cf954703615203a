/*
 * Closes the generic text-input set-value action over ulong, giving it its own serialization GUID
 * and element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("9E96E3BF-DD0B-4E44-AB1D-6FCF6426FC7E")]
    public class TextInputUlintSetValueAction : TextInputSetValueAction<ulong>
    {
        public const string XML_ELEMENT_textInputUlintSetValueAction = "textInputUlintSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputUlintSetValueAction;
    }
}
