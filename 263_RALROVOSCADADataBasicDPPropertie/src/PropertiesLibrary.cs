/*
 * Registers this library's value and action property descriptions, builds three infrastructure
 * objects when the library is loaded, and passes project start and stop phases on to each of them.
 * The constructor fills the inherited m_ModuleDescriptions list. LibraryLoaded creates the alarm
 * server, TorsaRix and file history infrastructures, stores each in volatile storage, and
 * registers them with the environment's history and data-filter registers. Each phase method reads
 * the library's diagnostic node from the params and looks up one sub-node per infrastructure by
 * name. It then points ParentDiag at that sub-node, calls the infrastructure, and records any
 * exception on that sub-node's status. ProjectStarted gates each infrastructure on its sub-node's
 * IsStarting() check, and BeforeProjectStarted sets that node's Phase to Starting only after a
 * call that did not throw.
 */
using System;
using System.Threading.Tasks;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.TorsaRix;
using RALROVO.SCADA.Shared.History;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Data.BasicDPProperties.AlarmServer;
using RALROVO.SCADA.Data.BasicDPProperties.FileHistory;
using RALROVO.Core.Nt;

namespace RALROVO.SCADA.Data.BasicDPProperties
{
    public class PropertiesLibrary : ModuleLibrary<DPPropertyDescription>
    {	
		/// <summary>
		/// Returned by LibraryGuid and also used as the owner key for the three volatile storage
		/// entries made in LibraryLoaded.
		/// </summary>
		internal static readonly Guid m_LibraryGuid = new Guid("CE12F608-7AAC-4447-B9A3-44B3553758AD");

		public override Guid LibraryGuid { get { return m_LibraryGuid; }}

        /// <summary>
        /// These stay null until LibraryLoaded runs with a non-null environment, and every phase
        /// method checks them for null before use.
        /// </summary>
        private AlarmServerInfrastructure m_AlarmServerInfrastructure;
        private TorsaRixInfrastructure m_TorsaRixInfrastructure;
        private FileHistoryInfrastructure m_FileHistoryInfrastructure;

        /// <summary>
        /// Keys into the SubPlugins collection of the library's diagnostic node; one name per
        /// infrastructure.
        /// </summary>
        private const string PlugName_AlarmServer = "AlarmServer";
        private const string PlugName_TorsaRix = "TorsaRix";
        private const string PlugName_FileHistory = "FileHistory";

