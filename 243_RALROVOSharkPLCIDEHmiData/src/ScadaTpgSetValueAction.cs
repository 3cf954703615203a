/*
 * Tpg action whose state definitions are string-valued ScadaTpgState entries, each written as
 * "tpgScadaStateDefinition" inside the list, with the action named "scadaTpgSetValueAction".
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("1A62A5EE-F656-482F-AC54-CC2EB2A1E17D")]
    public class ScadaTpgSetValueAction : TpgSetValueActionBase<ScadaTpgState>
    {
        #region IRalrovoSerializable Members

        public override string ElementKeyName => "tpgScadaStateDefinition";


        public override string DefaultName => "scadaTpgSetValueAction";

        #endregion IRalrovoSerializable Members
    }
}
