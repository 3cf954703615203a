using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the DT_INPUT Shark control element
    /// </summary>
    [SerializationGuid("32E8AA13-A314-4945-A95C-FCA8B4D867DD")]
    public class DtInputSetValueAction : InputSetValueAction<DateTime>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_dtInputSetValueAction = "dtInputSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_dtInputSetValueAction;
    }
}
