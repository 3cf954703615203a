using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the LTIME_INPUT Shark control element
    /// </summary>
    [SerializationGuid("9B6FFD01-5AD1-4077-9628-AD153E4F3570")]
    public class LtimeInputSetValueAction : InputSetValueAction<TimeSpan>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_ltimeInputSetValueAction = "ltimeInputSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_ltimeInputSetValueAction;
    }
}
