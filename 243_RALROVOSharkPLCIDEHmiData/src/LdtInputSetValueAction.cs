using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the LDT_INPUT Shark control element
    /// </summary>
    [SerializationGuid("7A872FDE-8A84-4AA5-A7E6-3C43923B3403")]
    public class LdtInputSetValueAction : InputSetValueAction<DateTime>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_ldtInputSetValueAction = "ldtInputSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_ldtInputSetValueAction;
    }
}
