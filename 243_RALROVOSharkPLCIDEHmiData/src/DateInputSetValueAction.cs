using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the DATE_INPUT Shark control element
    /// </summary>
    [SerializationGuid("68E77C90-EEE8-4947-B651-16F47EA27644")]
    public class DateInputSetValueAction : InputSetValueAction<DateTime>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_dateInputSetValueAction = "dateInputSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_dateInputSetValueAction;
    }
}
