/*
 * Binds the generic set-value action to UInt64, so SetValue converts input to an unsigned 64-bit
 * integer that the value attribute stores under "uLintSetValueAction".
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("4ECC57AC-8B31-44C3-BD98-1FE601AAB5C9")]
    public class UlintSetValueAction : SetValueAction<UInt64>
    {
        public const string XML_ELEMENT_uLintSetValueAction = "uLintSetValueAction";

        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_uLintSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
