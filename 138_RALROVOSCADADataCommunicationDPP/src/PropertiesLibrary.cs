/*
 * Registers RT2 communication DP property descriptions and runs one
 * KernelRt2CommunicationInfrastructure through the project lifecycle. LibraryLoaded loads the
 * driver and channel plugins. On a server it also creates the infrastructure and publishes it in
 * volatile storage under the library GUID. The start and stop hooks forward the relevant phases to
 * that instance, routing its diagnostics to the "CommRT2" sub-plugin of the parent diagnostic
 * node. Exceptions raised by the infrastructure calls are caught and recorded as diagnostic error
 * statuses, not rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

using RALROVO.Core.License;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Diagnostics;

using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
	/// <summary>
	/// Class that represents a library containing communication properties.
	/// </summary>
	public class PropertiesLibrary : ModuleLibrary<DPProperties.DPPropertyDescription>
	{
		#region Constants
		/// <summary>
		/// Core namespace for XML elements.
		/// </summary>
		public const string CommunicationPropertiesXmlNamespace = "http://dev.jalmedor.example/scada/comm-props";
		#endregion Constants

		#region Fields
		/// <summary>
		/// Used for setting up virtual diagnostics on the server.
		/// </summary>
		private const string PlugName_Comm = "CommRT2";

		/// <summary>
		/// The identifier for the library - DO NOT CHANGE!
		/// </summary>
		internal static readonly Guid m_LibraryGuid = new Guid("437A709D-0F4E-49DF-95E3-F11AA3F214E3"); // CommunicationDPPropertiesRT2

		/// <summary>
		/// Infrastructure for RT2 communication with plugins support.
		/// </summary>
		private KernelRt2CommunicationInfrastructure m_CommInfrastructure;
		#endregion Fields

		#region Constructors
		/// <summary>
		/// Static constructor which checks the module license.
		/// </summary>
		static PropertiesLibrary() {
			// A static constructor runs once, before the first instance or static member is used,
			// so the module license check precedes any description registration.
			ProductLicense.CheckModuleLicense(ScadaServerTraceSource.Engine, true, true);
		}

		/// <summary>
		/// Public parameter-less constructor.
		/// </summary>
		public PropertiesLibrary()
			: base("RT2 Communication properties library")
		{
			// Each description added to m_ModuleDescriptions is a property type this library
			// exposes.
			m_ModuleDescriptions.Add(new Int64Rt2CommunicationValuePropertyDescription());
			m_ModuleDescriptions.Add(new TimeSpanRt2CommunicationValuePropertyDescription());
		}
		#endregion Constructors

		#region Public members
		/// <summary>
		/// The identifier for the property library - DO NOT CHANGE!
		/// </summary>
		public override Guid LibraryGuid { get { return m_LibraryGuid; } }

		public override void LibraryLoaded(IServerEnvironment serverEnvironment) {
			Rt2TraceSource.Engine = ScadaServerTraceSource.Engine;
			// The directory gets a trailing separator, and Path.Combine appends "Drivers" and
			// "Channels" to it. Plugins are loaded whether or not a server environment is present.
			String executablePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar;
			KernelRt2CommunicationInfrastructure.LoadPlugins(Path.Combine(executablePath, "Drivers"), Path.Combine(executablePath, "Channels"));

			// Only a server creates the infrastructure. Storing it under m_LibraryGuid with a
			// fixed key lets other code retrieve it from volatile storage.
			if (serverEnvironment != null) {
				m_CommInfrastructure = new KernelRt2CommunicationInfrastructure(serverEnvironment);
				serverEnvironment.VolatileStorage.AddToVolatileStorage(m_LibraryGuid, "KernelRt2CommunicationInfrastructure", m_CommInfrastructure);
			}
		}

		public override void ProjectStarting(ProjectStartingParams startingParams) {
			// Only the AfterProjectStarted phase does anything; every other phase is ignored.
			switch (startingParams.Phase) {
				case ProjectStartingPhase.AfterProjectStarted:
					ProjectStarted(startingParams, RunCommand.NormalStart);
					break;
			}
		}
		private void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand) {
			// The parent diagnostic must be a DiagPlugin that owns a "CommRT2" sub-plugin. That
			// sub-plugin shows Starting while the infrastructure starts.
			DiagPlugin diagPlugin = (DiagPlugin)startingParams.ParentDiag;
			DiagPlugin commDiag = diagPlugin.SubPlugins[PlugName_Comm];
			commDiag.SetStatus(DiagStatus.Starting);

			try {
				// ParentDiag is overwritten on the shared parameter object so the infrastructure
				// reports beneath the CommRT2 node; the change persists after this method returns.
				startingParams.ParentDiag = commDiag;
				commDiag.Stopwatch_Start();

				m_CommInfrastructure.ProjectStarted(startingParams, runCommand);

				// Running is set only if ProjectStarted returns normally; any exception leaves
				// StartingError with that exception.
				commDiag.Phase = DiagPluginPhase.Running;
				commDiag.SetStatus(DiagStatus.Running);
			}
			catch (Exception exception) {
				commDiag.SetStatus(DiagStatus.StartingError, exception);
			}
		}

		public override void ProjectStopping(ProjectStoppingParams stoppingParams) {
			DiagPlugin diagPlugin = (DiagPlugin)stoppingParams.ParentDiag;

			switch (stoppingParams.Phase) {
				case ProjectStoppingPhase.BeforeProjectStop:
					BeforeProjectStopped(stoppingParams);
					break;

				case ProjectStoppingPhase.AfterProjectStopped:
					ProjectStopped(stoppingParams.Project, stoppingParams.ServerEnvironment, diagPlugin);
					break;
			}
		}
		private void BeforeProjectStopped(ProjectStoppingParams stoppingParams) {
			DiagPlugin diagPlugin = (DiagPlugin)stoppingParams.ParentDiag;
			if (stoppingParams.ServerEnvironment != null) {
				DiagPlugin commDiag = diagPlugin.SubPlugins[PlugName_Comm];

				try {
					stoppingParams.ParentDiag = commDiag;
					m_CommInfrastructure.BeforeProjectStopped(stoppingParams);
				}
				catch (Exception exception) {
					commDiag.SetStatus(DiagStatus.StoppingError, exception);
				}
			}
			else {
				throw new ApplicationException("Cannot start project on a client.");
			}
		}
		/// <summary>
		/// The diagnostic plugin is passed explicitly here, while the before-stop path takes it
		/// from stoppingParams.
		/// </summary>
		private void ProjectStopped(Project project, IServerEnvironment serverEnvironment, DiagPlugin diagPlugin) {
			if (serverEnvironment != null) {
				DiagPlugin commDiag = diagPlugin.SubPlugins[PlugName_Comm];

				try {
					m_CommInfrastructure.ProjectStopped(project, commDiag);

					// Stopped status and the Initialized phase are applied only when commDiag
					// still reports stopping after the infrastructure call; otherwise the status
					// is left as it is.
					if (commDiag.IsStopping()) {
						commDiag.SetStatus(DiagStatus.Stopped);
						commDiag.Phase = DiagPluginPhase.Initialized;
					}
				}
				catch (Exception exception) {
					commDiag.SetStatus(DiagStatus.StoppingError, exception);
				}
			}
			else {
				throw new ApplicationException("Cannot start project on a client.");
			}
		}

		public override async Task WaitToCompleteStoppingPhaseAsync(ProjectStoppingParams stoppingParams) {
			// Only BeforeProjectStop has its own wait; every other phase defers to the base
			// implementation.
			switch (stoppingParams.Phase) {
				case ProjectStoppingPhase.BeforeProjectStop:
					await WaitToCompleteBeforeProjectStoppedAsync(stoppingParams);
					break;
				default:
					await base.WaitToCompleteStoppingPhaseAsync(stoppingParams);
					break;
			}
		}
		private async Task WaitToCompleteBeforeProjectStoppedAsync(ProjectStoppingParams stoppingParams) {
			DiagPlugin diagPlugin = (DiagPlugin)stoppingParams.ParentDiag;
			// This is guarded on the infrastructure field rather than the server environment, so
			// with no infrastructure the wait completes immediately. Failures while awaiting
			// WaitToStopAsync become StoppingError.
			if (m_CommInfrastructure != null) {
				DiagPlugin commDiag = diagPlugin.SubPlugins[PlugName_Comm];

				try {
					stoppingParams.ParentDiag = commDiag;
					await m_CommInfrastructure.WaitToStopAsync(stoppingParams);
				}
				catch (Exception exception) {
					commDiag.SetStatus(DiagStatus.StoppingError, exception);
				}
			}
		}
		#endregion Public members
	}
}
