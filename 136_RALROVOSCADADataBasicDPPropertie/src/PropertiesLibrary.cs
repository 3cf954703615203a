/*
 * Plugs a library of data-point property descriptions into the SCADA server and drives three
 * infrastructures (alarm server, TorsaRix, file history) through the project lifecycle. The
 * constructor fills the description list. LibraryLoaded creates the infrastructures from the
 * server environment and registers them for lookup and history. ProjectStarting and
 * ProjectStopping then pass each phase to the infrastructures in a fixed order, alarm server
 * first. Each handler reads the parent diagnostic node from the params and swaps ParentDiag to the
 * matching sub-plugin node before calling the infrastructure. It records a failure on that node
 * instead of rethrowing, so one infrastructure failing does not stop the others.
 */
using RALROVO.Core.License;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.AlarmServer;
using RALROVO.SCADA.Data.BasicDPProperties.FileHistory;
using RALROVO.SCADA.Data.BasicDPProperties.TorsaRix;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Diagnostics;
using System;

namespace RALROVO.SCADA.Data.BasicDPProperties
{
	public class PropertiesLibrary : ModuleLibrary<DPPropertyDescription>
	{
		/// <summary>
		/// Identifies the library to the base class and scopes this library's entries in the
		/// server's volatile storage.
		/// </summary>
		internal static readonly Guid m_LibraryGuid = new Guid("CE12F608-7AAC-4447-B9A3-44B3553758AD");

		/// <summary>
		/// The three infrastructure fields stay null until LibraryLoaded receives a non-null
		/// environment; every lifecycle method checks them and skips any that are null.
		/// </summary>
		private AlarmServerInfrastructure m_AlarmServerInfrastructure;

		private TorsaRixInfrastructure m_TorsaRixInfrastructure;

		private FileHistoryInfrastructure m_FileHistoryInfrastructure;

		/// <summary>
		/// Keys into the parent diagnostic node's SubPlugins; the indexer is used without a check,
		/// so each name must match a sub-plugin already present there.
		/// </summary>
		private const string PlugName_AlarmServer = "AlarmServer";

		private const string PlugName_TorsaRix = "TorsaRix";

		private const string PlugName_FileHistory = "FileHistory";

		public override Guid LibraryGuid => m_LibraryGuid;

		/// <summary>
		/// Runs once before the class is first used and calls the module license check with
		/// throwingException set. An exception from a static constructor makes the type unusable,
		/// so no instance can be created without a passing check.
		/// </summary>
		static PropertiesLibrary()
		{
			ProductLicense.CheckModuleLicense(ScadaServerTraceSource.Engine, throwingException: true, performIndirectControl: true);
		}

		/// <summary>
		/// Registers the descriptions the base class exposes, value properties first and action
		/// properties after; each entry is a new instance, and the list is filled once per library
		/// instance.
		/// </summary>
		public PropertiesLibrary() : base("Basic properties library")
		{
            //Value properties
            m_ModuleDescriptions.Add(new DoubleValuePropertyDescription());
			m_ModuleDescriptions.Add(new Int64ValuePropertyDescription());
			m_ModuleDescriptions.Add(new BoolValuePropertyDescription());
			m_ModuleDescriptions.Add(new StringValuePropertyDescription());
			m_ModuleDescriptions.Add(new StateMappingValuePropertyDescription());
			m_ModuleDescriptions.Add(new DateTimeValuePropertyDescription());
			m_ModuleDescriptions.Add(new TimeSpanValuePropertyDescription());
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

            //Action properties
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
        }

