/*
 * Closes the generic text-input set-value action over uint, giving it its own serialization GUID
 * and element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("DAD2DA1F-9F22-433C-BE35-B2337374F667")]
    public class TextInputUdintSetValueAction : TextInputSetValueAction<uint>
    {
        public const string XML_ELEMENT_textInputUdintSetValueAction = "textInputUdintSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputUdintSetValueAction;
    }
}
