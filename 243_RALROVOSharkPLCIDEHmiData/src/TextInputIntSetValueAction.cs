/*
 * Text-input action typed to Int16. Like its base, it persists only the title and the inherited
 * attributes, never the value, under "textInputIntSetValueAction".
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("8E5A7BFF-8DAD-464A-94BA-DB5C8373B12C")]
    public class TextInputIntSetValueAction : TextInputSetValueAction<Int16>
    {
        public const string XML_ELEMENT_textInputIntSetValueAction = "textInputIntSetValueAction";


        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_textInputIntSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
