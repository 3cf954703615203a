using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    // Created dedicated classes for deriving from a generic type, due to serialization issues.

    [SerializationGuid("5B6BBD68-BDB8-4EB7-811A-49FAA7B6AF43")]
    public class TpgBoolSetValueAction : TpgSetValueActionBase<TpgStateDefinition<bool>>
    {
        /// <summary>
        /// These constants are named "Int" but hold the bool element names used by this class.
        /// </summary>
        public const string XML_ELEMENT_tpgIntSetValueAction = "tpgBoolSetValueAction";
        public const string XML_ELEMENT_tpgIntStateDefinition = "tpgBoolStateDefinition";

        public override string DefaultName => XML_ELEMENT_tpgIntSetValueAction;
        public override string ElementKeyName => XML_ELEMENT_tpgIntStateDefinition;
    }
}
