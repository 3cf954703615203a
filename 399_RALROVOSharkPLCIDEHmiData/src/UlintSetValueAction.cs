/*
 * A set-value action for UInt64 values that adds only its own element name and serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("4ECC57AC-8B31-44C3-BD98-1FE601AAB5C9")]
    public class UlintSetValueAction : SetValueAction<UInt64>
    {
        public new const string XML_ELEMENT_uLintSetValueAction = "uLintSetValueAction";

        public override string DefaultName => XML_ELEMENT_uLintSetValueAction;
    }
}
