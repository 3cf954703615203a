/*
 * Text-input action typed to float. Like its base, it persists only the title and the inherited
 * attributes, never the value, under "textInputRealSetValueAction".
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("95726A12-B974-47CD-879A-E81ED2E4954E")]
    public class TextInputRealSetValueAction : TextInputSetValueAction<float>
    {
        public const string XML_ELEMENT_textInputRealSetValueAction = "textInputRealSetValueAction";


        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_textInputRealSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
