/*
 * An input action for a DateTime value, stored under its own element name and GUID.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("880ED7CA-A8D8-4170-AD25-EC69E3343A62")]
    public class DateTimeSetValueAction : InputSetValueAction<DateTime>
    {
        public new const string XML_ELEMENT_dateTimeSetValueAction = "dateTimeSetValueAction";
        public override string DefaultName => XML_ELEMENT_dateTimeSetValueAction;

        /// <summary>
        /// Returns false, so the inherited ReadFrom and WriteTo skip the value attribute and Value
        /// keeps whatever it held before loading.
        /// </summary>
        public override Boolean HasExportableValue { get { return false; } }
    }
}