        /// <summary>
        /// The base constructor receives the display name, and the body adds one description object
        /// per property or action type this library provides.
        /// </summary>
        public PropertiesLibrary() 
            : base("Basic properties library")
        {
            
            m_ModuleDescriptions.Add(new DoubleValuePropertyDescription());
            m_ModuleDescriptions.Add(new Int64ValuePropertyDescription());
            m_ModuleDescriptions.Add(new BoolValuePropertyDescription());
            m_ModuleDescriptions.Add(new StringValuePropertyDescription());
            m_ModuleDescriptions.Add(new StateMappingValuePropertyDescription());
            m_ModuleDescriptions.Add(new DateTimeValuePropertyDescription());
            m_ModuleDescriptions.Add(new TimeSpanValuePropertyDescription());
            // These three settings descriptions match the property types whose serialization Guids
            // LibraryLoaded registers with the history registers.
            m_ModuleDescriptions.Add(new AlarmServerSettingsValuePropertyDescription());
            m_ModuleDescriptions.Add(new TorsaRixSettingsValuePropertyDescription());
            m_ModuleDescriptions.Add(new FileHistorySettingsValuePropertyDescription());
            
            m_ModuleDescriptions.Add(new AnalogValueInitActionPropertyDescription());


            m_ModuleDescriptions.Add(new ReferenceValuePropertyDescription());
            m_ModuleDescriptions.Add(new ByteArrayValuePropertyDescription());
            m_ModuleDescriptions.Add(new FarReferenceValuePropertyDescription());
            m_ModuleDescriptions.Add(new TPGSetupValuePropertyDescription());
            m_ModuleDescriptions.Add(new WeatherForecastPropertyDescription());
            m_ModuleDescriptions.Add(new StandardVisualPropertiesValuePropertyDescription());
            m_ModuleDescriptions.Add(new PlanningCalendarValuePropertyDescription());
            m_ModuleDescriptions.Add(new BasicTpgValuePropertyDescription());
            m_ModuleDescriptions.Add(new TagValuePropertyDescription());
            m_ModuleDescriptions.Add(new SerializableValuesListValuePropertyDescription());
            m_ModuleDescriptions.Add(new ActiveStatesValuePropertyDescription());

            
            m_ModuleDescriptions.Add(new IncDecActionPropertyDescription());
            m_ModuleDescriptions.Add(new AnalogValueInitActionPropertyDescription());
            m_ModuleDescriptions.Add(new MaskValueActionPropertyDescription());

            m_ModuleDescriptions.Add(new DateTimeValueInitActionPropertyDescription());
            m_ModuleDescriptions.Add(new StringValueInitActionPropertyDescription());

            m_ModuleDescriptions.Add(new UserScriptActionPropertyDescription());
            m_ModuleDescriptions.Add(new BasicTpgValueSetActionPropertyDescription());

            m_ModuleDescriptions.Add(new Int64ValueInitActionPropertyDescription());
            m_ModuleDescriptions.Add(new PlanningCalendarSetActionPropertyDescription());
            m_ModuleDescriptions.Add(new TimeSpanValueInitActionPropertyDescription());

            m_ModuleDescriptions.Add(new AlarmActionPropertyDescription());


        }

        /// <summary>
        /// With a null environment nothing is created, so the three fields stay null and all later
        /// phase handling skips every infrastructure.
        /// </summary>
        public override void LibraryLoaded(IServerEnvironment serverEnvironment)
        {
            if (serverEnvironment != null)
            {
                m_AlarmServerInfrastructure = new AlarmServerInfrastructure(serverEnvironment);
                // The instance is stored under the library Guid together with a fixed name string.
                serverEnvironment.VolatileStorage.AddToVolatileStorage(m_LibraryGuid, "AlarmServerInfrastructure", m_AlarmServerInfrastructure);

                m_TorsaRixInfrastructure = new TorsaRixInfrastructure(serverEnvironment);
                serverEnvironment.VolatileStorage.AddToVolatileStorage(m_LibraryGuid, "TorsaRixInfrastructure", m_TorsaRixInfrastructure);
                // The type Guid comes from the SerializationGuid attribute of
                // TorsaRixSettingsValueProperty, so value history for that property type is served
                // by the TorsaRix infrastructure.
                serverEnvironment.ValuePropertyHistoryRegister.Add(new ValueHistoryDescriptor(SerializationGuidAttribute.GetTypeGuid(typeof(TorsaRixSettingsValueProperty)), "JalmeDor DB Access"), m_TorsaRixInfrastructure);

                // The alarm server infrastructure is registered as the alarm history provider for
                // the AlarmServerSettingsValueProperty type Guid.
                serverEnvironment.AlarmHistoryRegister.Add(new AlarmHistoryDescriptor(SerializationGuidAttribute.GetTypeGuid(typeof(AlarmServerSettingsValueProperty)), "JalmeDor Alarm Server"), m_AlarmServerInfrastructure);

                m_FileHistoryInfrastructure = new FileHistoryInfrastructure(serverEnvironment);
                serverEnvironment.VolatileStorage.AddToVolatileStorage(m_LibraryGuid, "FileHistoryInfrastructure", m_FileHistoryInfrastructure);
                serverEnvironment.ValuePropertyHistoryRegister.Add(new ValueHistoryDescriptor(SerializationGuidAttribute.GetTypeGuid(typeof(FileHistorySettingsValueProperty)), "File history Access"), m_FileHistoryInfrastructure);

                // Save pulses start at load time, not at project start, and are stopped again in
                // UnloadLibrary.
                m_FileHistoryInfrastructure.StartSavePulses();

                // A new TagValueDataFilterProvider is registered under TagValueDataFilterId; the
                // library keeps no reference to it.
                serverEnvironment.DataFilterRegister.Add(new DataFilterDescriptor(TagValueDataFilterParameter.TagValueDataFilterId, "Tag value property"), new TagValueDataFilterProvider());

            }
        }

