/*
 * A set-value action for SByte values, adding only its own element name and serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("088BB33A-A030-4751-974F-A3D32FD7E516")]
    public class SintSetValueAction : SetValueAction<SByte>
    {
        public new const string XML_ELEMENT_SintSetValueAction = "sIntSetValueAction";

        public override string DefaultName => XML_ELEMENT_SintSetValueAction;
    }
}
