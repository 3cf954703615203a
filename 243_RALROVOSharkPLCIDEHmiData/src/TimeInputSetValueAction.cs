using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the TIME_INPUT Shark control element
    /// </summary>
    [SerializationGuid("0F8564E1-862A-461D-AAFE-F4B2AED6D691")]
    public class TimeInputSetValueAction : InputSetValueAction<TimeSpan>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_timeInputSetValueAction = "timeInputSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_timeInputSetValueAction;
    }
}
