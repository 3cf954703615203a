/*
 * Deploys a controller's SCADA project to a terminal server, and builds and caches a communication
 * environment for each controller. DeployTaskPlc opens a SCADA client from the device's connection
 * parameters and stops the project. It then uploads the project's data points, waits for the
 * Stopped state, starts the project and waits for it to run. Each phase polls the status once per
 * second within a 30-second limit. PlcEnvironmentItem collects, for one controller item, its
 * compiled image, the history probes aimed at it, a TCP-based SSCP driver and device, and a
 * saved-variables history profile. PlcEnvironment keeps one such item per controller and hands out
 * arrays of their drivers and profiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Infrastructure;
using Document = RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Gettext;
using RALROVO.JalmeDor.RT2Com.Channels.BasicTransport;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.RemoteAccess.Client;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Terminal;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
	using Task = System.Threading.Tasks.Task;

	/// <summary>
	/// Carries the project that DeployToPlc stops, fills and restarts.
	/// </summary>
	internal class PlcDeployData
	{
		public SCADA.Shared.Data.Project Project;
	}

	internal static class DeployTaskPlc
	{
		public static async Task DeployToPlc(TerminalDeployAndUploadTaskParameters param, PlcDeployData deployData)
		{
			// Resolves the device's terminal connection parameters into the concrete definition,
			// which supplies the user, the clear-text password and the server URI.
			var terminalParameters = TerminalProperties.ConnectionParameters.Get(param.Device);
			var deviceParams = TerminalConnectionParameters.ConnectionParametersDefinition.Get(terminalParameters);
			var credentials = new ServerCredentials(SCADATerminalProtocolParameters.User.Get(deviceParams),
				new PasswordEntry(PasswordEncoding.ClearText, SCADATerminalProtocolParameters.Password.Get(deviceParams)));

			var uriString = SCADATerminalProtocolParameters.Uri.Get(deviceParams);
			// The client is disposed only after all three waits. A TimeoutException from any wait
			// leaves the using block early, and the success trace is skipped.
			using (var sc = new ScadaClient(new Uri(uriString), new InitPluginParams[0]))
			{
				// both states 'IsStopped' cannot occur at once (the project is PLC device and should be present in configuration
				// + currently not running)
				await WaitForState(credentials, sc, deployData.Project.Id, IsNotStopped, ProjectStateCommand.Stop, IsStopped);

				await UploadProjectData(credentials, sc, deployData.Project);

				// Sends no command and only waits until the project reports Stopped again after
				// the data upload, so the following Start begins from the stopped state.
				await WaitForState(credentials, sc, deployData.Project.Id, stat => false, ProjectStateCommand.Start, IsStopped);

				// Sends Start only if the project is still exactly Stopped, then waits for any
				// status carrying the run bit.
				var projectStatus = await WaitForState(credentials, sc, deployData.Project.Id, IsStopped, ProjectStateCommand.Start, IsRunning);
				// Reached only when every wait has met its final condition, so projectStatus is
				// the first status seen with the run bit.
				DeployTask.EmitTrace(param.Device, GT._("SCADA Export finished successfully. Project status: ") + projectStatus);
			}
		}

		private static bool IsRunning(ProjectStatus status)
		{
			// Uses a flag test, so any combined status that includes the run bit (LocalRun) counts as
			// running.
			return status.HasFlag(ProjectStatus.LocalRun);
		}

		private static bool IsStopped(ProjectStatus status)
		{
			// Uses an equality test, so only the exact Stopped value qualifies and any other value
			// counts as not stopped.
			return status == ProjectStatus.Stopped;
		}

		private static bool IsNotStopped(ProjectStatus status)
		{
			return !IsStopped(status);
		}

		private static readonly string TimeoutWhileStoppingProject = "Project {0} stayed in '{1}'.";
		/// <summary>
		/// Shared by every WaitForState call, so each phase gets its own 30-second window.
		/// </summary>
		private static TimeSpan ScadaCommTimeout = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Reads the status once and sends the command only if commandStatusCondition holds for
		/// that reading, always with DeleteDataX set. The first loop check uses that same
		/// pre-command reading. For example, if the project is already Stopped when the first call
		/// runs, no Stop is sent and the call returns at once. Otherwise it re-reads the status
		/// each second until the final condition holds or the deadline passes.
		/// </summary>
		private static async Task<ProjectStatus> WaitForState(
			ServerCredentials credentials,
			ScadaClient sc,
			Guid projectId,
			Func<ProjectStatus, bool> commandStatusCondition,
			ProjectStateCommand command,
			Func<ProjectStatus, bool> finalStatusCondition
			)
		{
			// The deadline is fixed before the first status request, so request time counts toward
			// the 30 seconds, giving about 30 polls at most.
			var timeout = DateTime.UtcNow.Add(ScadaCommTimeout);
			var projStatus = await GetProjectStatusAsync(credentials, sc, projectId);
			if (commandStatusCondition(projStatus))
			{
				await SetProjectStateAsync(credentials, sc, projectId, command, deleteDataX: true);
			}

			do
			{
				if (finalStatusCondition(projStatus))
				{
					return projStatus;
				}

				await Task.Delay(1000);
				projStatus = await GetProjectStatusAsync(credentials, sc, projectId);
			} while (DateTime.UtcNow <= timeout);

			// The exception text names the project id and the last status read, whichever phase
			// timed out.
			throw new TimeoutException(SH.Format(GT.@_(TimeoutWhileStoppingProject), projectId, projStatus));
		}

		public static async Task<ProjectStatus> GetProjectStatusAsync(ServerCredentials credentials, ScadaClient sc,
			Guid projectId)
		{
			// Asks for a single record for the single project id, starting at offset zero.
			var statusRequest = new GetProjectStatsRequest
			{
				Credentials = credentials,
				Count = 1,
				Offset = 0,
				ProjectIds = new[] { projectId },
			};

			var response = await sc.DownloadProjectStatsAsync(statusRequest);

			// Selects the entry by project id rather than relying on its position in the response.
			var projectStats = response.Stats.FirstOrDefault(s => s.ProjectId == projectId);
			return projectStats.StatsRecord.Status;
		}

		public static async Task SetProjectStateAsync(ServerCredentials credentials, ScadaClient sc, Guid projectId,
			ProjectStateCommand command, bool deleteDataX)
		{
			// The DeleteDataX flag is passed through unchanged; WaitForState always sends true.
			var ssreq = new SetProjectStateRequest()
			{
				Credentials = credentials,
				ProjectId = projectId,
				Command = command,
				DeleteDataX = deleteDataX
			};
			await sc.SetProjectStateAsync(ssreq);
		}

		public static async Task UploadProjectData(ServerCredentials credentials, ScadaClient sc, SCADA.Shared.Data.Project project)
		{
			// Only the project's DataPointsCollection is sent, keyed by the project id.
			var req = new SetProjectDataRequest()
			{
				Credentials = credentials,
				ProjectId = project.Id,
				ProjectData = project.DataPointsCollection,
			};
			await sc.SetProjectDataAsync(req);
		}
	}

	/// <summary>
	/// Everything needed to talk to one controller and record its saved variables, built once from
	/// the solution items by the constructor.
	/// </summary>
	internal class PlcEnvironmentItem
	{
		#region Properties
		public Document.Item Plc { get; private set; }
		public SharkExecutableImage SharkImage { get; private set; }
		public List<VariableProbe> AllPlcProbes { get; private set; }
		public IdMap IdMap { get; private set; }
		public ushort PlcDpIdHelper { get; private set; }
		public Image VmImage { get; private set; }
		public SscpNativeDriver Rt2Driver { get; private set; }
		public SscpDevice Device { get; private set; }

		/// <summary>
		/// Unlike the other properties these are publicly settable. The constructor leaves
		/// ReadGroup null, so callers assign the group and its data length later.
		/// </summary>
		public SscpReadGroup ReadGroup { get; set; }
		public int CurrentGroupDataLength { get; set; }
		public TorsaRixProfile PlcSavedVariablesProfile { get; private set; }
		#endregion

		private PlcEnvironmentItem() { }

		public PlcEnvironmentItem(Document.Item plc, TerminalParameters terminalParams, Document.Item[] allHistoryLogs)
		{
			// Accepts only items of type "controller"; any other item throws before any state is
			// set.
			if (plc.TypeId != "controller")
			{
				throw new ArgumentException(nameof(plc));
			}

			Plc = plc;
			AllPlcProbes = new List<VariableProbe>(100);
			var markedImage = CompilationProperties.SharkExecutableImageProperty.Get(Plc);
			// A missing compiled image means the solution has not been compiled, so construction
			// stops here.
			if (markedImage == null) throw new InvalidOperationException("Solution not compiled. Recompile the project.");
			SharkImage = markedImage.ExecutableImage;
			// Must run after Plc is assigned, because the profile reads the controller's runtime
			// id from it.
			SetupHistoryProfiles(terminalParams);
			foreach (var log in allHistoryLogs)
			{
				// From each history log, keeps only the probes whose TargetPlc is this controller.
				AllPlcProbes.AddRange(HistoryLogProperties.Probes.Get(log).Where(i => i.TargetPlc == Plc));
			}

			var connectionItem = ControllerProperties.ConnectionParamsGroup.Get(plc);
			var connectionParams = ConnectionParametersGroup.ConnectionParametersDefinition.Get(connectionItem);
			// hack!
			var host = string.Empty;
			// These defaults never reach the channel: both supported branches overwrite them, and
			// the serial and unknown types throw.
			var ipAddress = "127.0.0.1";
			var tcpPort = 12346;
			switch (connectionParams.TypeId)
			{
				// For a proxy, the proxy id becomes the device's proxy id and the address and
				// port come from the proxy URI.
				case "Proxy":
					host = ConnectionProperties.ProxyId.Get(connectionParams);                  // e.g. controllerconnectionproxy0001
					ConnectionProperties.ProxyUri.Get(connectionParams);
					var uri = new Uri(ConnectionProperties.ProxyUri.Get(connectionParams));    // e.g. tcp://127.0.0.1:12346
					ipAddress = uri.Host;
					tcpPort = uri.Port;
					break;
				case "Tcp":
					ipAddress = ConnectionProperties.Host.Get(connectionParams);
					tcpPort = ConnectionProperties.TcpPort.Get(connectionParams);
					break;
				case "Serial":
					throw new NotSupportedException("serial channel");
				default:
					throw new ArgumentException("invalid connection properties");
			}

			// A single-endpoint TCP channel; reads that take longer than 30 seconds time out.
			var tcpChannel = new TcpCommunicationChannel(new[]
			{
				new TcpConnectionParams
				{
					Host = ipAddress, // e.g. 127.0.0.1
					Port = tcpPort, // e.g. 12346
					ReadTimeout = TimeSpan.FromSeconds(30)
				}
			});

			Rt2Driver = new SscpNativeDriver(tcpChannel);
			// For a Tcp connection host stays empty, so the device is created with an empty proxy
			// id.
			Device = new SscpDevice(ConnectionParametersGroup.SlaveAddress.Get(connectionItem),
					proxyId: host,
					user: ConnectionParametersGroup.User.Get(connectionItem),
					password: ConnectionParametersGroup.Password.Get(connectionItem));
			Rt2Driver.AddDevice(Device);
			ReadGroup = null;
			IdMap = CompilationProperties.PersistentVariableIdMapProperty.Get(Plc);
			PlcDpIdHelper = SCADATerminalAssignedDeviceParameters.DpIdHelper.Get(terminalParams);
			VmImage = CompilationProperties.ParsedVmImageProperty.Get(plc);
		}

		private void SetupHistoryProfiles(TerminalParameters terminalParameters)
		{
			// A fresh GUID gives each environment item its own profile id. Records are keyed by
			// "AlvoTixRtId" set to the controller's runtime id, and the database URL and
			// credentials come from the terminal parameters.
			var profile = new TorsaRixProfile
			{
				Id = Guid.NewGuid().ToString("D"),
				Name = "PLC saved variable",
				ReadOnly = true,
				SaveParams = new TorsaRixSaveParams
				{
					DecimalPlacesForDouble = 2,
					KeyAddSet =
						                     new[]
						                     {
							                     new Db.Server.Shared.KeyValuePair
							                     (
								                     true,
								                     "AlvoTixRtId",
								                     HistoryLogProperties.RuntimeId.Get(Plc)
							                     ),
						                     },
				},
				Url = SCADATerminalParameters.ScadaDbUrl.Get(terminalParameters),
				UserName = SCADATerminalParameters.ScadaDbUser.Get(terminalParameters),
				Password = new PasswordEntry(
					PasswordEncoding.ClearText,
					SCADATerminalParameters.ScadaDbPassword.Get(terminalParameters)),
				FileOverflowBuffersEnabled = false,
				Access = HistoryAccess.Read | HistoryAccess.Write,
				AsyncGetDataUnsupported = false
			};

			PlcSavedVariablesProfile = profile;
		}
	}

	internal class PlcEnvironment
	{
		/// <summary>
		/// One environment per controller item, keyed with the dictionary's default equality for
		/// Document.Item.
		/// </summary>
		private Dictionary<Document.Item, PlcEnvironmentItem> m_Mapping;

		public PlcEnvironment()
		{
			m_Mapping = new Dictionary<Document.Item, PlcEnvironmentItem>();
		}

		public PlcEnvironmentItem GetOrCreatePlcEnvironment(Document.Item plc, TerminalParameters terminalParams, Document.Item[] allHistoryLogs)
		{
			PlcEnvironmentItem plcEnv;
			// An item is created only on a miss. If its constructor throws, nothing is stored, so
			// a later call tries again.
			if (!m_Mapping.TryGetValue(plc, out plcEnv))
			{
				plcEnv = new PlcEnvironmentItem(plc, terminalParams, allHistoryLogs);
				m_Mapping[plc] = plcEnv;
			}

			return plcEnv;
		}

		/// <summary>The environment already made for the controller, or null.</summary>
		internal PlcEnvironmentItem TryGetPlcEnvironment(Document.Item plc)
		{
			return m_Mapping.TryGetValue(plc, out var plcEnv) ? plcEnv : null;
		}

		internal AsyncDriverBase[] GetDriversCopy()
		{
			// Builds a new array on each call, with one driver per cached controller in dictionary
			// enumeration order.
			var drivers = m_Mapping.Values
										 .Select(i => i.Rt2Driver)
										 .ToArray();
			return drivers;
		}

		internal TorsaRixProfile[] GetDbProfilesCopy()
		{
			// Builds a new array on each call, with one profile per cached controller, in the same
			// order as the drivers.
			var profiles = m_Mapping.Values
										 .Select(i => i.PlcSavedVariablesProfile)
										 .ToArray();
			return profiles;
		}
	}
}
