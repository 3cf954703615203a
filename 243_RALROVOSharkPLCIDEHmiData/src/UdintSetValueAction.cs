/*
 * Binds the generic set-value action to UInt32, so SetValue converts input to an unsigned 32-bit
 * integer that the value attribute stores under "uDintSetValueAction".
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("C73B3323-BD51-4660-8F05-E7E379A425CA")]
    public class UdintSetValueAction : SetValueAction<UInt32>
    {
        public const string XML_ELEMENT_uDintSetValueAction = "uDintSetValueAction";


        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_uDintSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
