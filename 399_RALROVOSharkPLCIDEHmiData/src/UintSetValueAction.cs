/*
 * A set-value action for UInt16 values, adding only its own element name and serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("320DCD23-E503-4F4B-BFAF-763F8E25937E")]
    public class UintSetValueAction : SetValueAction<UInt16>
    {
        public new const string XML_ELEMENT_uIntSetValueAction = "uIntSetValueAction";

        public override string DefaultName => XML_ELEMENT_uIntSetValueAction;
    }
}
