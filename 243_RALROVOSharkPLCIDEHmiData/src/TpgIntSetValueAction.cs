/*
 * Tpg action whose state definitions hold short values. Each list entry is written as
 * "tpgIntStateDefinition" and the action as "tpgIntSetValueAction". No default states are seeded,
 * so StateDefinitions stays null until it is assigned or read.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("1B0FD088-F2A9-4FAB-A4C6-D5009B068699")]
    public class TpgIntSetValueAction : TpgSetValueActionBase<TpgStateDefinition<short>>
    {
        public const string XML_ELEMENT_tpgIntSetValueAction = "tpgIntSetValueAction";
        public const string XML_ELEMENT_tpgIntStateDefinition = "tpgIntStateDefinition";



        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_tpgIntSetValueAction;

        public override string ElementKeyName => XML_ELEMENT_tpgIntStateDefinition;

        #endregion IRalrovoSerializable Members
    }
}
