using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Data model of the LDATE_INPUT Shark control element
    /// </summary>
    [SerializationGuid("13335191-D890-46E1-A43D-5BD4590BB3C6")]
    public class LdateInputSetValueAction : InputSetValueAction<DateTime>
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_ldateInputSetValueAction = "ldateInputSetValueAction";

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_ldateInputSetValueAction;
    }
}
