/*
 * Tpg action whose state definitions hold bool values. Each list entry is written as
 * "tpgBoolStateDefinition" and the action as "tpgBoolSetValueAction". No default states are
 * seeded, so StateDefinitions stays null until it is assigned or read.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("5B6BBD68-BDB8-4EB7-811A-49FAA7B6AF43")]
    public class TpgBoolSetValueAction : TpgSetValueActionBase<TpgStateDefinition<bool>>
    {
        public const string XML_ELEMENT_tpgIntSetValueAction = "tpgBoolSetValueAction";
        public const string XML_ELEMENT_tpgIntStateDefinition = "tpgBoolStateDefinition";



        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_tpgIntSetValueAction;

        public override string ElementKeyName => XML_ELEMENT_tpgIntStateDefinition;

        #endregion IRalrovoSerializable Members
    }
}
