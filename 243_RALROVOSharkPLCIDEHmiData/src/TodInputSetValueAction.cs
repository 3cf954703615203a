using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the TOD_INPUT Shark control element
    /// </summary>
    [SerializationGuid("A252BFA9-58BF-42C9-847E-9C57FC1B0C89")]
    public class TodInputSetValueAction : InputSetValueAction<TimeSpan>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_todInputSetValueAction = "todInputSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_todInputSetValueAction;
    }
}
