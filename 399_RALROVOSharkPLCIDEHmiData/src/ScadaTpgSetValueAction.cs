using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    // Created dedicated classes for deriving from a generic type, due to serialization issues.

    [SerializationGuid("1A62A5EE-F656-482F-AC54-CC2EB2A1E17D")]
    public class ScadaTpgSetValueAction : TpgSetValueActionBase<ScadaTpgState>
    {
        /// <summary>
        /// Element name used for each ScadaTpgState inside the stateDefinitions list.
        /// </summary>
        public override string ElementKeyName => "tpgScadaStateDefinition";
        public override string DefaultName => "scadaTpgSetValueAction";
    }
}
