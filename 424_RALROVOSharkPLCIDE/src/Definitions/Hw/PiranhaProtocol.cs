/*
 * Defines the Piranha communication protocol: its kind and name, and persisted settings for
 * response timeout, module removal, red LED debug mode and timers. It also exposes a shared Key
 * instance and reports PiranhaLinkProtocol as its supported co-protocol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class PiranhaProtocol : Protocol
    {
        public override String Kind => "communication";

        public override String Name => "Piranha";

        /// <summary>
        /// The default timeout for one response is one millisecond.
        /// </summary>
        [ItemDefinition, Definition(typeof(PiranhaProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan> TimeoutProperty = PropertyDefinitions.DefineSimple<TimeSpan>(
            "PiranhaProtocol.TimeoutOfOneResponse",
            TimeSpan.FromMilliseconds(1),
            null, PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);

        [ItemDefinition, Definition(typeof(PiranhaProtocol))]
        public static readonly PropertyDefinitionBase<Boolean> RemoveModulesEnabledProperty = PropertyDefinitions.DefineSimple<Boolean>(
            "PiranhaProtocol.RemoveModulesEnabled",
            true,
            null, PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);

        [ItemDefinition, Definition(typeof(PiranhaProtocol))]
        public static readonly PropertyDefinitionBase<PiranhaRedLedsMode> RedLedsDebugProperty = PropertyDefinitions.DefineSimple<PiranhaRedLedsMode>(
            "PiranhaProtocol.RedLedsDebug",
            PiranhaRedLedsMode.AccordingModuleSetting,
            null, PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);

        /// <summary>
        /// Unlike the other definitions, this one passes null as the value argument and a function
        /// as the third argument. That function ignores its input and builds four PiranhaTimer
        /// objects numbered 1 to 4 via Enumerable.Range(1, 4).
        /// </summary>
        [ItemDefinition, Definition(typeof(PiranhaProtocol))]
        public static readonly PropertyDefinitionBase<PiranhaTimer[]> TimersProperty = PropertyDefinitions.DefineSimple<PiranhaTimer[]>(
            "PiranhaProtocol.Timers",
            null,
            _ => Enumerable.Range(1, 4).Select(i => new PiranhaTimer(i)).ToArray(),
            PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);

        /// <summary>
        /// Declared after the property definitions, so C# static initialization order assigns them
        /// before this instance is constructed.
        /// </summary>
        public static readonly Protocol Key = new PiranhaProtocol();

        /// <summary>
        /// Filled on first read, after both protocols' Key fields are set.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols;

        /// <summary>
        /// The ?? assignment builds the one-element array on the first read and returns the same
        /// array on later reads.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols ?? (m_SupportedCoProtocols = new Protocol[] { PiranhaLinkProtocol.Key });
    }
}
