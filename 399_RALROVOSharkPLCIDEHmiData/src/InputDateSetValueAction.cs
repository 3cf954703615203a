/*
 * An input set-value action for DateTime values; it supplies only its own element name and
 * serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("68E77C90-EEE8-4947-B651-16F47EA27644")]
    public class InputDateSetValueAction : InputSetValueAction<DateTime>
    {
        public new const string XML_ELEMENT_inputDateSetValueAction = "inputDateSetValueAction";

        public override string DefaultName => XML_ELEMENT_inputDateSetValueAction;
    }
}
