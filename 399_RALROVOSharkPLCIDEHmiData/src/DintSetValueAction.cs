/*
 * A set-value action for Int32 values, adding only its own element name and serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("ADDA60EE-1E81-4B9E-A431-4BC8F20C436C")]
    public class DintSetValueAction : SetValueAction<Int32>
    {
        public new const string XML_ELEMENT_DintSetValueAction = "dIntSetValueAction";

        public override string DefaultName => XML_ELEMENT_DintSetValueAction;
    }
}
