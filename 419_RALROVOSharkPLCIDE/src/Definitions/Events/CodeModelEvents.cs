#region Using directives

using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Events
{
    /// <summary>
    /// Code model events
    /// </summary>
    public static class CodeModelEvents
    {
        /// <summary>
        /// The VariableModel changed events. Available since 2019.0.
        /// </summary>
        public static readonly EventDefinition<bool> VariableModelUpdatedEvent = new EventDefinition<bool>();

        /// <summary>
        /// The VariableModel started updates events. Available since 2019.0.
        /// </summary>
        public static readonly EventDefinition<bool> VariableModelUpdateStartedEvent = new EventDefinition<bool>();

        /// <summary>
        /// Event raused when <see cref="TypeManager"/> instance is invalidated. See <see cref="TypeManager.OnInvalidated"/> for more info.
        /// <para>
        /// The data property always returns true. Available since 2019.0.
        /// </para>
        /// </summary>
        public static readonly EventDefinition<bool> TypeManagerInvalidatedEvent = new EventDefinition<bool>();

        /// <summary>
        /// Event raused when <see cref="LibraryManager"/> instance is invalidated. See <see cref="LibraryManager.OnInvalidated"/> for more info
        /// <para>
        /// The data property always returns true. Available since 2019.0.
        /// </para>
        /// </summary>
        public static readonly EventDefinition<bool> LibraryManagerInvalidatedEvent = new EventDefinition<bool>();

        /// <summary>
        /// Event raised when new variables were added to select <see cref="IDE.Definitions.CodeModel.Service.IVariablesEmitter"/>
        /// <para>
        /// Provides information about created variables.
        /// </para>
        /// <para>
        /// First parameter is an emitter device.
        /// Second parameter is an enumeration with new variables grouped into sections.
        /// </para>
        /// Available since 2020.9.
        /// </summary>
        public static readonly EventDefinition<(Item, IReadOnlyDictionary<SectionMapKey, VariableValueNode>)> RuntimeInfoManagerValuesAddedEvent = new EventDefinition<(Item, IReadOnlyDictionary<SectionMapKey, VariableValueNode>)>();
    }
}
