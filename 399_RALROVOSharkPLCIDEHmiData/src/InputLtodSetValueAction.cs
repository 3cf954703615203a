/*
 * An input set-value action over TimeSpan values that adds nothing but its element name and
 * serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("5A184C51-9B6C-4D8A-95F2-C298F06A0793")]
    public class InputLtodSetValueAction : InputSetValueAction<TimeSpan>
    {
        public new const string XML_ELEMENT_inputLtodSetValueAction = "inputLtodSetValueAction";

        public override string DefaultName => XML_ELEMENT_inputLtodSetValueAction;
    }
}
