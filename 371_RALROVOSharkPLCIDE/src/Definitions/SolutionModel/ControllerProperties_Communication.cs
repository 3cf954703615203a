/*
 * Defines three debug properties on a controller item, all flagged NotSerialized: the debug
 * communication channel, which defaults to null, and the State and Alarms models.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class ControllerProperties_Communication
    {

        [ItemDefinition, Definition("controller")]
        public static readonly PropertyDefinitionBase<DebugChannel> DebugCommunicationChannelProperty =
            PropertyDefinitions.DefineSimple<DebugChannel>("Controller.Debug.DebugCommunicationChannel", (DebugChannel)null, null, PropertyFlags.NotSerialized);

        /// <summary>
        /// State and Alarms pass a factory lambda that builds the model from the owning item cast
        /// to Item, while their default value argument stays null; the channel property passes no
        /// factory.
        /// </summary>
        [ItemDefinition, Definition("controller")]
        public static readonly PropertyDefinitionBase<StateModel> StateProperty =
            PropertyDefinitions.DefineSimple<StateModel>("Controller.Debug.State", null, c => new StateModel((Item)c), PropertyFlags.NotSerialized);

        [ItemDefinition, Definition("controller")]
        public static readonly PropertyDefinitionBase<AlarmsModel> AlarmsProperty =
            PropertyDefinitions.DefineSimple<AlarmsModel>("Controller.Debug.Alarms", null, c => new AlarmsModel((Item)c), PropertyFlags.NotSerialized);

    }
}
