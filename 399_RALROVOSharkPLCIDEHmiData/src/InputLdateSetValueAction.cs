/*
 * An input set-value action for DateTime values that adds nothing beyond its own element name and
 * serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("13335191-D890-46E1-A43D-5BD4590BB3C6")]
    public class InputLdateSetValueAction : InputSetValueAction<DateTime>
    {
        public new const string XML_ELEMENT_inputLdateSetValueAction = "inputLdateSetValueAction";

        public override string DefaultName => XML_ELEMENT_inputLdateSetValueAction;
    }
}
