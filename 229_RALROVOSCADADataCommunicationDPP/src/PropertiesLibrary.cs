/*
 * Registers three RT2 communication value property descriptions and passes the host's project
 * start and stop events to a KernelRt2CommunicationInfrastructure instance. On load it routes RT2
 * tracing to the host's logger factory and loads driver and channel plugins from folders beside
 * the entry assembly. On a server it also creates the infrastructure object and stores it in
 * volatile storage. Each handler finds the "CommRT2" diagnostic node and sets it as the
 * parameters' ParentDiag before delegating, so the infrastructure works beneath it. Failures are
 * written to that node instead of being thrown, except when no server environment exists.
 */
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Data;
using System.IO;
using System.Reflection;
using System;
using PlugDiag = RALROVO.SCADA.Shared.Diagnostics.DiagPlugin;
using System.Threading.Tasks;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.JalmeDor.RT2Com.Shared;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
	public class PropertiesLibrary : ModuleLibrary<DPPropertyDescription>
	{
		#region Internal Fields

		/// <summary>
		/// Returned by LibraryGuid and also used as the volatile-storage key for the infrastructure
		/// instance.
		/// </summary>
		internal static readonly Guid m_LibraryGuid = new Guid("437A709D-0F4E-49DF-95E3-F11AA3F214E3");

		#endregion

		#region Constants

		public const string CommunicationPropertiesXmlNamespace = "http://scada-vendor.example/scada/comm-props";

		/// <summary>
		/// Stays null unless LibraryLoaded received a server environment.
		/// </summary>
		private KernelRt2CommunicationInfrastructure m_CommInfrastructure;

		/// <summary>
		/// Name of this library's diagnostic node under the parent node the host supplies.
		/// </summary>
		private const string PlugName_Comm = "CommRT2";

		#endregion

		#region Constructors

		public PropertiesLibrary()
			: base("RT2 Communication properties library")
        {
            m_ModuleDescriptions.Add(new Int64Rt2CommunicationValuePropertyDescription());
            m_ModuleDescriptions.Add(new TimeSpanRt2CommunicationValuePropertyDescription());
            m_ModuleDescriptions.Add(new AlarmPointRt2CommunicationValuePropertyDescription());
        }

		#endregion

		#region Public Properties

		public override Guid LibraryGuid { get { return m_LibraryGuid; } }

		#endregion

		#region Library Methods

		public override void LibraryLoaded(IServerEnvironment serverEnvironment)
		{
			Rt2TraceSource.LoggerFactory = serverEnvironment?.LoggerFactory;
			// For an entry assembly in /app this yields "/app/", so the plugin folders become
			// /app/Drivers and /app/Channels.
			var path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar;
			// Plugin loading runs before the null check, so it also happens when no server
			// environment is given.
			KernelRt2CommunicationInfrastructure.LoadPlugins(Path.Combine(path, "Drivers"), Path.Combine(path, "Channels"), null);

            if (serverEnvironment != null)
			{
                m_CommInfrastructure = new KernelRt2CommunicationInfrastructure(serverEnvironment);
                serverEnvironment.VolatileStorage.AddToVolatileStorage(m_LibraryGuid, KernelRt2CommunicationInfrastructure.KernelStorageId, m_CommInfrastructure);
            }
        }

        public override void ProjectStarting(ProjectStartingParams startingParams)
        {
			// Only the PostDataPointValues phase starts the drivers; every other starting phase is
			// ignored.
			if (startingParams.Phase == ProjectStartingPhase.PostDataPointValues)
			{
				ProjectStarted(startingParams, RunCommand.ProcessData);
			}
        }

		private void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
		{ 
			// Looked up under the host's parent node; it becomes the parent for the nested
			// "Drivers" lookup.
			PlugDiag diagPlugin = ((PlugDiag)startingParams.ParentDiag).SubPlugins[PlugName_Comm];
			diagPlugin.SetStatus(DiagStatus.Starting);
			try
			{
				// The params object now carries the CommRT2 node as its parent, and it is not
				// restored after the call.
				startingParams.ParentDiag = diagPlugin;
				diagPlugin.Stopwatch_Start();

				m_CommInfrastructure.ProjectStarted(startingParams, runCommand);

				diagPlugin.Phase = DiagPluginPhase.Running;
				diagPlugin.SetStatus(DiagStatus.Running);
			}
			catch (Exception ex)
			{
				diagPlugin.SetStatus(DiagStatus.Error, ex);
			}
		}

        public override void ProjectStopping(ProjectStoppingParams stoppingParams)
        {
            PlugDiag diagPlugin = (PlugDiag)stoppingParams.ParentDiag;

            // Phases other than these two are ignored here; waiting is handled in
            // WaitToCompleteStoppingPhaseAsync.
            switch (stoppingParams.Phase)
            {
                case ProjectStoppingPhase.BeforeProjectStopped:
                    BeforeProjectStopped(stoppingParams);                    
                    break;

                case ProjectStoppingPhase.ProjectStopped:

                    ProjectStopped(stoppingParams.Project, stoppingParams.ServerEnvironment, diagPlugin);
                    break;                
            }
        }

        private void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
        {           
            PlugDiag diagPlugin = (PlugDiag)stoppingParams.ParentDiag;
            // Without a server environment this throws instead of recording the error on a node.
            if (stoppingParams.ServerEnvironment != null)
            {
                PlugDiag commDiag = diagPlugin.SubPlugins[PlugName_Comm];
                try
                {
                    stoppingParams.ParentDiag = commDiag;
                    // Only signals the drivers with a deadline; confirming that they stopped
                    // happens in WaitToCompleteBeforeProjectStoppedAsync.
                    m_CommInfrastructure.BeforeProjectStopped(stoppingParams);
                }
                catch (Exception ex)
                {
                    commDiag.SetStatus(DiagStatus.StopError, ex);
                }
            }
            else
                throw new ApplicationException("Cannot start project on a client.");
        }

        private void ProjectStopped(Project project, IServerEnvironment serverEnvironment, PlugDiag diagPlugin)
        {
            if (serverEnvironment != null)
            {
                PlugDiag commDiag = diagPlugin.SubPlugins[PlugName_Comm];
                try
                {
                    m_CommInfrastructure.ProjectStopped(project, commDiag);
                    // The CommRT2 node is closed only if it is still in a stopping state, so a
                    // StopError set earlier is not overwritten.
                    if (commDiag.IsStopping())
                    {
                        commDiag.SetStatus(DiagStatus.Stopped);
                        commDiag.Phase = DiagPluginPhase.None;
                    }
                }
                catch (Exception ex)
                {
                    commDiag.SetStatus(DiagStatus.StopError, ex);
                }
            }
            else
                throw new ApplicationException("Cannot start project on a client.");
        }

		public override async Task WaitToCompleteStoppingPhaseAsync(ProjectStoppingParams stoppingParams)
		{
			// Only BeforeProjectStopped waits for the drivers; every other phase uses the base
			// behaviour.
			if (stoppingParams.Phase == ProjectStoppingPhase.BeforeProjectStopped)
			{
				await WaitToCompleteBeforeProjectStoppedAsync(stoppingParams);
			}
			else
			{
				await base.WaitToCompleteStoppingPhaseAsync(stoppingParams);
			}
		}

		private async Task WaitToCompleteBeforeProjectStoppedAsync(ProjectStoppingParams stoppingParams)
		{
			PlugDiag diagPlugin = (PlugDiag)stoppingParams.ParentDiag;

			// The null check covers a library loaded without a server environment, where there are
			// no drivers to wait for.
			if (m_CommInfrastructure != null)
			{
				PlugDiag commDiag = diagPlugin.SubPlugins[PlugName_Comm];
				try
				{
					// Same parent swap as in starting, so WaitToStopAsync finds "Drivers" beneath
					// the CommRT2 node.
					stoppingParams.ParentDiag = commDiag;
					await m_CommInfrastructure.WaitToStopAsync(stoppingParams);
				}
				catch (Exception ex)
				{
					commDiag.SetStatus(DiagStatus.StopError, ex);
				}
			}
		}


		#endregion
	}
}