		/// <summary>
		/// A null environment leaves every infrastructure field null. Otherwise each infrastructure
		/// is created and stored in volatile storage under the library GUID and a name, so other
		/// code can fetch it. TorsaRix and file history are registered as value history providers
		/// and the alarm server as an alarm history provider, each keyed by the serialization GUID
		/// of its settings value property type.
		/// </summary>
		public override void LibraryLoaded(IServerEnvironment serverEnvironment)
		{
			if (serverEnvironment != null)
			{
				m_AlarmServerInfrastructure = new RALROVO.SCADA.Data.BasicDPProperties.AlarmServer.AlarmServerInfrastructure(serverEnvironment);
				serverEnvironment.VolatileStorage.AddToVolatileStorage(m_LibraryGuid, "AlarmServerInfrastructure", m_AlarmServerInfrastructure);
				m_TorsaRixInfrastructure = new TorsaRixInfrastructure(serverEnvironment);
				serverEnvironment.VolatileStorage.AddToVolatileStorage(m_LibraryGuid, "TorsaRixInfrastructure", m_TorsaRixInfrastructure);
				serverEnvironment.ValuePropertyHistoryRegister.Add(new ValueHistoryDescriptor(SerializationGuidAttribute.GetTypeGuid(typeof(TorsaRixSettingsValueProperty)), "JalmeDor DB Access"), m_TorsaRixInfrastructure);
				serverEnvironment.AlarmHistoryRegister.Add(new AlarmHistoryDescriptor(SerializationGuidAttribute.GetTypeGuid(typeof(AlarmServerSettingsValueProperty)), "JalmeDor Alarm Server"), m_AlarmServerInfrastructure);
				m_FileHistoryInfrastructure = new FileHistoryInfrastructure(serverEnvironment);
				serverEnvironment.VolatileStorage.AddToVolatileStorage(m_LibraryGuid, "FileHistoryInfrastructure", m_FileHistoryInfrastructure);
				serverEnvironment.ValuePropertyHistoryRegister.Add(new ValueHistoryDescriptor(SerializationGuidAttribute.GetTypeGuid(typeof(FileHistorySettingsValueProperty)), "File history Access"), m_FileHistoryInfrastructure);
				// Save pulses start here, at load time rather than at project start, and are
				// stopped in UnloadLibrary.
				m_FileHistoryInfrastructure.StartSavePulses();

                // Adds a provider for filtering data by tag value, registered under the filter id
                // taken from its parameter type.
                serverEnvironment.DataFilterRegister.Add(new DataFilterDescriptor(TagValueDataFilterParameter.TagValueDataFilterId, "Tag value property"), new TagValueDataFilterProvider());

            }
        }



        /// <summary>
        /// Uses a null check because the file history infrastructure exists only if LibraryLoaded
        /// got an environment; pulses are stopped before the base class unloads.
        /// </summary>
        public override void UnloadLibrary()
        {
            m_FileHistoryInfrastructure?.StopSavePulses();
            base.UnloadLibrary();
        }

		/// <summary>
		/// Only the BeforeActivation and Activation phases are acted on; any other phase is
		/// ignored, and both handlers pass RunCommand.None. For example, a call with Phase
		/// Activation runs ProjectStarted.
		/// </summary>
		public override void ProjectStarting(ProjectStartingParams startingParams)
		{
			switch (startingParams.Phase)
			{
			case ProjectStartingPhase.BeforeActivation:
				BeforeProjectStarted(startingParams, RunCommand.None);
				break;
			case ProjectStartingPhase.Activation:
				ProjectStarted(startingParams, RunCommand.None);
				break;
			}
		}

		/// <summary>
		/// Marks each present infrastructure's diagnostic node Starting, runs its preparation step,
		/// and on success records the BeforeActivation phase. On an exception the node is set to
		/// Error with it, and the next infrastructure still runs.
		/// </summary>
		private void BeforeProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
		{
			// Read once up front because each block below overwrites startingParams.ParentDiag
			// with its own sub-plugin node; after the call the params still point at the last node
			// assigned.
			DiagPlugin obj = (DiagPlugin)startingParams.ParentDiag;
			if (m_AlarmServerInfrastructure != null)
			{
				DiagPlugin diagPlugin = obj.SubPlugins[PlugName_AlarmServer];
				try
				{
					diagPlugin.SetStatus(DiagStatus.Starting);
					startingParams.ParentDiag = diagPlugin;
					m_AlarmServerInfrastructure.BeforeProjectStarted(startingParams, runCommand);
					diagPlugin.Phase = DiagPluginPhase.BeforeActivation;
				}
				catch (Exception exception)
				{
					diagPlugin.SetStatus(DiagStatus.Error, exception);
				}
			}
			if (m_TorsaRixInfrastructure != null)
			{
				DiagPlugin diagPlugin2 = obj.SubPlugins[PlugName_TorsaRix];
				try
				{
					diagPlugin2.SetStatus(DiagStatus.Starting);
					startingParams.ParentDiag = diagPlugin2;
					m_TorsaRixInfrastructure.BeforeProjectStarted(startingParams, runCommand);
					diagPlugin2.Phase = DiagPluginPhase.BeforeActivation;
				}
				catch (Exception exception2)
				{
					diagPlugin2.SetStatus(DiagStatus.Error, exception2);
				}
			}
			// Returning here only ends the method, as file history is the last infrastructure
			// handled.
			if (m_FileHistoryInfrastructure == null)
			{
				return;
			}
			DiagPlugin diagPlugin3 = obj.SubPlugins[PlugName_FileHistory];
			try
			{
				diagPlugin3.SetStatus(DiagStatus.Starting);
				startingParams.ParentDiag = diagPlugin3;
				m_FileHistoryInfrastructure.BeforeProjectStarted(startingParams, runCommand);
				diagPlugin3.Phase = DiagPluginPhase.BeforeActivation;
			}
			catch (Exception exception3)
			{
				diagPlugin3.SetStatus(DiagStatus.Error, exception3);
			}
		}

