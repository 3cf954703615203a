/*
 * A set-value action for UInt32 values that adds only its own element name and serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("C73B3323-BD51-4660-8F05-E7E379A425CA")]
    public class UdintSetValueAction : SetValueAction<UInt32>
    {
        public new const string XML_ELEMENT_uDintSetValueAction = "uDintSetValueAction";

        public override string DefaultName => XML_ELEMENT_uDintSetValueAction;
    }
}
