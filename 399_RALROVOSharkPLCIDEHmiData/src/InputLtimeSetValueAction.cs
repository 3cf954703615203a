/*
 * An input set-value action for TimeSpan values; it supplies only its own element name and
 * serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("9B6FFD01-5AD1-4077-9628-AD153E4F3570")]
    public class InputLtimeSetValueAction : InputSetValueAction<TimeSpan>
    {
        public new const string XML_ELEMENT_inputLtimeSetValueAction = "inputLtimeSetValueAction";

        public override string DefaultName => XML_ELEMENT_inputLtimeSetValueAction;
    }
}
