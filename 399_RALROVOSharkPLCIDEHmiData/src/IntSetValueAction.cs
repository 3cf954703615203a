/*
 * A set-value action for Int16 values, adding only its own element name and serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("ED4BC7BF-5FB1-47EB-AF8C-A1B8F79D4F06")]
    public class IntSetValueAction : SetValueAction<Int16>
    {
        public new const string XML_ELEMENT_intSetValueAction = "intSetValueAction";

        public override string DefaultName => XML_ELEMENT_intSetValueAction;
    }
}