		/// <summary>
		/// Activates each present infrastructure whose diagnostic node still reports starting,
		/// timing the step with the node's stopwatch. It then records the Activation phase and
		/// Running status; an exception sets Error on that node only.
		/// </summary>
		private void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
		{
			DiagPlugin obj = (DiagPlugin)startingParams.ParentDiag;
			if (m_AlarmServerInfrastructure != null)
			{
				DiagPlugin diagPlugin = obj.SubPlugins[PlugName_AlarmServer];
				// A node not in the starting state is skipped entirely, including its ParentDiag
				// swap.
				if (diagPlugin.IsStarting())
				{
					try
					{
                        startingParams.ParentDiag = diagPlugin;
						diagPlugin.Stopwatch_Start();
						m_AlarmServerInfrastructure.ProjectStarted(startingParams, runCommand);
						diagPlugin.Phase = DiagPluginPhase.Activation;
						diagPlugin.SetStatus(DiagStatus.Running);
					}
					catch (Exception exception)
					{
						diagPlugin.SetStatus(DiagStatus.Error, exception);
					}
				}
			}
			if (m_TorsaRixInfrastructure != null)
			{
				DiagPlugin diagPlugin2 = obj.SubPlugins[PlugName_TorsaRix];
				if (diagPlugin2.IsStarting())
				{
					try
					{
                        startingParams.ParentDiag = diagPlugin2;
						diagPlugin2.Stopwatch_Start();
						m_TorsaRixInfrastructure.ProjectStarted(startingParams, runCommand);
						diagPlugin2.Phase = DiagPluginPhase.Activation;
						diagPlugin2.SetStatus(DiagStatus.Running);
					}
					catch (Exception exception2)
					{
						diagPlugin2.SetStatus(DiagStatus.Error, exception2);
					}
				}
			}
			if (m_FileHistoryInfrastructure == null)
			{
				return;
			}
			DiagPlugin diagPlugin3 = obj.SubPlugins[PlugName_FileHistory];
			if (!diagPlugin3.IsStarting())
			{
				return;
			}
			try
			{
                startingParams.ParentDiag = diagPlugin3;
				diagPlugin3.Stopwatch_Start();
				m_FileHistoryInfrastructure.ProjectStarted(startingParams, runCommand);
				diagPlugin3.Phase = DiagPluginPhase.Activation;
				diagPlugin3.SetStatus(DiagStatus.Running);
			}
			catch (Exception exception3)
			{
				diagPlugin3.SetStatus(DiagStatus.Error, exception3);
			}
		}

		/// <summary>
		/// As in ProjectStarting, only BeforeStop and Stop are dispatched; other stopping phases
		/// are ignored.
		/// </summary>
		public override void ProjectStopping(ProjectStoppingParams stoppingParams)
		{
			switch (stoppingParams.Phase)
			{
			case ProjectStoppingPhase.BeforeStop:
				BeforeProjectStopped(stoppingParams);
				break;
			case ProjectStoppingPhase.Stop:
				ProjectStopped(stoppingParams);
				break;
			}
		}

		/// <summary>
		/// BeforeStop waits on the infrastructures' own stop tasks; every other phase falls back to
		/// the base class wait.
		/// </summary>
		public override async System.Threading.Tasks.Task WaitToCompleteStoppingPhaseAsync(ProjectStoppingParams stoppingParams)
		{
			switch (stoppingParams.Phase)
			{
			case ProjectStoppingPhase.BeforeStop:
				await WaitToCompleteBeforeProjectStoppedAsync(stoppingParams);
				break;
			default:
				await base.WaitToCompleteStoppingPhaseAsync(stoppingParams);
				break;
			}
		}

		/// <summary>
		/// Awaits the alarm server, then TorsaRix, one after the other, swapping ParentDiag to each
		/// node before its wait. An exception is recorded as ErrorBeforeStop on that node, and the
		/// second wait still happens. File history takes no part in this wait.
		/// </summary>
		private async System.Threading.Tasks.Task WaitToCompleteBeforeProjectStoppedAsync(ProjectStoppingParams stoppingParams)
		{
			DiagPlugin diagPlugin = (DiagPlugin)stoppingParams.ParentDiag;
			if (m_AlarmServerInfrastructure != null)
			{
				DiagPlugin plug = diagPlugin.SubPlugins[PlugName_AlarmServer];
				try
				{
                    stoppingParams.ParentDiag = plug;
					await m_AlarmServerInfrastructure.WaitToStopAsync(stoppingParams);
				}
				catch (Exception exception)
				{
					plug.SetStatus(DiagStatus.ErrorBeforeStop, exception);
				}
			}
			if (m_TorsaRixInfrastructure != null)
			{
				DiagPlugin plug2 = diagPlugin.SubPlugins[PlugName_TorsaRix];
				try
				{
                    stoppingParams.ParentDiag = plug2;
					await m_TorsaRixInfrastructure.WaitToStopAsync(stoppingParams);
				}
				catch (Exception exception2)
				{
					plug2.SetStatus(DiagStatus.ErrorBeforeStop, exception2);
				}
			}
		}