        /// <summary>
        /// Stops the file history save pulses before the base class unloads the library.
        /// </summary>
        public override void UnloadLibrary()
        {
            m_FileHistoryInfrastructure.StopSavePulses();
            base.UnloadLibrary();
        }


        /// <summary>
        /// Project changes are passed on to the TorsaRix and alarm server infrastructures; file
        /// history receives no call here.
        /// </summary>
        public override void ProjectChange(ProjectChangeParams changeParams)
		{
            if (m_TorsaRixInfrastructure != null) m_TorsaRixInfrastructure.ProjectChange(changeParams);
		    if (m_AlarmServerInfrastructure != null) m_AlarmServerInfrastructure.ProjectChange(changeParams);
		}


        /// <summary>
        /// Only two phases are handled; any other phase value falls through the switch with no
        /// action. Both handled phases pass RunCommand.Start.
        /// </summary>
        public override void ProjectStarting(ProjectStartingParams startingParams)
        {
            switch (startingParams.Phase)
            {
                case ProjectStartingPhase.BeforeProjectStarted:
                    BeforeProjectStarted(startingParams, RunCommand.Start);
                    break;

                case ProjectStartingPhase.ProjectStarted:
                    ProjectStarted(startingParams, RunCommand.Start);
                    break;
            }
        }


        private void BeforeProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            // The library node must be read first, because each block below overwrites
            // startingParams.ParentDiag with its own sub-node. The cast throws
            // InvalidCastException if the caller passes anything other than a DiagPlugin.
            var diagLibrary = (DiagPlugin)startingParams.ParentDiag;

            {
                if (m_AlarmServerInfrastructure != null)
                {
                    var diagAlarmServer = diagLibrary.SubPlugins[PlugName_AlarmServer];
                    try
                    {
                        // The node is reset to Precreated before the infrastructure call, so a
                        // node left in an error state by an earlier run starts clean.
                        diagAlarmServer.SetStatus(DiagStatus.Precreated);

                        // The infrastructure sees its own sub-node as ParentDiag. After this
                        // method returns, ParentDiag still points at the last sub-node that was
                        // set.
                        startingParams.ParentDiag = diagAlarmServer;
                        m_AlarmServerInfrastructure.BeforeProjectStarted(startingParams, runCommand);
                        // Phase becomes Starting only when the call returns normally. If the call
                        // throws, the catch records Error on this node, and the next
                        // infrastructures still run.
                        diagAlarmServer.Phase = DiagPluginPhase.Starting;
                    }
                    catch (Exception ex)
                    {
                        diagAlarmServer.SetStatus(DiagStatus.Error, ex);
                    }
                }
            }

            {
                if (m_TorsaRixInfrastructure != null)
                {
                    var diagTorsaRix = diagLibrary.SubPlugins[PlugName_TorsaRix];
                    try
                    {
                        diagTorsaRix.SetStatus(DiagStatus.Precreated);

                        startingParams.ParentDiag = diagTorsaRix;
                        m_TorsaRixInfrastructure.BeforeProjectStarted(startingParams, runCommand);
                        diagTorsaRix.Phase = DiagPluginPhase.Starting;
                    }
                    catch (Exception ex)
                    {
                        diagTorsaRix.SetStatus(DiagStatus.Error, ex);
                    }
                }
            }

