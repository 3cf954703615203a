/*
 * A set-value action for Int64 values, adding only its own element name and serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("FD8A0171-4923-401B-8A5C-2CEAE51B50A2")]
    public class LIntSetValueAction : SetValueAction<Int64>
    {
        public new const string XML_ELEMENT_lIntSetValueAction = "lIntSetValueAction";

        public override string DefaultName => XML_ELEMENT_lIntSetValueAction;
    }
}
