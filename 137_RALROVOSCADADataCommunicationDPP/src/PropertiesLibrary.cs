/*
 * Registers the description objects for the communication value property types and one action
 * property. On load it pulls driver and channel plugins from folders beside the entry assembly
 * and, given a server environment, builds the kernel communication infrastructure and publishes it
 * in volatile storage. Project start and stop phases are forwarded to that infrastructure under
 * the "Comm" diagnostic sub-plugin. Exceptions are recorded as diagnostic status instead of being
 * rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using RALROVO.SCADA.Data.CommunicationDPProperties.ActionProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    public class PropertiesLibrary : ModuleLibrary<DPPropertyDescription>
    {
        public const string CommunicationPropertiesXmlNamespace = "http://dev.vendor.example/scada/comm-props";

        internal static readonly Guid m_LibraryGuid = new Guid("251DFD40-109B-4306-8A36-2453FA08DD6D");

        /// <summary>
        /// Set only when LibraryLoaded receives a non-null environment; the start and stop handlers
        /// call it without a check, so they rely on that having happened.
        /// </summary>
        private KernelCommunicationInfrastructure m_CommInfrastructure;

        public PropertiesLibrary()
            : base("Communication properties library")
        {
            // Each description creates instances of one property type, such as
            // StringCommunicationValuePropertyDescription building
            // StringCommunicationValueProperty.
            m_ModuleDescriptions.Add(new DoubleCommunicationValuePropertyDescription());
            m_ModuleDescriptions.Add(new BoolCommunicationValuePropertyDescription());
            m_ModuleDescriptions.Add(new Int64CommunicationValuePropertyDescription());
            m_ModuleDescriptions.Add(new DateTimeCommunicationValuePropertyDescription());
            m_ModuleDescriptions.Add(new TPGCommunicationValuePropertyDescription());
            m_ModuleDescriptions.Add(new BasicTpgCommunicationValuePropertyDescription());
            m_ModuleDescriptions.Add(new StringCommunicationValuePropertyDescription());
            m_ModuleDescriptions.Add(new TimeSpanCommunicationValuePropertyDescription());
            m_ModuleDescriptions.Add(new AlarmPointCommunicationValuePropertyDescription());
            m_ModuleDescriptions.Add(new TPGValueSetActionPropertyDescription());
        }

        public override Guid LibraryGuid
        {
            get { return m_LibraryGuid; }
        }

        public override void LibraryLoaded(IServerEnvironment serverEnvironment)
        {
            // Plugins load from the "Drivers" and "Channels" subfolders of the entry assembly's
            // directory, even when no environment is given.
            var currentDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar;
            KernelCommunicationInfrastructure.LoadPlugins(Path.Combine(currentDirectory, "Drivers"), Path.Combine(currentDirectory, "Channels"));

            if (serverEnvironment != null)
            {
                m_CommInfrastructure = new KernelCommunicationInfrastructure(serverEnvironment);
                // Published under the library GUID and this key in the environment's volatile
                // storage.
                serverEnvironment.VolatileStorage.AddToVolatileStorage(m_LibraryGuid, "KernelCommunicationInfrastructure", m_CommInfrastructure);
            }
        }

        private const string PlugName_Comm = "Comm";

        /// <summary>
        /// Only the StartAllServices phase triggers work, always as RunCommand.LocalStart; other
        /// phases are ignored.
        /// </summary>
        public override void ProjectStarting(ProjectStartingParams startingParams)
        {
            switch (startingParams.Phase)
            {
                case ProjectStartingPhase.StartAllServices: ProjectStarted(startingParams, RunCommand.LocalStart); break;
            }
        }

        private void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            // Casts the parent diagnostic to DiagPlugin and picks its "Comm" sub-plugin.
            // ParentDiag on the shared params object is then overwritten with that sub-plugin, so
            // the caller sees the changed value after this returns.
            var diag = ((DiagPlugin)startingParams.ParentDiag).SubPlugins[PlugName_Comm];
            diag.SetStatus(DiagStatus.Starting);
            try
            {
                startingParams.ParentDiag = diag;
                diag.Stopwatch_Start();
                m_CommInfrastructure.ProjectStarted(startingParams, runCommand);
                diag.Phase = DiagPluginPhase.WorkAfterStart;
                diag.SetStatus(DiagStatus.Running);
            }
            catch (Exception ex)
            {
                // A failed start is recorded on the sub-plugin; the exception does not reach the
                // caller.
                diag.SetStatus(DiagStatus.StartingError, ex);
            }
        }

        /// <summary>
        /// BeforeStopAllServices and StopAllServices are handled separately; other phases are
        /// ignored.
        /// </summary>
        public override void ProjectStopping(ProjectStoppingParams stoppingParams)
        {
            switch (stoppingParams.Phase)
            {
                case ProjectStoppingPhase.BeforeStopAllServices: BeforeProjectStopped(stoppingParams); break;
                case ProjectStoppingPhase.StopAllServices: ProjectStopped(stoppingParams); break;
            }

        }

        /// <summary>
        /// On success nothing changes the sub-plugin's status; only a failure is recorded, as
        /// StoppingError.
        /// </summary>
        private void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
        {
            var diag = ((DiagPlugin)stoppingParams.ParentDiag).SubPlugins[PlugName_Comm];
            try
            {
                stoppingParams.ParentDiag = diag;
                m_CommInfrastructure.BeforeProjectStopped(stoppingParams);
            }
            catch (Exception ex)
            {
                diag.SetStatus(DiagStatus.StoppingError, ex);
            }
        }

        private void ProjectStopped(ProjectStoppingParams stoppingParams)
        {
            var diag = ((DiagPlugin)stoppingParams.ParentDiag).SubPlugins[PlugName_Comm];
            try
            {
                stoppingParams.ParentDiag = diag;
                diag.Stopwatch_Start();
                m_CommInfrastructure.ProjectStopped(stoppingParams);
                {
                    // Marks the sub-plugin Stopped only if it still reports stopping; any other
                    // status set during the stop is left as it is.
                    if (diag.IsStopping())
                    {
                        diag.SetStatus(DiagStatus.Stopped);
                        diag.Phase = DiagPluginPhase.DownCommands;
                    }
                }
            }
            catch (Exception ex)
            {
                diag.SetStatus(DiagStatus.StoppingError, ex);
            }
        }

    }
}
