/*
 * Declares three per-channel debug settings for the port monitor: an on/off switch defaulting to
 * false, an output format defaulting to Hex2, and a save-to-file switch defaulting to false.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class ChannelProperties_Communication
    {

        /// <summary>
        /// Each of these properties carries PropertyFlags.NotSerialized and passes null as the
        /// third argument, whereas the controller State and Alarms properties pass a factory there.
        /// </summary>
        [ItemDefinition, Definition("channel")]
        public static readonly PropertyDefinitionBase<bool> PortMonitorEnabledProperty = PropertyDefinitions.DefineSimple<bool>
              ("Channel.Debug.PortMonitorEnabled", false, null, PropertyFlags.NotSerialized);

        [ItemDefinition, Definition("channel")]
        public static readonly PropertyDefinitionBase<PortMonitorOutputFormat> PortMonitorFormatProperty = PropertyDefinitions.DefineSimple<PortMonitorOutputFormat>
              ("Channel.Debug.PortMonitorFormat", PortMonitorOutputFormat.Hex2, null, PropertyFlags.NotSerialized);

        [ItemDefinition, Definition("channel")]
        public static readonly PropertyDefinitionBase<bool> PortMonitorSaveToFileProperty = PropertyDefinitions.DefineSimple<bool>
              ("Channel.Debug.PortMonitorSaveToFile", false, null, PropertyFlags.NotSerialized);

    }
}
