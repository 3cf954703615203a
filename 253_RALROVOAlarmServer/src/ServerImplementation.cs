/*
 * Runs the alarm server's core: the constructor checks the on-disk license, loads the
 * configuration from slot storage, applies last known values from history and prepares monitoring,
 * while Start opens two service hosts plus maintenance and Stop closes them and waits for
 * in-flight requests. Most request methods first authenticate credentials through
 * PrepareConnectedPrincipal, then take m_ConfigurationLock, obtain the caller's per-principal
 * state and rights table, and act on m_Configuration. Accepted alarm changes replace current
 * records, are queued to a background history writer and are pushed to other clients' trackers.
 * Uploading a configuration and editing metadata take the write lock; methods suffixed
 * _ReqConfReadLock or _ReqConfLock expect the caller to hold the lock already.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using System.ServiceModel.Web;
using System.Security.Principal;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.RemoteAccess;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Data.Rights;
using RALROVO.JalmeDor.Domain.Shared;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.Core.Access.Tree;
using RALROVO.JalmeDor.Domain.Client;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Access.Connections;
using RALROVO.Core.License;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.ServerMonitor.Server;
using RALROVO.Core.ServerMonitor.Core;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Extensions;

namespace RALROVO.AlarmServer
{
	/// <summary>
	/// Implements local AlarmServer functionality. All AlarmServerAccess methods actually calls methods from this
	/// class.
	/// </summary>
	public class ServerImplementation
	{
		#region Const

		internal static readonly Guid AlarmServerSubmitterTypeId = new Guid("8187537A-7E2F-45F5-8AB0-B62D24728B0F");

		/// <summary>
		/// Written into the User field of every record applied with no principal state, that is
		/// when DoSetAlarmChanges_ReqConfReadLock receives a null state and skips the rights check.
		/// </summary>
		internal const string AlarmServerSubmitterInstanceId = "AlarmServer";

		#endregion

		/// <summary>
		/// Static, so every instance shares it; the constructor sets it from the license, and both
		/// the constructor and SetNewConfiguration reject configurations with more alarm points
		/// than this.
		/// </summary>
		internal static int AlarmPointLicenseLimitCount = 0;
		/// <summary>
		/// Set from the license in the constructor and compared with the current UTC time only
		/// there, so expiry while the server is running is not rechecked in this class.
		/// </summary>
		internal static DateTime LicenseValidity = DateTime.MinValue;

		#region Internal classes

		/// <summary>
		/// Decides whether a configuration tree node is shown to a non-admin: a node passes when
		/// its own alarm point grants the principal at least one permission, or when any descendant
		/// passes. Example: folder A with children B (no rights) and C (view right) passes through
		/// C, while a folder whose whole subtree has no granted point is excluded.
		/// </summary>
		internal class ConfigurationTreeBranchExclusionFilter: Core.Access.Tree.IOperationSuitability<AlarmPointTreeItem>
		{
			private EffectiveRightsTable m_RightsTable;

			public ConfigurationTreeBranchExclusionFilter(EffectiveRightsTable rightsTable)
			{
				m_RightsTable = rightsTable;
			}

			public bool IsSuitable(TreeNode<AlarmPointTreeItem> tn)
			{
				if (tn.Item.AlarmPoint != null && m_RightsTable.PermissionGrantedForAtLeastOneItem(tn.Item.AlarmPoint, AlarmPointPermissionItem.AllAvailablePermissionItemPrototypes))
					return true;

				// Depth-first recursion that stops at the first suitable child, so the cost is at
				// most one walk of the node's subtree.
				foreach (TreeNode<AlarmPointTreeItem> childTreeNode in tn.SubNodes)
				{
					if (this.IsSuitable(childTreeNode))
						return true;
				}

				return false;
			}

		}

		#endregion

		/// <summary>
		/// Filled by the constructor with the start time and a fresh instance id per process start;
		/// GetServerInfo and GetServerInfoAndReportActivity return it after authentication.
		/// </summary>
		private ServerInfo m_ServerInfo;
		/// <summary>
		/// Request methods bracket their work with EnteringRequest and LeavingRequest in finally
		/// blocks, and Shutdown calls Wait on it; nested calls such as SetAlarmChange into
		/// SetAlarmChanges enter twice and leave twice, so the count stays balanced.
		/// </summary>
		private ServerRequestCounter m_RequestCounter;

		/// <summary>
		/// Guards m_Configuration and everything reached through it. With NoRecursion a thread that
		/// already holds the read lock and calls EnterReadLock again gets a LockRecursionException,
		/// and a read lock cannot be upgraded, which is why helpers take lock-free variants or a
		/// flag such as the one in GetPersistentData.
		/// </summary>
		private ReaderWriterLockSlim m_ConfigurationLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		/// <summary>
		/// Replaced as a whole only under the write lock in SetNewConfiguration; readers must hold
		/// the read lock while touching it or its alarm points.
		/// </summary>
		private ServerConfiguration m_Configuration;

		// connected clients
		private ConnectedPrincipals m_ConnectedPrincipals;
		/// <summary>
		/// Per-principal state (rights table, admin and impersonator flags, change trackers) built
		/// on demand from the connected principals and the current configuration, and cleared when
		/// a new configuration is uploaded.
		/// </summary>
		private AlarmServerConnectedPrincipalStates m_ConnectedPrincipalStates;
		/// <summary>
		/// Receives this instance; it can consume incoming commands before they are redistributed
		/// and is rebuilt from the alarm points after each reconfiguration.
		/// </summary>
		private ControllingClients m_ControllingClients;
		/// <summary>
		/// Session-based connections used by the obsolete Login/Logout path and by the sessionId
		/// overloads that look up stored credentials.
		/// </summary>
		private AlarmServerConnectedClients m_Clients;

		private IHistoryAccess m_History;
		/// <summary>
		/// Records added here are handed to InsertDataToDatabase by a worker, so history writes
		/// never run on the request thread.
		/// </summary>
		private ThreadWorkerQueue<AlarmRecord> m_HistoryQueueWorker;
		/// <summary>
		/// Created last in the constructor, started by Start and stopped and awaited by Shutdown.
		/// </summary>
		private MaintenanceService m_Maintenance;

		/// <summary>
		/// Opened in Start and closed in Stop; stays null if creation failed, which Stop checks.
		/// </summary>
		private ServiceHost m_HttpServiceHost;
		private ServiceHost m_NetTcpServiceHost;

		#region Monitoring
		
		/// <summary>
		/// All monitoring keys share this prefix so the published values sit under one path.
		/// </summary>
		internal const string ServerMonitoringPath = "/alarmServer/";
		internal const string ServerMonitoringConnectedPrincipalCount = ServerMonitoringPath + "connectedPrincipalCount";
		internal const string ServerMonitoringConnectedPrincipalStateCount = ServerMonitoringPath + "connectedPrincipalStateCount";
		internal const string ServerMonitoringStateSessionCount = ServerMonitoringPath + "stateSessionCount";
		internal const string ServerMonitoringMetadataSessionCount = ServerMonitoringPath + "metadataSessionCount";
		internal const string ServerMonitoringTotalQueuedStatesCount = ServerMonitoringPath + "totalQueuedStatesCount";
		internal const string ServerMonitoringTotalQueuedMetadataCount = ServerMonitoringPath + "totalQueuedMetadataCount";
		internal const string ServerMonitoringLastMaintenanceRun = ServerMonitoringPath + "lastMaintenanceRun";
		internal const string ServerMonitoringTotalAlarmPointsCount = ServerMonitoringPath + "totalAlarmPointsCount";
		internal const string ServerMonitoringActiveAlarmPointsCount = ServerMonitoringPath + "activeAlarmPointsCount";
		internal const string ServerMonitoringAckAlarmPointsCount = ServerMonitoringPath + "ackAlarmPointsCount";
		internal const string ServerMonitoringMemAlarmPointsCount = ServerMonitoringPath + "memAlarmPointsCount";
		internal const string ServerMonitoringLicensedAlarmPointsCount = ServerMonitoringPath + "licensedAlarmPointsCount";
		internal const string ServerMonitoringLicenseExpiration = ServerMonitoringPath + "licenseExpiration";
		private ValuesStore m_ServerMonitoringValues;
		/// <summary>
		/// Publishes m_ServerMonitoringValues; started and stopped independently of the service
		/// hosts.
		/// </summary>
		private DataServer m_ServerMonitoringDataServer;

		/// <summary>
		/// UpdateMonitoringValues writes into this array by index (0 principal count, 1 update
		/// time, 2–6 principal-state statistics, 7–10 alarm statistics), so reordering or inserting
		/// entries requires changing those indices. The licensed count and expiration are not here;
		/// they are set once in the constructor.
		/// </summary>
		private ValuesStore.KeyValuePair[] m_MonitoredValues =
			new ValuesStore.KeyValuePair[] {
				new ValuesStore.KeyValuePair(ServerMonitoringConnectedPrincipalCount, (int)0),
				new ValuesStore.KeyValuePair(ServerMonitoringLastMaintenanceRun, DateTime.MinValue),
				new ValuesStore.KeyValuePair(ServerMonitoringConnectedPrincipalStateCount, (int)0),
				new ValuesStore.KeyValuePair(ServerMonitoringStateSessionCount, (int)0),
				new ValuesStore.KeyValuePair(ServerMonitoringMetadataSessionCount, (int)0),
				new ValuesStore.KeyValuePair(ServerMonitoringTotalQueuedStatesCount, (int)0),
				new ValuesStore.KeyValuePair(ServerMonitoringTotalQueuedMetadataCount, (int)0),
				new ValuesStore.KeyValuePair(ServerMonitoringTotalAlarmPointsCount, (int)0),
				new ValuesStore.KeyValuePair(ServerMonitoringActiveAlarmPointsCount, (int)0),
				new ValuesStore.KeyValuePair(ServerMonitoringAckAlarmPointsCount, (int)0),
				new ValuesStore.KeyValuePair(ServerMonitoringMemAlarmPointsCount, (int)0)
			};

		/// <summary>
		/// Fetches monitoring values of server.
		/// </summary>
		public ValuesStore ServerMonitoringValues { get { return m_ServerMonitoringValues; } }

		#endregion

		private SlotStorage m_Storage;

		/// <summary>
		/// Construction order matters: the license is checked first, the principal and client
		/// collections are built, storage and history are assigned before
		/// LoadServerConfiguration_JustFromCtor reads both, and only then is the loaded
		/// configuration checked against the license.
		/// </summary>
		public ServerImplementation(SlotStorage storage, IHistoryAccess historyAccess)
		{
			ProductLicense licenseOnDisk = RALROVO.Core.License.ProductLicense.FindLicenseOnDiskAndCheckIt();
			// A missing or invalid license yields null and a license for another product id is
			// rejected, so no state is created without a matching license.
			if (licenseOnDisk == null || licenseOnDisk.ProductId != "ZalnofenAlarmServer")
				throw new UnauthorizedAccessException("The product is not correctly licensed.");

			AlarmPointLicenseLimitCount = licenseOnDisk.GetProductFeatureAsInt32("maxApCount");
			LicenseValidity = licenseOnDisk.ValidityLimit;

			m_ConnectedPrincipals = new ConnectedPrincipals();
			m_ConnectedPrincipalStates = new AlarmServerConnectedPrincipalStates(m_ConnectedPrincipals);
			m_ControllingClients = new ControllingClients(this);
			m_Clients = new AlarmServerConnectedClients();

			m_Storage = storage;
			m_History = historyAccess;
			// Batches of queued records go to InsertDataToDatabase, whose true or false result is
			// reported back to the worker.
			m_HistoryQueueWorker = new ThreadWorkerQueue<AlarmRecord>(InsertDataToDatabase, 1000);

			m_ServerInfo.StartTime = DateTime.UtcNow;
			m_ServerInfo.RunningInstanceId = Guid.NewGuid();
			m_RequestCounter = new ServerRequestCounter();

			// Server configuration.
			LoadServerConfiguration_JustFromCtor(true);
			// Uses the configuration just loaded. Example: with a licensed limit of 500 and 501
			// configured alarm points, or with the current UTC time past LicenseValidity,
			// construction fails here before monitoring or maintenance exist.
			if (m_Configuration.AlarmPoints.Count > AlarmPointLicenseLimitCount || DateTime.UtcNow > LicenseValidity)
				throw new UnauthorizedAccessException("License is either expired or there are too many alarm points defined.");

			// Init monitoring
			m_ServerMonitoringValues = new ValuesStore(RALROVO.Core.Configuration.AppSettingsGetter.GetString("ServerMonitoringServerName", "SCADA Server"));
			// User name and password come from application settings; when no password setting
			// exists, a newly generated GUID string is used, so no fixed password applies unless
			// one is configured.
			m_ServerMonitoringDataServer = new DataServer(this.m_ServerMonitoringValues, RALROVO.Core.Configuration.AppSettingsGetter.GetString("ServerMonitoringUserName", "admin"), RALROVO.Core.Configuration.AppSettingsGetter.GetString("ServerMonitoringPassword", Guid.NewGuid().ToString("N")));
			// The license values are set once here because they are not part of m_MonitoredValues
			// and UpdateMonitoringValues never refreshes them.
			m_ServerMonitoringValues.SetValue(ServerMonitoringLicensedAlarmPointsCount, AlarmPointLicenseLimitCount);
			m_ServerMonitoringValues.SetValue(ServerMonitoringLicenseExpiration, LicenseValidity);

			// Created after the configuration is loaded because it receives this instance and runs
			// only after Start.
			m_Maintenance = new MaintenanceService(this);
		}

		/// <summary>
		/// Each step sits in its own try block, so a failure in monitoring or one host is only
		/// traced and the remaining hosts and maintenance still start. Both hosts receive a single
		/// service object and an empty base-address list, so one instance serves all calls on each
		/// host and endpoints come from the host's configuration.
		/// </summary>
		public void Start()
		{
			try { m_ServerMonitoringDataServer.Start(); }
			catch (Exception e) { AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Cannot start server monitoring: {0}", e.ToString()); }

			try
			{
				m_HttpServiceHost = new ServiceHost(
					new AlarmServerAccess(this),
					new Uri[] { }
				);
				m_HttpServiceHost.Open();
			}
			catch (Exception e) { AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Cannot start HTTP server host: {0}", e.ToString()); }

			try
			{
				m_NetTcpServiceHost = new ServiceHost(
					new ServerAccess(this),
					new Uri[] { }
				);
				m_NetTcpServiceHost.Open();
			}
			catch (Exception e) { AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Cannot start NET TCP server host: {0}", e.ToString()); }

			m_Maintenance.Start();
		}

		/// <summary>
		/// Closes in the same order as Start; the null checks cover hosts whose creation failed,
		/// and Shutdown runs even when a close throws, since each close is caught.
		/// </summary>
		public void Stop()
		{
			try{ m_ServerMonitoringDataServer.Stop(); }
			catch (Exception e) { AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Cannot stop server monitoring: {0}", e.ToString()); }

			try
			{
				if (m_HttpServiceHost != null)
					m_HttpServiceHost.Close();
			}
			catch (Exception e) { AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Cannot stop HTTP server host: {0}", e.ToString()); }

			try
			{
				if (m_NetTcpServiceHost != null)
					m_NetTcpServiceHost.Close();
			}
			catch (Exception e) { AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Cannot stop NET TCP server host: {0}", e.ToString()); }

			Shutdown();
		}

		/// <summary>
		/// Logs user in. Method checks input and checks rights for alarm server too.
		/// </summary>
		[Obsolete("Pryc!!!")]
		internal void Login(string sessionId, string name, string password, string connectionComment)
		{
			AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Login: {0}", name);

			m_ConfigurationLock.EnterReadLock();
			try
			{
				GroupInfo[] groups;
				Guid AlarmServerId;
				UserInfo userInfo;
				// A null user means failed authentication; control then leaves the lock and falls
				// through to the failure path below.
				if ((userInfo = DomainServerClient.AuthenticateUser(m_Configuration.DomainServer.Uri, name, password, true, out groups, out AlarmServerId)) != null)
				{
					List<GroupInfo> userGroups = new List<GroupInfo>(groups);

					List<string> groupNames = new List<string>();
					List<Guid> groupIds = new List<Guid>();

					foreach (GroupInfo gi in userGroups)
					{
						groupNames.Add(gi.Name);
						groupIds.Add(gi.Id);
					}

					IPrincipal principal = new SessionPrincipal(
						new Identity(name),
						userInfo.Id, // user id
						groupNames,
						groupIds
					);

					SpecificInformationDictionary spec = new SpecificInformationDictionary();
					EffectiveRightsTable rightsTable = new EffectiveRightsTable(
						PermissionTreeItem.PrepareRightsTree<AlarmPointTreeItem>((IRalrovoPrincipal)principal, m_Configuration.AlarmTrees.Items, true));
					spec.SetItem("RightsTable", rightsTable);
					// Admin and impersonator status depend only on membership in the corresponding
					// fixed group ids; Find returns null when no group matches.
					bool isAlarmServerAdmin = userGroups.Find(c => (c.Id == AuthenticationEntityInfo.AlarmServerAdministratorsGroupId)) != null;
					spec.SetItem("IsAlarmServerAdmin", isAlarmServerAdmin);
					spec.SetItem("IsAlarmServerImpersonator", userGroups.Find(c => (c.Id == AuthenticationEntityInfo.AlarmServerImpersonatorsGroupId)) != null);

					if (!isAlarmServerAdmin)
					{
						ConfigurationTreeBranchExclusionFilter exclusionFilter = new ConfigurationTreeBranchExclusionFilter(rightsTable);
						spec.SetItem("BranchExclusion", exclusionFilter);
					}

					AlarmServerClientConnection clientConnection = new AlarmServerClientConnection(sessionId, null, principal, password, connectionComment, spec);
					AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Login successfull: {0} [{1}]", name, sessionId);

					// The connection is registered under sessionId, which later sessionId
					// overloads use to fetch stored credentials.
					m_Clients.Add(clientConnection);
					return;
				}
			}
			finally { m_ConfigurationLock.ExitReadLock(); };

			// Reached only after the read lock is released, so the three-second delay before
			// throwing never holds the configuration lock.
			AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Login NOT successfull: {0}", name);
			System.Threading.Thread.Sleep(3000);
			throw new System.Security.Authentication.InvalidCredentialException("Bad credentials.");
		}

		/// <summary>
		/// Logs user out.
		/// Removes session in client connections.
		/// </summary>
		[Obsolete("Pryc!!!")]
		internal void Logout(string sessionId)
		{
			AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Logout: {0}", sessionId);
			// Only drops the session connection; cached connected principals and their states are
			// left as they are.
			m_Clients.Remove(sessionId);
		}

		/// <summary>
		/// Resolves the session's stored credentials and passes a single record with justOneAlarm
		/// set, so a rights failure surfaces as an exception instead of a flag.
		/// </summary>
		internal void SetAlarmChange(string sessionId, AlarmRecord alarmChangeRecord)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				ServerCredentials cps = m_Clients.GetCredentials(sessionId);
				SetAlarmChanges(cps, new AlarmRecord[] { alarmChangeRecord }, true);
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Credentials are authenticated before the null check on records, so bad credentials fail
		/// first. The principal state is ensured under the read lock and the records are applied by
		/// DoSetAlarmChanges_ReqConfReadLock while the lock is still held.
		/// </summary>
		internal OperationOnMultipleRecordsResult SetAlarmChanges(ServerCredentials credentials, IList<AlarmRecord> alarmChangeRecords, bool justOneAlarm)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				ConnectedPrincipal principal = this.PrepareConnectedPrincipal(credentials);
				if (alarmChangeRecords == null)
					throw new ArgumentNullException("alarmChangeRecords");

				AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Set alarms. Credentials: {0}", credentials.Name);
				this.m_ConfigurationLock.EnterReadLock();
				try
				{
					AlarmServerConnectedPrincipalState state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration);
					return DoSetAlarmChanges_ReqConfReadLock(alarmChangeRecords, state, justOneAlarm);
				}
				finally { m_ConfigurationLock.ExitReadLock(); };
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Only queues records to history: current records are not replaced and nothing is
		/// distributed to other clients. Each record is checked on its own. Example: three records
		/// with the second denied give SuccessCount 2 and UnauthorizedAccess true, and the other
		/// two are still queued.
		/// </summary>
		internal OperationOnMultipleRecordsResult SaveHistory(ServerCredentials credentials, IList<AlarmRecord> alarmChangeRecords)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				ConnectedPrincipal principal = this.PrepareConnectedPrincipal(credentials);
				if (alarmChangeRecords == null)
					throw new ArgumentNullException("alarmChangeRecords");

				AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Save history. Credentials: {0}", credentials.Name);
				OperationOnMultipleRecordsResult result = new OperationOnMultipleRecordsResult();
				this.m_ConfigurationLock.EnterReadLock();
				try
				{
					AlarmServerConnectedPrincipalState state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration);

					foreach (AlarmRecord alarmRecord in alarmChangeRecords)
					{
						// An id missing from the configuration gives a null alarm point, which
						// HasSetRights treats as no rights.
						AlarmPoint ap = this.m_Configuration.AlarmPoints[alarmRecord.Id];
						if(ServerImplementation.HasSetRights(alarmRecord, ap, state.RightsTable))
						{
							this.m_HistoryQueueWorker.Add(alarmRecord);
							result.SuccessCount++;
						}
						else
							result.UnauthorizedAccess = true;
					}

					return result;
				}
				finally { m_ConfigurationLock.ExitReadLock(); };
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Two passes over the records. The first stamps ServerReceptionTime on every record and
		/// fills User (the principal's name plus a marker when empty, or the server constant when
		/// state is null), so the caller's records change even if they are later rejected. The
		/// second pass applies only the records the rights table allows.
		/// </summary>
		internal OperationOnMultipleRecordsResult DoSetAlarmChanges_ReqConfReadLock(IList<AlarmRecord> alarmChangeRecords, AlarmServerConnectedPrincipalState state, bool justOneAlarm)
		{
			OperationOnMultipleRecordsResult result = new OperationOnMultipleRecordsResult();

			for (int i = 0; i < alarmChangeRecords.Count; i++)
			{
				alarmChangeRecords[i].ServerReceptionTime = DateTime.UtcNow;
				if (state != null)
				{
					if (String.IsNullOrEmpty(alarmChangeRecords[i].User))
						alarmChangeRecords[i].User = state.Principal.Identity.Name + " [SP]"; // username by default
				}
				else
				{
					alarmChangeRecords[i].User = AlarmServerSubmitterInstanceId;
				}
			}

			foreach (AlarmRecord alarmChangeRecord in alarmChangeRecords)
			{
				AlarmPoint ap = this.m_Configuration.AlarmPoints[alarmChangeRecord.Id];

				// auth user to modify alarm?
				if (state == null || HasSetRights(alarmChangeRecord, ap, state.RightsTable))
				{
					// Only records suitable for the current state replace CurrentRecord;
					// unsuitable but authorized records still reach history and may still be
					// distributed.
					if (alarmChangeRecord.SuitableForCurrentStateOnAlarmServer())
						ap.CurrentRecord = alarmChangeRecord;

					// save history
					m_HistoryQueueWorker.Add(alarmChangeRecord);

					// ReactOnIncomingChange is evaluated only for redistributable records; when a
					// controlling client consumes the command it returns true, and the record is
					// neither distributed nor stored as LastCommand.
					if (alarmChangeRecord.SuitableForRedistributionToClients() && !this.ReactOnIncomingChange_ReqConfReadLock(alarmChangeRecord))
					{
						// We assume that no data is lost, since the events are removed when appropriate client connect live on the other end.
						// Should check the status code in Push method.
						m_ConnectedPrincipalStates.DistributeAlarmChangesToOtherClients_ReqReadConfLock(m_Configuration, alarmChangeRecord);

						// LastCommand keeps only records carrying a command, so a plain state
						// change never overwrites the last command.
						if (alarmChangeRecord.Command != AlarmCommand.NoCommand)
							ap.LastCommand = alarmChangeRecord;
					}

					result.SuccessCount++;
				}
				else
				{
					result.UnauthorizedAccess = true;
				}
			}

			// Thrown after every record has been processed; with justOneAlarm the list holds a
			// single record, so that record's id is named and nothing else was applied.
			if (justOneAlarm && result.UnauthorizedAccess)
			{
				throw new UnauthorizedAccessException("Cannot modify alarm state of " + alarmChangeRecords[0].Id);
			}

			return result;
		}

		/// <summary>
		/// Plain state changes never go to controlling clients; only records with a command are
		/// offered to them.
		/// </summary>
		private bool ReactOnIncomingChange_ReqConfReadLock(AlarmRecord alarmChangeRecord)
		{
			if (alarmChangeRecord.Command == AlarmCommand.NoCommand)
				return false;

			return m_ControllingClients.ReactOnIncomingCommand_ReqConfReadLock(alarmChangeRecord);
		}

		/// <summary>
		/// Any null argument means no rights. A record without a command needs ChangeGenericState;
		/// with a command, each flag bit present needs its own permission. Example:
		/// Acknowledge|Reset needs both the acknowledge and reset-memory permissions, and a command
		/// with neither bit adds no permission check.
		/// </summary>
		private static bool HasSetRights(AlarmRecord alarmChangeRecord, AlarmPoint alarmPoint, EffectiveRightsTable rightsTable)
		{
			if (alarmPoint == null || alarmChangeRecord == null || rightsTable == null)
				return false;

			bool hasSetRights = true;

			if (alarmChangeRecord.Command == AlarmCommand.NoCommand)
			{
				hasSetRights &= rightsTable.PermissionGranted(alarmPoint, AlarmPointPermissionItem.ChangeGenericState);
			}
			else
			{
				if ((alarmChangeRecord.Command & AlarmCommand.Acknowledge) == AlarmCommand.Acknowledge)
					hasSetRights &= rightsTable.PermissionGranted(alarmPoint, AlarmPointPermissionItem.AcknowledgeAlarmItem);

				if ((alarmChangeRecord.Command & AlarmCommand.Reset) == AlarmCommand.Reset)
					hasSetRights &= rightsTable.PermissionGranted(alarmPoint, AlarmPointPermissionItem.ResetMemoryItem);
			}

			return hasSetRights;
		}

		/// <summary>
		/// Rejects an empty or null name or password before any round trip to the domain server.
		/// </summary>
		private static void CheckCredentialArguments(ServerCredentials credentials)
		{
			if (string.IsNullOrEmpty(credentials.Name) || string.IsNullOrEmpty(credentials.Password))
				throw new ArgumentException("credentials");
		}

		/// <summary>
		/// Returns a connected principal for the credentials from m_ConnectedPrincipals; the
		/// callback authenticates against the domain server and wraps the result in a completed
		/// task, and .Result blocks until the lookup finishes. A null user from the domain server
		/// becomes an InvalidCredentialException.
		/// </summary>
		private ConnectedPrincipal PrepareConnectedPrincipal(ServerCredentials credentials)
		{
			CheckCredentialArguments(credentials);

			return this.m_ConnectedPrincipals.GetOrAskForAuthenticationAndCreate(credentials, passedCredentials =>
				{
					GroupInfo[] groups;
					Guid AlarmServerId;
					UserInfo userInfo = DomainServerClient.AuthenticateUser(m_Configuration.DomainServer.Uri, passedCredentials.Name, passedCredentials.Password, true, out groups, out AlarmServerId);

					if (userInfo != null)
					{
						return Task.FromResult(
							new ConnectedPrincipal(CreatePrincipalFromUserInfo(userInfo, groups), new PasswordEntry(credentials.PasswordEncoding, credentials.Password), AlarmServerId)
						);
					}
					else
					{
						throw new System.Security.Authentication.InvalidCredentialException("Bad credentials or other authentication problem.");
					}
				}
			).Result;
		}

		/// <summary>
		/// Builds a session-less principal whose group names and ids follow the order of groups;
		/// groups must not be null, since the loop enumerates it.
		/// </summary>
		private static PrincipalBase CreatePrincipalFromUserInfo(UserInfo userInfo, GroupInfo[] groups)
		{
			List<string> groupNames = new List<string>();
			List<Guid> groupIds = new List<Guid>();

			foreach (GroupInfo gi in groups)
			{
				groupNames.Add(gi.Name);
				groupIds.Add(gi.Id);
			}

			return new RALROVO.Core.Access.Authentication.SessionLessPrincipal(new Identity(userInfo.Name), userInfo.Id, groupNames, groupIds);
		}

		/// <summary>
		/// Session overload: looks up stored credentials and delegates to the credential-based
		/// overload.
		/// </summary>
		internal void SetAlarmChangeAs(string sessionId, UserInfo impersonateUser, AlarmRecord alarmChangeRecord)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				ServerCredentials cps = m_Clients.GetCredentials(sessionId);
				SetAlarmChangeAs(cps, impersonateUser, alarmChangeRecord);
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Acting as oneself takes the ordinary SetAlarmChanges path. Otherwise the caller must be
		/// an impersonator, checked under a read lock released before the domain server call. The
		/// impersonated user and groups are then fetched with the caller's credentials, a fresh
		/// state is built for that user outside m_ConnectedPrincipalStates, and the record is
		/// applied under the read lock with the impersonated user's rights.
		/// </summary>
		internal void SetAlarmChangeAs(ServerCredentials credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				CheckCredentialArguments(credentials);
				if (impersonateUser == null)
					throw new ArgumentNullException("impersonateUser");

				if (credentials.Name == impersonateUser.Name)
				{
					this.SetAlarmChanges(credentials, new AlarmRecord[] { alarmChangeRecord }, true);
					return;
				}

				ConnectedPrincipal permanentPrincipal = PrepareConnectedPrincipal(credentials);

				this.m_ConfigurationLock.EnterReadLock();
				try
				{
					if (!this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(permanentPrincipal, this.m_Configuration).IsServerImpersonator)
						throw new UnauthorizedAccessException("Cannot impersonate other user.");
				}
				finally
				{
					this.m_ConfigurationLock.ExitReadLock();
				}

				GroupInfo[] groups;
				Guid AlarmServerId;

				impersonateUser = DomainServerClient.GetUserFromPartialInformation(m_Configuration.DomainServer.Uri, credentials.Name, credentials.Password, impersonateUser, true, out groups, out AlarmServerId);

				// The domain server returns null when the lookup or authentication fails, which
				// ends the request before any state is built.
				if (impersonateUser == null) // null if user authentication is a failure
					throw new System.Security.Authentication.InvalidCredentialException("Problem with impersonation.");


				PrincipalBase sessionLessPrincipal = CreatePrincipalFromUserInfo(impersonateUser, groups);

				// Built per call and never registered, so each impersonated change recomputes the
				// rights table from the current configuration.
				AlarmServerConnectedPrincipalState state = AlarmServerConnectedPrincipalStates.CreateAlarmServerConnectedState(sessionLessPrincipal, new ConnectedPrincipalKey(true, impersonateUser.Name), m_Configuration, AlarmServerId);

				this.m_ConfigurationLock.EnterReadLock();
				try
				{
					AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Set alarm as: {0}/{1}/{2}; Credentials: {4}/{3}", alarmChangeRecord.Id, alarmChangeRecord.GenericState, alarmChangeRecord.Command, credentials.Name, impersonateUser.Name);
					this.DoSetAlarmChanges_ReqConfReadLock(new AlarmRecord[] { alarmChangeRecord }, state, true);
				}
				finally { this.m_ConfigurationLock.ExitReadLock(); }
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Callback for m_HistoryQueueWorker: any exception from the history insert is caught and
		/// reported as false, so nothing propagates into the worker thread.
		/// </summary>
		private bool InsertDataToDatabase(IEnumerable<AlarmRecord> records)
		{
			try
			{
				m_History.Insert(records);
				return true;
			}
			catch { }

			return false;
		}

		/// <summary>
		/// The session id also serves as the data id token; because it is passed by ref from a
		/// local copy, any token the tracker returns is not handed back to the caller.
		/// </summary>
		internal IList<AlarmRecord> GetChangedStates(string sessionId, out bool notFinishedYet)
		{
			ServerCredentials cps = m_Clients.GetCredentials(sessionId);
			return this.GetChangedStates(cps, ref sessionId, out notFinishedYet);
		}

		/// <summary>
		/// The tracker hands out the principal's changed records in pages and sets notFinishedYet
		/// when more remain. The lambda gives it a snapshot by enqueueing the current record of
		/// every alarm point the principal may view; if GetRecords calls it synchronously, it runs
		/// under the read lock taken here.
		/// </summary>
		internal IList<AlarmRecord> GetChangedStates(ServerCredentials credentials, ref string dataIdToken, out bool notFinishedYet)
		{
			var principal = PrepareConnectedPrincipal(credentials);

			AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "GCS called {1}; Credentials: {0}", credentials.Name, DateTime.Now);
			notFinishedYet = false;

			this.m_ConfigurationLock.EnterReadLock();
			try
			{
				var state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration);
				return state.ChangedAlarmStatesTracker.GetRecords(100, ref dataIdToken, out notFinishedYet, queue =>
				{
					foreach (AlarmPoint alarmPoint in this.m_Configuration.AlarmPoints.GetAllAlarmPoints())
					{
						if (state.RightsTable.PermissionGranted(alarmPoint, AlarmPointPermissionItem.ViewAlarmItem))
						{
							queue.Enqueue(alarmPoint.CurrentRecord);
						}
					}
				});
			}
			finally { m_ConfigurationLock.ExitReadLock(); };
		}

		/// <summary>
		/// serverTimeStamp is both input and output: the incoming value is the lower bound of the
		/// query and the returned value is the UTC time taken before querying. A change made while
		/// the query runs therefore carries a later time and shows up on the next call with the
		/// returned stamp. Paging is done by the accelerator table through offset, count and
		/// nextOffset.
		/// </summary>
		internal IList<AlarmRecord> GetChangedStatesSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref DateTime serverTimeStamp, int offset, int count, out int nextOffset)
		{
			ConnectedPrincipal principal = PrepareConnectedPrincipal(credentials);

			DateTime since = serverTimeStamp;
			serverTimeStamp = DateTime.UtcNow;

			AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Get changed alarm states since; Credentials: {0}", credentials.Name);

			this.m_ConfigurationLock.EnterReadLock();
			try
			{
				return this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration).AccelTable.GetChangedStates(since, offset, count, out nextOffset);
			}
			finally { m_ConfigurationLock.ExitReadLock(); };
		}

		/// <summary>
		/// Same timestamp exchange and paging as GetChangedStatesSince, but over command records.
		/// </summary>
		internal IList<AlarmRecord> GetCommandsSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref DateTime serverTimeStamp, int offset, int count, out int nextOffset)
		{
			ConnectedPrincipal principal = PrepareConnectedPrincipal(credentials);

			DateTime since = serverTimeStamp;
			serverTimeStamp = DateTime.UtcNow;

			AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Get commands since; Credentials: {0}", credentials.Name);

			this.m_ConfigurationLock.EnterReadLock();
			try
			{
				return this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration).AccelTable.GetCommands(since, offset, count, out nextOffset);
			}
			finally { m_ConfigurationLock.ExitReadLock(); };
		}

		/// <summary>
		/// The as-cast yields null both for an unknown session and for a connection of another
		/// type; callers treat null as unauthorized.
		/// </summary>
		internal AlarmServerClientConnection GetConnection(string sessionId)
		{
			return m_Clients.FindClientConnection(sessionId) as AlarmServerClientConnection;
		}

		/// <summary>
		/// Prepares history of client (PrepareHistory method of client is called). Matching
		/// alarm points are not known until this method is called. Thus it cannot be called in the constructor.
		/// </summary>
		internal DateTime PrepareHistory(string sessionId, TreeHistoryDefinition? treeDefinition, AlarmPointHistoryDefinition? alarmPointDefinition, out bool intervalPruned)
		{
			try
			{
				IList<AlarmPoint> apsInScope = null;
				AlarmServerClientConnection ascc = null;

				this.m_ConfigurationLock.EnterReadLock();
				try
				{
					ascc = GetConnection(sessionId);
					if (ascc != null)
					{
						if(treeDefinition != null)
							apsInScope = ascc.GetAvailableAlarmPoints_ReqConfReadLock(treeDefinition.Value.Where.TreeId, treeDefinition.Value.Where.Path, this.m_Configuration);

						if (alarmPointDefinition != null)
						{
							AlarmPoint ap = ascc.GetAlarmPointIfAvailable_ReqConfReadLock(alarmPointDefinition.Value.AlarmPointId, m_Configuration);
							// An alarm point the session cannot see gives an empty scope rather
							// than an error.
							if (ap != null)
								apsInScope = new AlarmPoint[] { ap };
							else
								apsInScope = new AlarmPoint[] { };
						}
					}
					else
						throw new UnauthorizedAccessException("Cannot prepare history.");

				}
				finally { m_ConfigurationLock.ExitReadLock(); };

				if (ascc != null)
				{
					if(treeDefinition != null)
						return ascc.PrepareHistory(apsInScope, treeDefinition.Value.From, treeDefinition.Value.To, m_History, out intervalPruned);

					if (alarmPointDefinition != null)
						return ascc.PrepareHistory(apsInScope, alarmPointDefinition.Value.From, alarmPointDefinition.Value.To, m_History, out intervalPruned);
				}
			}
			catch (UnauthorizedAccessException ue) { throw ue; }
			catch (Exception e)
			{
				AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception: {0}; SessionId: {1}"
					, e.ToString()
					, sessionId
				);
			}

			intervalPruned = false;
			return DateTime.MinValue;
		}

		/// <summary>
		/// Fills a fresh list from the history prepared by PrepareHistory. An unknown session, or
		/// any exception after tracing, ends in UnauthorizedAccessException, so callers never
		/// receive a partial list.
		/// </summary>
		internal IList<AlarmRecord> GetHistory(string sessionId, out bool notFinishedYet)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				AlarmServerClientConnection ascc = this.GetConnection(sessionId);
				if (ascc != null)
				{
					List<AlarmRecord> records = new List<AlarmRecord>();
					ascc.FillHistory(records, out notFinishedYet);
					return records;
				}
			}
			catch (Exception e)
			{
				notFinishedYet = false;
				AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception: {0}; SessionId: {1}"
					, e.ToString()
					, sessionId
				);
			}
			finally { m_RequestCounter.LeavingRequest(); };

			throw new UnauthorizedAccessException("Cannot read history");
		}

		/// <summary>
		/// Runs after the hosts are closed: maintenance is told to stop and awaited first, then the
		/// request counter is awaited so requests still running can finish.
		/// </summary>
		private void Shutdown()
		{
			m_Maintenance.SetStopRequestStop();
			m_Maintenance.WaitForStop();
			m_RequestCounter.Wait();
		}

		#region Monitoring

		/// <summary>
		/// Principal-state statistics are read without the configuration lock, alarm statistics
		/// under the read lock, and everything is published to the values store in one SetValues
		/// call. Index 1 records the time of this update.
		/// </summary>
		internal void UpdateMonitoringValues()
		{
			var stats = m_ConnectedPrincipalStates.GetStats();

			m_MonitoredValues[0].Value = m_ConnectedPrincipals.GetCount(true);
			m_MonitoredValues[1].Value = DateTime.UtcNow;
			
			m_MonitoredValues[2].Value = stats.PrincipalStateCount;
			m_MonitoredValues[3].Value = stats.StateSessionCount;
			m_MonitoredValues[4].Value = stats.MetadataSessionCount;
			m_MonitoredValues[5].Value = stats.TotalQueuedStatesCount;
			m_MonitoredValues[6].Value = stats.TotalQueuedMetadataCount;

			this.m_ConfigurationLock.EnterReadLock();
			try
			{
				var alarmStats = m_Configuration.AlarmPoints.GetStats_ReqReadConfLock();

				m_MonitoredValues[7].Value = alarmStats.TotalAlarmCount;
				m_MonitoredValues[8].Value = alarmStats.ActiveAlarmCount;
				m_MonitoredValues[9].Value = alarmStats.AcknowledgedAlarmCount;
				m_MonitoredValues[10].Value = alarmStats.MemoryAlarmCount;
			}
			finally { m_ConfigurationLock.ExitReadLock(); };

			m_ServerMonitoringValues.SetValues(m_MonitoredValues);
		}

		#endregion

		/// <summary>
		/// Passes false for locking because this method already holds the read lock, and
		/// NoRecursion would throw on a second EnterReadLock.
		/// </summary>
		internal byte[] GetDataForDataTransfer(ServerCredentials credentials, DataId dataId)
		{
			ConnectedPrincipal principal = this.PrepareConnectedPrincipal(credentials);

			m_ConfigurationLock.EnterReadLock();
			try
			{
				return GetPersistentData(principal, dataId, false).Data;
			}
			finally { m_ConfigurationLock.ExitReadLock(); };
		}

		/// <summary>
		/// Reads the whole stream into memory and wraps the description as client metadata before
		/// handing off; the configuration data id is routed to the admin-only upload.
		/// </summary>
		internal void SetPersistentData(ServerCredentials credentials, DataId dataId, string description, Stream data)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				Content content = new Content(this.ReadAllData(data));
				MetadataClientPart metadataClientPart = new MetadataClientPart();
				metadataClientPart.Description = description;
				SetPersistentData(credentials, dataId, metadataClientPart, content);
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// The principal state is ensured before the storage read, as in the other authenticated
		/// requests.
		/// </summary>
		internal Metadata GetMetadataOfPersistentData(ServerCredentials credentials, DataId dataId)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				ConnectedPrincipal principal = this.PrepareConnectedPrincipal(credentials);

				this.m_ConfigurationLock.EnterReadLock();
				try
				{
					AlarmServerConnectedPrincipalState state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration);

					return this.m_Storage.GetMetadataFromPersistentStorage(dataId);
				}
				finally { m_ConfigurationLock.ExitReadLock(); };
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// The 1024-byte initial capacity only sizes the buffer, which grows to the stream's full
		/// length.
		/// </summary>
		private byte[] ReadAllData(Stream data)
		{
			using (MemoryStream ms = new MemoryStream(1024))
			{
				data.CopyStream(ms);

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Blocks on the asynchronous query; with .Result its exceptions arrive wrapped in an
		/// AggregateException.
		/// </summary>
		internal IList<AlarmRecord> GetHistoryOfAlarmPoint(ServerCredentials credentials, AlarmPointHistoryDefinition definition, int offset, int count, out int nextOffset)
		{
			GetHistoryOfAlarmPointsResult result = this.GetHistoryOfAlarmPoints(credentials, new String[] { definition.AlarmPointId }, definition.From, definition.To, offset, count).Result;

			nextOffset = result.NextOffset;
			return result.History;
		}

		/// <summary>
		/// Ids that are unknown or lack the view right are dropped silently. Enumerable.Except also
		/// removes duplicates. Example: [a, b, a, c] with c unknown becomes [a, b], while a list
		/// that needs no filtering keeps its duplicates. Because the method is async, the
		/// ArgumentNullException for ids is stored in the returned task instead of being thrown at
		/// the call.
		/// </summary>
		internal async Task<GetHistoryOfAlarmPointsResult> GetHistoryOfAlarmPoints(ServerCredentials credentials, String[] ids, DateTime from, DateTime to, int offset, int count)
		{
			if (ids == null)
				throw new ArgumentNullException("ids");

			m_RequestCounter.EnteringRequest();
			try
			{
				ConnectedPrincipal principal = this.PrepareConnectedPrincipal(credentials);
				Task<GetHistoryResult> history;

				this.m_ConfigurationLock.EnterReadLock();
				try
				{
					AlarmServerConnectedPrincipalState state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration);

					EffectiveRightsTable rightsTable = state.RightsTable;
					AlarmPointCollection apc = this.m_Configuration.AlarmPoints;

					List<String> idsWithoutPermission = null;

					// filter out alarm points without permission
					for (int i = 0; i < ids.Length; i++)
					{
						AlarmPoint ap = apc[ids[i]];
						if (ap == null || !rightsTable.PermissionGranted(ap, AlarmPointPermissionItem.ViewAlarmItem))
						{
							if (idsWithoutPermission == null)
								idsWithoutPermission = new List<String>(10);

							idsWithoutPermission.Add(ids[i]);
						}
					}

					if (idsWithoutPermission != null)
						ids = ids.Except(idsWithoutPermission).ToArray();

					// fetch history for rights filtered ids; awaited once the read lock is released,
					// as the lock belongs to this thread and the query may complete on another
					history = m_History.GetAsync(ids, from, to, offset, count);
				}
				finally { m_ConfigurationLock.ExitReadLock(); };

				GetHistoryResult ghr = await history;

				return new GetHistoryOfAlarmPointsResult()
				{
					NextOffset = ghr.NextOffset,
					History = ghr.History
				};
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Collects the viewable alarm points under the tree path and queries history synchronously
		/// while holding the read lock. An empty scope, whether from a missing tree, a wrong path
		/// or missing rights, is reported as UnauthorizedAccessException.
		/// </summary>
		internal IList<AlarmRecord> GetHistoryOnPath(ServerCredentials credentials, TreeHistoryDefinition definition, int offset, int count, out int nextOffset)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				ConnectedPrincipal principal = this.PrepareConnectedPrincipal(credentials);

				this.m_ConfigurationLock.EnterReadLock();
				try
				{
					var state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration);
					IList<AlarmPoint> apsInScope = GetAvailableAlarmPoints_ReqConfReadLock(state, definition.Where);

					if (apsInScope != null && apsInScope.Count > 0)
					{
						List<string> ids = new List<string>(apsInScope.Count);
						foreach (AlarmPoint ap in apsInScope)
						{
							ids.Add(ap.Id);
						}

						return m_History.Get(ids.ToArray(), definition.From, definition.To, offset, count, out nextOffset);
					}
					else
					{
						throw new UnauthorizedAccessException("Cannot get history");
					}
				}
				finally { m_ConfigurationLock.ExitReadLock(); };
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Authentication is the only check; the server info is returned once the credentials are
		/// accepted.
		/// </summary>
		internal ServerInfo GetServerInfo(ServerCredentials credentials)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				PrepareConnectedPrincipal(credentials);
				return m_ServerInfo;
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Registers or refreshes the submitter with the controlling clients for
		/// prolongationPeriod. Credentials are checked first, then a null submitter id, then the
		/// period bounds, so a bad period is rejected before any controlling-client state changes.
		/// </summary>
		internal ServerInfo GetServerInfoAndReportActivity(ServerCredentials credentials, string submitterInstanceId, TimeSpan prolongationPeriod)
		{
			m_RequestCounter.EnteringRequest();

			try
			{
				ConnectedPrincipal principal = this.PrepareConnectedPrincipal(credentials);
				
				if (submitterInstanceId == null)
					throw new ArgumentNullException("submitterInstanceId");

				AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "GetServerInfoAndReportActivity. Credentials: {0}", credentials.Name);

				if (prolongationPeriod > ControllingClients.ProlongationPeriodMax || prolongationPeriod < ControllingClients.ProlongationPeriodMin)
					throw new ArgumentException(string.Format("Prolongation period out of bounds <{0};{1}>", ControllingClients.ProlongationPeriodMin, ControllingClients.ProlongationPeriodMax));

				this.m_ConfigurationLock.EnterReadLock();
				try
				{
					AlarmServerConnectedPrincipalState state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration);
					this.m_ControllingClients.UpdateOrCreateClient(submitterInstanceId, prolongationPeriod);
				}
				finally { m_ConfigurationLock.ExitReadLock(); };

				return m_ServerInfo;
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Called from SetNewConfiguration under the write lock and from the constructor before the
		/// object is shared, so the alarm point list cannot change during the rebuild.
		/// </summary>
		private void CreateActivityClientsAfterReconfiguration_ReqConfWriteLock()
		{
			m_ControllingClients.CreateActivityClientsAfterReconfiguration_ReqConfReadLock(m_Configuration.AlarmPoints.GetAllAlarmPoints());
		}

		/// <summary>
		/// Takes the read lock because the activity check reads the alarm points of the current
		/// configuration.
		/// </summary>
		internal void CheckControllingClients()
		{
			m_ConfigurationLock.EnterReadLock();
			try
			{
				m_ControllingClients.CheckActivityClients_ReqConfReadLock();
			}
			finally
			{
				m_ConfigurationLock.ExitReadLock();
			}
		}

		#region Data Transfer and MetaData

		[Obsolete]
		internal Content GetPersistentDataXXXX(string sessionId, DataId id)
		{
			ServerCredentials cps = m_Clients.GetCredentials(sessionId);
			ConnectedPrincipal principal = this.PrepareConnectedPrincipal(cps);

			return GetPersistentData(principal, id, true);
		}

		/// <summary>
		/// For the configuration data id, the configuration is serialized with the caller's rights
		/// table, admin flag and exclusion filter, so the serializer receives that caller's access
		/// information. The flag tells whether this method takes the read lock itself or the caller
		/// already holds it. Any other id is read from slot storage as stored.
		/// </summary>
		private Content GetPersistentData(ConnectedPrincipal connectedPrincipal, DataId id, bool doLockConfig_WillBeDeletedWhenWeDeleSupportForObsoleteStuff)
		{
			if (DataId.Equals(id, ServerConfiguration.AlarmServerConfigurationDataId))
			{
				if (doLockConfig_WillBeDeletedWhenWeDeleSupportForObsoleteStuff)
					m_ConfigurationLock.EnterReadLock();

				try
				{
					// for completness include also rights table for calee
					var serializationParameters = new SerializationParameters();

					var state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(connectedPrincipal, this.m_Configuration);
					serializationParameters.SetData("RightsTable", state.RightsTable);
					serializationParameters.SetData("IsAlarmServerAdmin", state.IsServerAdmin);
					serializationParameters.SetData("BranchExclusion", state.ExclusionFilter);

					return new Content(this.SaveServerConfigurationToBuffer_ReqConfReadLock(serializationParameters));
				}
				finally
				{
					if (doLockConfig_WillBeDeletedWhenWeDeleSupportForObsoleteStuff)
						m_ConfigurationLock.ExitReadLock();
				}
			}
			else
			{
				// other data are not accessible from sessionId
				return m_Storage.GetDataFromPersistentStorage(id);
			}
		}

		/// <summary>
		/// Session-based path; resolves stored credentials and goes through the same routing as the
		/// credential overload.
		/// </summary>
		[Obsolete]
		internal void SetPersistentData(string sessionId, DataId id, MetadataClientPart metadataClientPart, Content content)
		{
			SetPersistentData(m_Clients.GetCredentials(sessionId), id, metadataClientPart, content);
		}

		/// <summary>
		/// The configuration id goes to SetNewConfiguration, which takes the write lock and
		/// requires admin rights. Any other id is saved after authentication with the principal
		/// state ensured under the read lock.
		/// </summary>
		private void SetPersistentData(ServerCredentials credentials, DataId id, MetadataClientPart metadataClientPart, Content content)
		{
			if (DataId.Equals(id, ServerConfiguration.AlarmServerConfigurationDataId))
				SetNewConfiguration(credentials, content);
			else
			{
				ConnectedPrincipal principal = PrepareConnectedPrincipal(credentials);

				m_ConfigurationLock.EnterReadLock();
				try
				{
					// validation that connectedPrincipal is not NULL
					AlarmServerConnectedPrincipalState state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration);
					m_Storage.SaveToPersistentStorage(id, metadataClientPart, content);
				}
				finally { m_ConfigurationLock.ExitReadLock(); };
			}
		}

		/// <summary>
		/// Authenticates before taking the write lock, so the domain server call never blocks
		/// readers. Under the lock it requires admin rights, loads and checks the new configuration
		/// against the license, carries over alarm states, swaps and persists it, rebuilds
		/// controlling clients, and clears sessions and principal states so rights are rebuilt from
		/// the new trees. Returns false on every path that returns; failures are exceptions.
		/// </summary>
		private bool SetNewConfiguration(ServerCredentials credentials, Content content)
		{
			ConnectedPrincipal principal = this.PrepareConnectedPrincipal(credentials);

			AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "New configuration uploaded.");
			m_ConfigurationLock.EnterWriteLock();
			try
			{
				if (!this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration).IsServerAdmin)
					throw new UnauthorizedAccessException("Cannot upload new configuration.");

				using (MemoryStream ms = new MemoryStream(content.Data))
				{
					ServerConfiguration newConfig = ServerConfiguration.Load(ms);
					// Only the count is checked against the license here; expiry is not rechecked.
					if (newConfig.AlarmPoints.Count > AlarmPointLicenseLimitCount)
						throw new UnauthorizedAccessException("Maximal number of alarm points reached. You must upgrade your license to be able to use more alarm points.");

					// transfer new status and new metadata
					foreach (AlarmPoint oldAp in m_Configuration.AlarmPoints.GetAllAlarmPoints())
					{
						AlarmPoint newAp = newConfig.AlarmPoints[oldAp.Id];
						// Keeps an active alarm from being cleared by reconfiguration. Example: an
						// alarm point with the same id whose old record is not Ok and whose new
						// record is Ok keeps the old record; ids missing from either
						// configuration, or records that are null, are left as loaded.
						if (newAp != null && newAp.CurrentRecord != null && oldAp.CurrentRecord != null
							&& newAp.CurrentRecord.GenericState == State.Ok && oldAp.CurrentRecord.GenericState != State.Ok)
							newAp.CurrentRecord = oldAp.CurrentRecord;
					}

					// Everything after the swap reads the new configuration, and the save below
					// persists it under the write lock already held.
					m_Configuration = newConfig;

					SaveServerConfiguration_ReqConfReadLock(false, null);

					CreateActivityClientsAfterReconfiguration_ReqConfWriteLock();

					// reset alarm server clients
					m_Clients.Clear();
					m_ConnectedPrincipalStates.Clear();
				}
			}
			finally { m_ConfigurationLock.ExitWriteLock(); };

			return false;
		}

		/// <summary>
		/// Missing stored data produces a default configuration with a built-in domain server
		/// identity, which is persisted at once. Last values are then applied from history,
		/// controlling clients are built, and every alarm point's current record is flagged
		/// PresentChangeForced. That last loop requires each alarm point to have a CurrentRecord by
		/// then.
		/// </summary>
		private void LoadServerConfiguration_JustFromCtor(bool readCurrentValues)
		{
			Content currentConfigurationContent = m_Storage.GetDataFromPersistentStorage(ServerConfiguration.AlarmServerConfigurationDataId, false);
			if (currentConfigurationContent.Data != null)
			{
				using (MemoryStream mem = new MemoryStream(currentConfigurationContent.Data))
				{
					LoadServerConfiguration(mem, out m_Configuration);
				}
			}
			else
			{
				m_Configuration = new ServerConfiguration();
				m_Configuration.DomainServer = new ServerIdentity("http://localhost:8500/JalmeDorDomain", "admin", new PasswordEntry(PasswordEncoding.SHA1, "rw"));
				SaveServerConfiguration_ReqConfReadLock(false, null);
			}

			if (readCurrentValues)
				LoadAndApplyCurrentValues_JustFromCtor();

			CreateActivityClientsAfterReconfiguration_ReqConfWriteLock();

			foreach (AlarmPoint alarmPoint in m_Configuration.AlarmPoints.GetAllAlarmPoints())
				alarmPoint.CurrentRecord.RecordFlags = RecordFlags.PresentChangeForced;
		}

		/// <summary>
		/// A null result from Load is replaced by an empty configuration, so m_Configuration is
		/// never null after loading.
		/// </summary>
		private static void LoadServerConfiguration(Stream dataStream, out ServerConfiguration configuration)
		{
			configuration = ServerConfiguration.Load(dataStream);
			if (configuration == null)
				configuration = new ServerConfiguration();
		}

		private byte[] SaveServerConfigurationToBuffer_ReqConfReadLock(SerializationParameters serializationParameters)
		{
			return SaveServerConfiguration_ReqConfReadLock(true, serializationParameters);
		}

		/// <summary>
		/// With saveToBuffer the serialized bytes are returned and nothing is stored; otherwise
		/// they are written to slot storage under the configuration data id and null is returned.
		/// Callers must hold at least the read lock, or be the constructor.
		/// </summary>
		private byte[] SaveServerConfiguration_ReqConfReadLock(bool saveToBuffer, SerializationParameters serializationParameters)
		{
			if (m_Configuration == null)
				throw new ArgumentNullException("SaveServerConfiguration_ReqConfReadLock - m_Configuration cannot be null");

			byte[] dataToBuffer;
			using (MemoryStream ms = new MemoryStream())
			{
				m_Configuration.Save(ms, serializationParameters);
				dataToBuffer = ms.ToArray();
				if (saveToBuffer)
					return dataToBuffer;

				MetadataClientPart cm = new MetadataClientPart("Alarm server configuration");
				m_Storage.SaveToPersistentStorage(ServerConfiguration.AlarmServerConfigurationDataId, cm, new Content(dataToBuffer));
			}

			return null;
		}

		/// <summary>
		/// The live alarm point collection is handed to history, so any last values it applies land
		/// directly on the configuration's alarm points.
		/// </summary>
		internal void LoadAndApplyCurrentValues_JustFromCtor()
		{
			m_History.GetLastValues(m_Configuration.AlarmPoints);
		}

		#endregion

		/// <summary>
		/// Session overload: looks up stored credentials and delegates.
		/// </summary>
		internal void SetMetadata(string sessionId, PathDefinition where, IList<MetadataItem> metadata)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				ServerCredentials cps = m_Clients.GetCredentials(sessionId);
				SetMetadata(cps, where, metadata);
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Scans every tree whose id matches, so trees sharing an id all contribute and a point may
		/// appear more than once. Folders are filtered out of the items under the path, and only
		/// points the principal may view are kept. An unknown tree or path gives an empty list.
		/// </summary>
		private IList<AlarmPoint> GetAvailableAlarmPoints_ReqConfReadLock(AlarmServerConnectedPrincipalState state, PathDefinition where)
		{
			List<AlarmPoint> resultListOfAvailableAlarmPoints = new List<AlarmPoint>();

			// find tree specified
			foreach (RALROVO.Core.Access.Tree.PermissionItemTree<AlarmPointTreeItem> pit in m_Configuration.AlarmTrees.Items)
			{
				if (pit.Id == where.TreeId)
				{
					// enumerate items from path
					foreach (AlarmPointTreeItem treeItem in pit.GetAllItems(where.Path, new TreeNode<AlarmPointTreeItem>.PathNameDelegate(item =>
					{
						return item.Path;
					}),
					item =>
					{
						return !item.IsFolder;
					}))
					{
						if (treeItem.AlarmPoint != null && state.RightsTable.PermissionGranted(treeItem.AlarmPoint, AlarmPointPermissionItem.ViewAlarmItem))
							resultListOfAvailableAlarmPoints.Add(treeItem.AlarmPoint);
					}
				}
			}

			return resultListOfAvailableAlarmPoints;
		}

		/// <summary>
		/// Uses the write lock because it mutates alarm point metadata. Only server admins pass,
		/// and even they change only points their rights table lets them view. Each item is set on
		/// every such point before the change is distributed, with null standing for the
		/// removed-keys list.
		/// </summary>
		internal void SetMetadata(ServerCredentials credentials, PathDefinition where, IList<MetadataItem> metadata)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				ConnectedPrincipal principal = this.PrepareConnectedPrincipal(credentials);

				if (metadata == null)
					throw new ArgumentNullException("metadata");

				AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Set metadata; Credentials: {0}", credentials.Name);

				m_ConfigurationLock.EnterWriteLock();
				try
				{
					AlarmServerConnectedPrincipalState state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration);

					if (state.IsServerAdmin)
					{
						IList<AlarmPoint> alarmPoints = GetAvailableAlarmPoints_ReqConfReadLock(state, where);

						foreach (AlarmPoint ap in alarmPoints)
						{
							// set metadata
							foreach (MetadataItem mi in metadata)
							{
								ap.Metadata.Set(mi);
							}
						}

						this.m_ConnectedPrincipalStates.DistributeMetadataChangesToOtherClients_ReqReadConfLock(m_Configuration, alarmPoints, metadata, null);
					}
					else
						throw new UnauthorizedAccessException("Only server admin can change metadata.");
				}
				finally { this.m_ConfigurationLock.ExitWriteLock(); }
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Session overload: looks up stored credentials and delegates.
		/// </summary>
		internal void RemoveMetadata(string sessionId, PathDefinition where, IList<string> keys)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				ServerCredentials cps = m_Clients.GetCredentials(sessionId);
				RemoveMetadata(cps, where, keys);
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// Same locking and admin rule as SetMetadata; the given keys are removed from every
		/// viewable point under the path and distributed with null in place of the set items.
		/// </summary>
		internal void RemoveMetadata(ServerCredentials credentials, PathDefinition where, IList<string> keys)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				ConnectedPrincipal principal = this.PrepareConnectedPrincipal(credentials);

				if (keys == null)
					throw new ArgumentNullException("keys");

				AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Remove metadata; Credentials: {0}", credentials.Name);

				m_ConfigurationLock.EnterWriteLock();
				try
				{
					AlarmServerConnectedPrincipalState state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration);

					if (state.IsServerAdmin)
					{
						IList<AlarmPoint> alarmPoints = GetAvailableAlarmPoints_ReqConfReadLock(state, where);

						foreach (AlarmPoint ap in alarmPoints)
						{
							foreach (string s in keys)
							{
								ap.Metadata.Remove(s);
							}
						}

						this.m_ConnectedPrincipalStates.DistributeMetadataChangesToOtherClients_ReqReadConfLock(m_Configuration, alarmPoints, null, keys);
					}
					else
						throw new UnauthorizedAccessException("Only server admin can change metadata.");
				}
				finally { this.m_ConfigurationLock.ExitWriteLock(); }
			}
			finally { m_RequestCounter.LeavingRequest(); };
		}

		/// <summary>
		/// The session id doubles as the token, passed by ref from a local copy, so any token the
		/// tracker returns is not handed back to the caller.
		/// </summary>
		internal IList<MetadataChangeItem> GetChangedMetadata(string sessionId, out bool notFinishedYet)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				ServerCredentials cps = m_Clients.GetCredentials(sessionId);
				return GetChangedMetadata(cps, ref sessionId, out notFinishedYet);
			}
			finally { m_RequestCounter.LeavingRequest(); }
		}

		/// <summary>
		/// Same paging scheme as GetChangedStates, applied to metadata. The snapshot lambda
		/// enqueues one change item per metadata entry of each alarm point the principal may view.
		/// </summary>
		internal IList<MetadataChangeItem> GetChangedMetadata(ServerCredentials credentials, ref string dataIdToken, out bool notFinishedYet)
		{
			m_RequestCounter.EnteringRequest();
			try
			{
				var principal = this.PrepareConnectedPrincipal(credentials);

				AlarmsTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Get changed metadata states; Credentials: {0}", credentials.Name);
				notFinishedYet = false;

				this.m_ConfigurationLock.EnterReadLock();
				try
				{
					var state = this.m_ConnectedPrincipalStates.EnsurePrincipalState_ReqConfLock(principal, this.m_Configuration);
					return state.ChangedMetadataTracker.GetRecords(100, ref dataIdToken, out notFinishedYet, queue =>
					{
						foreach (AlarmPoint ap in this.m_Configuration.AlarmPoints.GetAllAlarmPoints())
						{
							if (state.RightsTable.PermissionGranted(ap, AlarmPointPermissionItem.ViewAlarmItem))
							{
								foreach (MetadataItem metadataItem in ap.Metadata.MetadataList)
								{
									queue.Enqueue(new MetadataChangeItem(ap.Id, metadataItem, false));
								}
							}
						}
					});
				}
				finally { this.m_ConfigurationLock.ExitReadLock(); }
			}
			finally { m_RequestCounter.LeavingRequest(); }
		}
	}
}
