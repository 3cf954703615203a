#region Using directives

using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Events
{
    /// <summary>
    /// Definition of build events
    /// </summary>
    public static class BuildEvents
    {
        /// <summary>
        /// Event to notify about starting of compilation for selected items [input: document items]
        /// </summary>
        public static readonly EventDefinition<Item[]> CompilationStartedEvent = new EventDefinition<Item[]>();

        /// <summary>
        /// Event to notify about finishing of compilation for selected items [data: document items]
        /// </summary>
        public static readonly EventDefinition<Item[]> CompilationFinishedEvent = new EventDefinition<Item[]>();

        /// <summary>
        /// Event to notify about starting of deploying. The function gets "True" if no valid image was available and "False" if an updated image was uploaded. 
        /// Available since 2020.0.
        /// </summary>
        public static readonly EventDefinition<bool> DeployStartedEvent = new EventDefinition<bool>();

        /// <summary>
        /// Event to notify about finishing of deploying. Any combination of the two bool parameters can occur.
        /// <para>
        /// First parameter: true if one or more failures occurred. False if all devices were deployed successfully.
        /// </para>
        /// <para>
        /// Second parameter: The function gets "True" if no valid image was available and "False" if an updated image was uploaded. 
        /// </para>
        /// Available since 2020.0.
        /// </summary>
        public static readonly EventDefinition<bool> DeployFinishedEvent = new EventDefinition<bool>();

        /// <summary>
        /// Event to notify about finished variable upload. Available since 2023.6.
        /// <para>
        /// The Data property is a tuple consisting of an array of the uploaded items and an array of boolean flags.
        /// </para>
        /// </summary>
        public static readonly EventDefinition<Tuple<Item[], bool[]>> UploadFinishedEvent = new EventDefinition<Tuple<Item[], bool[]>>();
    }
}