		/// <summary>
		/// Gives each present infrastructure its pre-stop call in the same order as startup,
		/// recording any exception as ErrorBeforeStop on that infrastructure's node; no status or
		/// phase is set on success.
		/// </summary>
		private void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
		{
			DiagPlugin obj = (DiagPlugin)stoppingParams.ParentDiag;
			if (m_AlarmServerInfrastructure != null)
			{
				DiagPlugin diagPlugin = obj.SubPlugins[PlugName_AlarmServer];
				try
				{
					stoppingParams.ParentDiag = diagPlugin;
					m_AlarmServerInfrastructure.BeforeProjectStopped(stoppingParams);
				}
				catch (Exception exception)
				{
					diagPlugin.SetStatus(DiagStatus.ErrorBeforeStop, exception);
				}
			}
			if (m_TorsaRixInfrastructure != null)
			{
				DiagPlugin diagPlugin2 = obj.SubPlugins[PlugName_TorsaRix];
				try
				{
					stoppingParams.ParentDiag = diagPlugin2;
					m_TorsaRixInfrastructure.BeforeProjectStopped(stoppingParams);
				}
				catch (Exception exception2)
				{
					diagPlugin2.SetStatus(DiagStatus.ErrorBeforeStop, exception2);
				}
			}
			if (m_FileHistoryInfrastructure == null)
			{
				return;
			}
			DiagPlugin diagPlugin3 = obj.SubPlugins[PlugName_FileHistory];
			try
			{
				stoppingParams.ParentDiag = diagPlugin3;
				m_FileHistoryInfrastructure.BeforeProjectStopped(stoppingParams);
			}
			catch (Exception exception3)
			{
				diagPlugin3.SetStatus(DiagStatus.ErrorBeforeStop, exception3);
			}
		}

		/// <summary>
		/// For the alarm server and TorsaRix, starts the node's stopwatch and afterwards marks it
		/// Disabled and Deactivated, each only while the node reports stopping. The
		/// infrastructure's stop call itself runs whatever that state is.
		/// </summary>
		private void ProjectStopped(ProjectStoppingParams stoppingParams)
		{
			DiagPlugin obj = (DiagPlugin)stoppingParams.ParentDiag;
			if (m_AlarmServerInfrastructure != null)
			{
				DiagPlugin diagPlugin = obj.SubPlugins[PlugName_AlarmServer];
				try
				{
					stoppingParams.ParentDiag = diagPlugin;
					if (diagPlugin.IsStopping())
					{
						diagPlugin.Stopwatch_Start();
					}
					m_AlarmServerInfrastructure.ProjectStopped(stoppingParams);
					// Checked again after the call rather than reusing the first result, since the
					// stop call runs in between.
					if (diagPlugin.IsStopping())
					{
						diagPlugin.SetStatus(DiagStatus.Disabled);
						diagPlugin.Phase = DiagPluginPhase.Deactivated;
					}
				}
				catch (Exception exception)
				{
					diagPlugin.SetStatus(DiagStatus.ErrorBeforeStop, exception);
				}
			}
			if (m_TorsaRixInfrastructure != null)
				{
					DiagPlugin diagPlugin2 = obj.SubPlugins[PlugName_TorsaRix];
					try
					{
						stoppingParams.ParentDiag = diagPlugin2;
						if (diagPlugin2.IsStopping())
						{
							diagPlugin2.Stopwatch_Start();
						}
						m_TorsaRixInfrastructure.ProjectStopped(stoppingParams);
						if (diagPlugin2.IsStopping())
						{
							diagPlugin2.SetStatus(DiagStatus.Disabled);
							diagPlugin2.Phase = DiagPluginPhase.Deactivated;
						}
					}
					catch (Exception exception2)
					{
						diagPlugin2.SetStatus(DiagStatus.ErrorBeforeStop, exception2);
					}
				}
				// File history gets no stop call here and its ParentDiag is not swapped; only its
				// node status and phase are updated, and only when the node reports stopping.
				if (m_FileHistoryInfrastructure != null)
				{
					DiagPlugin diagPlugin3 = obj.SubPlugins[PlugName_FileHistory];
					try
					{
						if (diagPlugin3.IsStopping())
						{
							diagPlugin3.Stopwatch_Start();
							diagPlugin3.SetStatus(DiagStatus.Disabled);
							diagPlugin3.Phase = DiagPluginPhase.Deactivated;
						}
					}
					catch (Exception exception3)
					{
						diagPlugin3.SetStatus(DiagStatus.ErrorBeforeStop, exception3);
					}
				}
			}
	}
}