            {
                if (m_FileHistoryInfrastructure != null)
                {
                    var diagFileHistoryInfrastructure = diagLibrary.SubPlugins[PlugName_FileHistory];
                    try
                    {
                        diagFileHistoryInfrastructure.SetStatus(DiagStatus.Precreated);

                        startingParams.ParentDiag = diagFileHistoryInfrastructure;
                        m_FileHistoryInfrastructure.BeforeProjectStarted(startingParams, runCommand);
                        diagFileHistoryInfrastructure.Phase = DiagPluginPhase.Starting;
                    }
                    catch (Exception ex)
                    {
                        diagFileHistoryInfrastructure.SetStatus(DiagStatus.Error, ex);
                    }
                }
            }
        }

        /// <summary>
        /// This is the second start phase. Each infrastructure runs only if its sub-node passes
        /// IsStarting(), which ties it to a successful BeforeProjectStarted.
        /// </summary>
        private void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            // As before, the library node is captured before ParentDiag is replaced by each
            // sub-node.
            var diagLibrary = (DiagPlugin)startingParams.ParentDiag;

            {
                if (m_AlarmServerInfrastructure != null)
                {
                    var diagAlarmServer = diagLibrary.SubPlugins[PlugName_AlarmServer];
                    if (diagAlarmServer.IsStarting())
                    {
                        try
                        {
                            startingParams.ParentDiag = diagAlarmServer;

                            // The stopwatch starts right before the call, so the measured time
                            // covers this infrastructure's ProjectStarted.
                            diagAlarmServer.Stopwatch_Start();
                            m_AlarmServerInfrastructure.ProjectStarted(startingParams, runCommand);
                            // Phase is set to Running and status to Runs only after the call
                            // returns. An exception leaves the phase unchanged and sets status
                            // Error.
                            diagAlarmServer.Phase = DiagPluginPhase.Running;

                            diagAlarmServer.SetStatus(DiagStatus.Runs);
                        }
                        catch (Exception ex)
                        {
                            diagAlarmServer.SetStatus(DiagStatus.Error, ex);
                        }
                    }
                }
            }

            {
                if (m_TorsaRixInfrastructure != null)
                {
                    var diagTorsaRix = diagLibrary.SubPlugins[PlugName_TorsaRix];
                    if (diagTorsaRix.IsStarting())
                    {
                        try
                        {
                            startingParams.ParentDiag = diagTorsaRix;

                            diagTorsaRix.Stopwatch_Start();
                            m_TorsaRixInfrastructure.ProjectStarted(startingParams, runCommand);
                            diagTorsaRix.Phase = DiagPluginPhase.Running;

                            diagTorsaRix.SetStatus(DiagStatus.Runs);
                        }
                        catch (Exception ex)
                        {
                            diagTorsaRix.SetStatus(DiagStatus.Error, ex);
                        }
                    }
                }
            }


