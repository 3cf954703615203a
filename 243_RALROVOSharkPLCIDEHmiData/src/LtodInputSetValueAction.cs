using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the LTOD_INPUT Shark control element
    /// </summary>
    [SerializationGuid("5A184C51-9B6C-4D8A-95F2-C298F06A0793")]
    public class LtodInputSetValueAction : InputSetValueAction<TimeSpan>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_ltodInputSetValueAction = "ltodInputSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_ltodInputSetValueAction;
    }
}
