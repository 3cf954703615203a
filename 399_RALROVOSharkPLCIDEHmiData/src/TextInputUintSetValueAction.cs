/*
 * Closes the generic text-input set-value action over ushort, giving it its own serialization GUID
 * and element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("8F10D85E-4C72-469F-B003-0F29770270C4")]
    public class TextInputUintSetValueAction : TextInputSetValueAction<ushort>
    {
        public const string XML_ELEMENT_textInputUintSetValueAction = "textInputUintSetValueAction";

        public override string DefaultName => XML_ELEMENT_textInputUintSetValueAction;
    }
}
