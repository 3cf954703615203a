/*
 * Server plug-in library that, on load, builds the TorsaRix V2 infrastructure, puts it in the
 * server's volatile storage and registers it as the history provider for value properties keyed by
 * the serialization GUID of TorsaRixSettingsValueProperty. It then passes each project start and
 * stop phase on to that infrastructure. Before each call it points the params' diagnostics parent
 * at the "TorsaRixProfile" sub-entry, and after it sets status and phase on that entry. If
 * LibraryLoaded got a null environment, the infrastructure stays null and every phase handler does
 * nothing.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.History;
using System;
using System.Threading.Tasks;
using RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack
{
    /// <summary>
    /// Server plug-in that sets up the JalmeDor DB history provider and reports its start and stop
    /// steps to the server diagnostics.
    /// </summary>
    public class PropertiesLibrary : ModuleLibrary<DPPropertyDescription>
    {
        /// <summary>
        /// Identifies the library and is also the key under which the infrastructure is kept in
        /// volatile storage.
        /// </summary>
        internal static readonly Guid m_LibraryGuid = new("38904BC5-EE04-4DF7-A8CE-81144B93FA56");
        /// <summary>
        /// Every serializable type in this pack reads and writes its names under this namespace, so
        /// changing it makes data written under the old value unreadable by name.
        /// </summary>
        public const string HistoryPropertiesXmlNamespace = "http://schemas.vendor.example/scada/hist-props";

        /// <summary>
        /// Stays null until LibraryLoaded runs with a non-null environment, which is why each phase
        /// handler checks it first.
        /// </summary>
        private TorsaRixInfrastructureV2 m_TorsaRixInfrastructure = default;        

        #region Constructor
        public PropertiesLibrary() : base("History Properties Library Basic Pack")
        {                        
            // This settings value property description is the only module description the library
            // adds.
            m_ModuleDescriptions.Add(new TorsaRixSettingsValuePropertyDescription());            
        }

        public override Guid LibraryGuid
        {
            get { return m_LibraryGuid; }
        }

        #endregion

        #region Plugin initialization
        public override void LibraryLoaded(IServerEnvironment serverEnvironment)
        {
            if (serverEnvironment != null)
            {
                m_TorsaRixInfrastructure = new TorsaRixInfrastructureV2(serverEnvironment);
                // Stored under the library GUID and a fixed name, so the same instance can be
                // fetched from volatile storage elsewhere.
                serverEnvironment.VolatileStorage.AddToVolatileStorage(m_LibraryGuid, "TorsaRixInfrastructureV2", m_TorsaRixInfrastructure);                
                
                // we will give to value property the specific JalmeDor DbAccess guid, so that we can specifically select access to this provider ...
                serverEnvironment.ValuePropertyHistoryRegister.Add(new ValueHistoryDescriptor(SerializationGuidAttribute.GetTypeGuid(typeof(TorsaRixSettingsValueProperty)), "JalmeDor DB Access V2"),
                                                                   m_TorsaRixInfrastructure);
            }
        }

        public override void UnloadLibrary()
        {
            base.UnloadLibrary();            
        }

        private const string PlugName_TorsaRixProfile = "TorsaRixProfile";

        /// <summary>
        /// Both handled phases run a full initialization, and any other phase is ignored here.
        /// </summary>
        public override void ProjectStarting(ProjectStartingParams startingParams)
        {
            switch (startingParams.Phase)
            {
                case ProjectStartingPhase.BeforeProjectStarted: BeforeProjectStarted(startingParams, RunCommand.StartFullInit); break;
                case ProjectStartingPhase.ProjectStarted: ProjectStarted(startingParams, RunCommand.StartFullInit); break;
            }
        }

        /// <summary>
        /// No starting phase has its own wait in this library, so it defers to the base behaviour.
        /// </summary>
        public override Task WaitToCompleteStartingPhase(ProjectStartingParams startingParams)
        {
            return base.WaitToCompleteStartingPhase(startingParams);
        }

        /// <summary>
        /// The diagnostics parent is replaced by this plug-in's sub-entry before the call, so the
        /// infrastructure reports under it. The sub-entry named by PlugName_TorsaRixProfile must
        /// already exist.
        /// </summary>
        private void BeforeProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            // The parent must be a DiagPlugin, or this cast throws before any work is done.
            var parentDiag = (DiagPlugin)startingParams.ParentDiag;
            
            if (m_TorsaRixInfrastructure != null)
            {                
                DiagPlugin plug = parentDiag.SubPlugins[PlugName_TorsaRixProfile];
                try
                {
                    plug.SetStatus(DiagStatus.StartProcess);
                    startingParams.ParentDiag = plug;                    
                    m_TorsaRixInfrastructure.BeforeProjectStarted(startingParams, runCommand);
                    plug.Phase = DiagPluginPhase.Started;
                    // The stopwatch is stopped only on success. On failure the entry gets Error
                    // with the exception, which is not passed on to the caller.
                    plug.Stopwatch_Stop();
                }
                catch (Exception ex)
                {
                    plug.SetStatus(DiagStatus.Error, ex);
                }
            }            
        }

        private void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            var parentDiag = (DiagPlugin)startingParams.ParentDiag;
            

            if (m_TorsaRixInfrastructure != null)
            {
                DiagPlugin plug = parentDiag.SubPlugins[PlugName_TorsaRixProfile];
                // Runs only while the entry is still in its starting state, and skips the phase
                // without notice otherwise.
                if (plug.IsStarting())
                { 
                    try
                    {
                        startingParams.ParentDiag = plug;
                        m_TorsaRixInfrastructure.ProjectStarted(startingParams, runCommand);
                        // A successful second start phase moves the entry to Active with status
                        // Inited.
                        plug.Phase = DiagPluginPhase.Active;
                        plug.SetStatus(DiagStatus.Inited);
                    }
                    catch (Exception ex)
                    {                        
                        plug.SetStatus(DiagStatus.Error, ex);
                    }
                }
            }            
        }

        
        public override void ProjectStopping(ProjectStoppingParams stoppingParams)
        {
            switch (stoppingParams.Phase)
            {
                case ProjectStoppingPhase.BeforeProjectStopped: BeforeProjectStopped(stoppingParams); break;
                case ProjectStoppingPhase.ProjectStopped: ProjectStopped(stoppingParams);break;
            }
        }

        /// <summary>
        /// Only the BeforeProjectStopped phase waits on the infrastructure, and every other
        /// stopping phase uses the base wait.
        /// </summary>
        public override async Task WaitToCompleteStoppingPhaseAsync(ProjectStoppingParams stoppingParams)
        {
            if (stoppingParams.Phase == ProjectStoppingPhase.BeforeProjectStopped) await WaitToCompleteBeforeProjectStoppedAsync(stoppingParams);
            else await base.WaitToCompleteStoppingPhaseAsync(stoppingParams);
        }

        private async Task WaitToCompleteBeforeProjectStoppedAsync(ProjectStoppingParams stoppingParams)
        {
            var parentDiag = (DiagPlugin)stoppingParams.ParentDiag;

            if (m_TorsaRixInfrastructure != null)
            {                
                DiagPlugin plug = parentDiag.SubPlugins[PlugName_TorsaRixProfile];

                try
                {                    
                    stoppingParams.ParentDiag = plug;
                    // The infrastructure's stop is awaited here, so a failure inside it is caught
                    // below and recorded as ErrorFinish.
                    await m_TorsaRixInfrastructure.WaitToStopAsync(stoppingParams);
                }
                catch (Exception ex)
                {                    
                    plug.SetStatus(DiagStatus.ErrorFinish, ex);
                }
            }
        }

        private void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
        {
            var parentDiag = (DiagPlugin)stoppingParams.ParentDiag;

            if (m_TorsaRixInfrastructure != null)
            {                
                DiagPlugin plug = parentDiag.SubPlugins[PlugName_TorsaRixProfile];

                try
                {                    
                    stoppingParams.ParentDiag = plug;
                    // The synchronous pre-stop notice; its asynchronous completion is awaited
                    // separately in WaitToCompleteBeforeProjectStoppedAsync.
                    m_TorsaRixInfrastructure.BeforeProjectStopped(stoppingParams);
                }
                catch (Exception ex)
                {                    
                    plug.SetStatus(DiagStatus.ErrorFinish, ex);
                }
            }
        }

        private void ProjectStopped(ProjectStoppingParams stoppingParams)
        {
            var parentDiag = (DiagPlugin)stoppingParams.ParentDiag;

            if (m_TorsaRixInfrastructure != null)
            {
                DiagPlugin plug = parentDiag.SubPlugins[PlugName_TorsaRixProfile];

                try
                {                    
                    stoppingParams.ParentDiag = plug;
                    m_TorsaRixInfrastructure.ProjectStopped(stoppingParams);

                    // Finished and Stopped are set only while the entry is still stopping.
                    // Otherwise the status set earlier, such as ErrorFinish, is left as it is.
                    if (plug.IsStopping())
                    {                        
                        plug.SetStatus(DiagStatus.Finished);
                        plug.Phase = DiagPluginPhase.Stopped;
                    }                    
                }
                catch (Exception ex)
                {                    
                    plug.SetStatus(DiagStatus.ErrorFinish, ex);
                }
            }
        }

    #endregion
    }
}
