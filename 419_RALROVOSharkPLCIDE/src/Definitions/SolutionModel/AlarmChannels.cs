using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Container class for alarm channels(smtp or gsm)
    /// </summary>
    public static class AlarmChannels
    {
        /// <summary>Property for the list of alarm channels(smtp or gsm)</summary>
        [ItemDefinition()]
        [Definition("controller")]
        public static readonly AggregablePropertyDefinition<IEnumerable<AlarmChannelDefinition>> AlarmChannelsProperty = PropertyDefinitions.DefineAggregable<IEnumerable<AlarmChannelDefinition>>("Controller.AlarmChannels", null, (Func<object, IEnumerable<AlarmChannelDefinition>>)null, PropertyFlags.PersistentAssignedAggregation | PropertyFlags.UseDefaultValueWhenResetting | PropertyFlags.AutoCreateOnContainerDefinition);
    }
}
