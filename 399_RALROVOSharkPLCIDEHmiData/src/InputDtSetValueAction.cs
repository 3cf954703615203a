/*
 * An input set-value action over DateTime values, differing from its generic base only in element
 * name and GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("32E8AA13-A314-4945-A95C-FCA8B4D867DD")]
    public class InputDtSetValueAction : InputSetValueAction<DateTime>
    {
        public new const string XML_ELEMENT_inputDtSetValueAction = "inputDtSetValueAction";

        public override string DefaultName => XML_ELEMENT_inputDtSetValueAction;
    }
}
