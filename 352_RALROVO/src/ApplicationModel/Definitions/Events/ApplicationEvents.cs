using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Logging;

namespace RALROVO.ApplicationModel.Definitions.Events
{
    /// <summary>
    /// The application framework's own events.
    /// </summary>
    public static class ApplicationEvents
    {
        /// <summary>Modules are being loaded (true) or have been loaded (false).</summary>
        public static readonly EventDefinition<bool> ModulesChangedEvent = new EventDefinition<bool>();

        /// <summary>The application has started (published with false once the modules are initialized).</summary>
        public static readonly EventDefinition<bool> ApplicationInitializedEvent = new EventDefinition<bool>();

        /// <summary>The editing mode has changed: (the old mode, null when none was set; the new mode), as 240 and 419 read it.</summary>
        public static readonly EventDefinition<Tuple<ModeIdentity, ModeIdentity>> EditingModeChangedEvent = new EventDefinition<Tuple<ModeIdentity, ModeIdentity>>();

        /// <summary>A property of an object has been set.</summary>
        public static readonly EventDefinition<(object Target, PropertyDefinitionBase Property)> PropertyChangedEvent = new EventDefinition<(object Target, PropertyDefinitionBase Property)>();

        /// <summary>The references manager has updated its references.</summary>
        public static readonly EventDefinition<bool> ReferencesManagerUpdatedEvent = new EventDefinition<bool>();

        /// <summary>A trace entry, before it is processed (it may be discarded).</summary>
        public static readonly EventDefinition<TraceEntry> TraceRawEvent = new EventDefinition<TraceEntry>();

        /// <summary>A trace entry to show.</summary>
        public static readonly EventDefinition<TraceEntry> TraceEvent = new EventDefinition<TraceEntry>();

        /// <summary>A menu has been updated (its manager and its top-level parts).</summary>
        public static readonly EventDefinition<Tuple<MenuManager, IEnumerable<MenuPart>>> MenuUpdatedEvent = new EventDefinition<Tuple<MenuManager, IEnumerable<MenuPart>>>();

        /// <summary>The exceptions a task bundle ended with.</summary>
        public static readonly EventDefinition<Exception[]> TaskBundleExceptionEvent = new EventDefinition<Exception[]>();
    }
}
