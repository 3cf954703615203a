/*
 * An input set-value action for TimeSpan values; it adds only its own element name and
 * serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("0F8564E1-862A-461D-AAFE-F4B2AED6D691")]
    public class InputTimeSetValueAction : InputSetValueAction<TimeSpan>
    {
        public new const string XML_ELEMENT_inputTimeSetValueAction = "inputTimeSetValueAction";

        public override string DefaultName => XML_ELEMENT_inputTimeSetValueAction;
    }
}