            {
                if (m_FileHistoryInfrastructure != null)
                {
                    var diagFileHistoryInfrastructure = diagLibrary.SubPlugins[PlugName_FileHistory];
                    if (diagFileHistoryInfrastructure.IsStarting())
                    {
                        try
                        {
                            startingParams.ParentDiag = diagFileHistoryInfrastructure;

                            diagFileHistoryInfrastructure.Stopwatch_Start();
                            m_FileHistoryInfrastructure.ProjectStarted(startingParams, runCommand);
                            diagFileHistoryInfrastructure.Phase = DiagPluginPhase.Running;

                            diagFileHistoryInfrastructure.SetStatus(DiagStatus.Runs);
                        }
                        catch (Exception ex)
                        {
                            diagFileHistoryInfrastructure.SetStatus(DiagStatus.Error, ex);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Other stopping phases are ignored here. The async waiting for BeforeProjectStopped is
        /// handled separately in WaitToCompleteStoppingPhaseAsync.
        /// </summary>
        public override void ProjectStopping(ProjectStoppingParams stoppingParams)
        {
            switch (stoppingParams.Phase)
            {
                case ProjectStoppingPhase.BeforeProjectStopped:
                    BeforeProjectStopped(stoppingParams);
                    break;

                case ProjectStoppingPhase.ProjectStopped:
                    ProjectStopped(stoppingParams);
                    break;
            }
        }


        /// <summary>
        /// Only BeforeProjectStopped gets its own wait logic; every other phase defers to the base
        /// implementation.
        /// </summary>
        public override async Task WaitToCompleteStoppingPhaseAsync(ProjectStoppingParams stoppingParams)
        {
            switch (stoppingParams.Phase)
            {
                case ProjectStoppingPhase.BeforeProjectStopped:
                    await WaitToCompleteBeforeProjectStoppedAsync(stoppingParams);
                    break;

                default:
                    await base.WaitToCompleteStoppingPhaseAsync(stoppingParams);
                    break;
            }
        }

        /// <summary>
        /// The alarm server and then TorsaRix are awaited one after the other, and only these two
        /// are awaited in this method.
        /// </summary>
        private async Task WaitToCompleteBeforeProjectStoppedAsync(ProjectStoppingParams stoppingParams)
        {
            DiagPlugin diagLibrary = (DiagPlugin)stoppingParams.ParentDiag;

            {
                if (m_AlarmServerInfrastructure != null)
                {
                    var diagAlarmServer = diagLibrary.SubPlugins[PlugName_AlarmServer];
                    try
                    {
                        // ParentDiag is switched to the sub-node before awaiting, as in the
                        // synchronous phase methods.
                        stoppingParams.ParentDiag = diagAlarmServer;
                        await m_AlarmServerInfrastructure.WaitToStopAsync(stoppingParams);
                    }
                    catch (Exception ex)
                    {
                        // A failure while waiting is recorded with status Stopping rather than
                        // Error, and the TorsaRix wait still follows.
                        diagAlarmServer.SetStatus(DiagStatus.Stopping, ex);
                    }
                }         
            }

            {
                if (m_TorsaRixInfrastructure != null)
                {
                    var diagTorsaRix = diagLibrary.SubPlugins[PlugName_TorsaRix];
                    try
                    {
                        stoppingParams.ParentDiag = diagTorsaRix;
                        await m_TorsaRixInfrastructure.WaitToStopAsync(stoppingParams);
                    }
                    catch (Exception ex)
                    {
                        diagTorsaRix.SetStatus(DiagStatus.Stopping, ex);
                    }
                }
            }

        }

        /// <summary>
        /// Calls each infrastructure's BeforeProjectStopped in a fixed order: alarm server,
        /// TorsaRix, file history. An exception is recorded on that infrastructure's node and does
        /// not stop the later calls.
        /// </summary>
        private void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
        {
            DiagPlugin diagLibrary = (DiagPlugin)stoppingParams.ParentDiag;
            {
                if (m_AlarmServerInfrastructure != null)
                {
                    var diagAlarmServer = diagLibrary.SubPlugins[PlugName_AlarmServer];
                    try
                    {
                        stoppingParams.ParentDiag = diagAlarmServer;
                        m_AlarmServerInfrastructure.BeforeProjectStopped(stoppingParams);
                    }
                    catch (Exception ex)
                    {
                        diagAlarmServer.SetStatus(DiagStatus.Stopping, ex);
                    }
                }
            }
            {
                if (m_TorsaRixInfrastructure != null)
                {
                    var diagTorsaRix = diagLibrary.SubPlugins[PlugName_TorsaRix];
                    try
                    {
                        stoppingParams.ParentDiag = diagTorsaRix;
                        m_TorsaRixInfrastructure.BeforeProjectStopped(stoppingParams);
                    }
                    catch (Exception ex)
                    {
                        diagTorsaRix.SetStatus(DiagStatus.Stopping, ex);
                    }
                }
            }

            {
                if (m_FileHistoryInfrastructure != null)
                {
                    var diagFileHistoryInfrastructure = diagLibrary.SubPlugins[PlugName_FileHistory];
                    try
                    {
                        stoppingParams.ParentDiag = diagFileHistoryInfrastructure;
                        m_FileHistoryInfrastructure.BeforeProjectStopped(stoppingParams);
                    }
                    catch (Exception ex)
                    {
                        diagFileHistoryInfrastructure.SetStatus(DiagStatus.Stopping, ex);
                    }
                }
            }

        }

        /// <summary>
        /// This is the final stop phase. For the alarm server and TorsaRix, a node that is still
        /// stopping is moved back to Precreated so that a later start can begin again from
        /// BeforeProjectStarted.
        /// </summary>
        private void ProjectStopped(ProjectStoppingParams stoppingParams)
        {
            DiagPlugin diagLibrary = (DiagPlugin)stoppingParams.ParentDiag;

            {
                if (m_AlarmServerInfrastructure != null)
                {
                    var diagAlarmServer = diagLibrary.SubPlugins[PlugName_AlarmServer];
                    try
                    {
                        stoppingParams.ParentDiag = diagAlarmServer;
                        // The stopwatch runs only when the node is in the stopping state, so nodes
                        // that failed earlier are not timed.
                        if (diagAlarmServer.IsStopping())
                        {
                            diagAlarmServer.Stopwatch_Start();
                        }
                        m_AlarmServerInfrastructure.ProjectStopped(stoppingParams);
                        // IsStopping() is checked again after the call, so a status change made
                        // during ProjectStopped decides whether the node is marked Stopped and
                        // reset to Precreated.
                        if (diagAlarmServer.IsStopping())
                        {
                            diagAlarmServer.SetStatus(DiagStatus.Stopped);
                            diagAlarmServer.Phase = DiagPluginPhase.Precreated;
                        }
                    }
                    catch (Exception ex)
                    {
                        diagAlarmServer.SetStatus(DiagStatus.Stopping, ex);
                    }
                }
            }

            {
                if (m_TorsaRixInfrastructure != null)
                {
                    var diagTorsaRix = diagLibrary.SubPlugins[PlugName_TorsaRix];
                    try
                    {
                        stoppingParams.ParentDiag = diagTorsaRix;
                        if (diagTorsaRix.IsStopping())
                        {
                            diagTorsaRix.Stopwatch_Start();
                        }
                        m_TorsaRixInfrastructure.ProjectStopped(stoppingParams);
                        if (diagTorsaRix.IsStopping())
                        {
                            diagTorsaRix.SetStatus(DiagStatus.Stopped);
                            diagTorsaRix.Phase = DiagPluginPhase.Precreated;
                        }
                    }
                    catch (Exception ex)
                    {
                        diagTorsaRix.SetStatus(DiagStatus.Stopping, ex);
                    }
                }
            }
            {
                if (m_FileHistoryInfrastructure != null)
                {
                    
                    var diagFileHistoryInfrastructure = diagLibrary.SubPlugins[PlugName_FileHistory];
                    try
                    {
                        // For file history only the diagnostic node is updated in this phase: it
                        // is set to Stopped and its phase is reset to Precreated.
                        if (diagFileHistoryInfrastructure.IsStopping())
                        {
                            diagFileHistoryInfrastructure.Stopwatch_Start();
                            diagFileHistoryInfrastructure.SetStatus(DiagStatus.Stopped);
                            diagFileHistoryInfrastructure.Phase = DiagPluginPhase.Precreated;
                        }
                    }
                    catch (Exception ex)
                    {
                        diagFileHistoryInfrastructure.SetStatus(DiagStatus.Stopping, ex);
                    }
                }
            }

        }


    }
    
}
