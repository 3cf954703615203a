/*
 * An input set-value action over DateTime values; its only additions are an element name and a
 * serialization GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("7A872FDE-8A84-4AA5-A7E6-3C43923B3403")]
    public class InputLdtSetValueAction : InputSetValueAction<DateTime>
    {
        public new const string XML_ELEMENT_inputLdtSetValueAction = "inputLdtSetValueAction";

        public override string DefaultName => XML_ELEMENT_inputLdtSetValueAction;
    }
}
