/*
 * Binds the generic set-value action to UInt16, so SetValue converts input to an unsigned 16-bit
 * integer, persisted under "uIntSetValueAction".
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("320DCD23-E503-4F4B-BFAF-763F8E25937E")]
    public class UintSetValueAction : SetValueAction<UInt16>
    {
        public const string XML_ELEMENT_uIntSetValueAction = "uIntSetValueAction";

        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_uIntSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
