/*
 * An input set-value action over TimeSpan values, differing from its generic base only in element
 * name and GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("A252BFA9-58BF-42C9-847E-9C57FC1B0C89")]
    public class InputTodSetValueAction : InputSetValueAction<TimeSpan>
    {
        public new const string XML_ELEMENT_inputTodSetValueAction = "inputTodSetValueAction";

        public override string DefaultName => XML_ELEMENT_inputTodSetValueAction;
    }
}
