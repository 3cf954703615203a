/*
 * Hosts the server's engine behind a WCF endpoint, an administration server and a monitoring data
 * server. The constructor checks the license and the write access of the configured folders, sets
 * the limits and read-only flag, and seeds the monitored values. Start initialises the data cache,
 * opens the servers, and starts a five-second maintenance timer. Every request method brackets its
 * work with the shared pending-request counter, checks its arguments into "code;text;" return
 * codes, and forwards to the infrastructure cache. Stop reverses this: it halts maintenance and
 * the servers, waits for pending requests to drain, then shuts the cache down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Configuration;
using RALROVO.Core.License;
using RALROVO.Core.Logging;
using RALROVO.Core.Multithreading;
using RALROVO.Core.ServerMonitor.Core;
using RALROVO.Core.ServerMonitor.Server;
using RALROVO.Core.Time;
using RALROVO.Db.Server.Engine.Administration;
using RALROVO.Db.Server.Engine.Administration.Messages;
using RALROVO.Db.Server.Infrastructure.FileBackend;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Engine
{
	/// <summary>
	///  Bussines logic for the JALMEDOR_DB Service
	/// </summary>
	public class ServerImplementation
	{
		/// <summary>
		/// Each folder path comes from the app settings and falls back to "./data" built with the
		/// platform's separator, so the three folders share one directory unless configured apart.
		/// </summary>
		internal static readonly string InfrastructureDataPath = AppSettingsGetter.GetString("InfrastructureDataPath", Path.Combine("." + Path.DirectorySeparatorChar, "data"));
		internal static readonly string LogsPath = AppSettingsGetter.GetString("LogsPath", Path.Combine("." + Path.DirectorySeparatorChar, "data"));
        internal static readonly string PermanentFilesPath = AppSettingsGetter.GetString("PermanentFilesPath", Path.Combine("." + Path.DirectorySeparatorChar, "data"));
		/// <summary>
		/// Unlike the three paths above, this one has no default folder and is not part of the
		/// write-access check run by the constructor.
		/// </summary>
		internal static readonly string IndexFilesPath = AppSettingsGetter.GetString("IndexFilesPath", null); // null means the same as PermanentFilesPath

		/// <summary>
		///   Thread-safe counter of "requests" pending
		/// </summary>
		private ServerRequestCounter m_PendingRequestCounter;


		// "HistoryAccess" is instance of WCF endpoint
		private HistoryAccess m_WcfDbServerAccess;
		// WCF server
		private ServiceHost m_WcfServer;

		/// <summary>
		/// Receives every data, variable, user and permission call forwarded by this class; it is
		/// created in the constructor, initialised in Start and shut down last in Stop.
		/// </summary>
		private InfrastructureCache m_InfrastructureCache;

		/// <summary>
		/// Records the startServers argument of Start so that Stop only closes servers that Start
		/// could have opened.
		/// </summary>
		private bool m_ServersStarted;

		/// <summary>
		/// Fires ExecuteMaintenance every five seconds; the volatile flag below lets a tick that
		/// finds a previous tick still running return at once instead of overlapping it.
		/// </summary>
		private Timer m_MaintenanceTimer;
		private volatile bool m_MaintenanceIsExecuting;

		/// <summary>
		/// Static and volatile because it is read by request threads and written by both the
		/// constructor and maintenance ticks; in the shown code it is only ever switched on after
		/// construction, never back off.
		/// </summary>
		internal static volatile bool ReadOnlyMode;

		/// <summary>
		/// Licensed variable count plus a 10% margin, set once in the constructor.
		/// </summary>
		internal static int MaxVarCount;
		internal static int MaxInstanceCount;
		internal static DateTime LicenseValidity;

		#region Monitoring

		/// <summary>
		/// Static store of the values published under the monitoring paths below; the
		/// administration call FillAllMonitoringData reads it and the save paths update the
		/// last-save time.
		/// </summary>
		internal static ValuesStore ServerMonitoringValues;
		private DataServer m_ServerMonitoringDataServer;

		/// <summary>
		/// Root under which every monitored value below is published.
		/// </summary>
		public const string ServerMonitoringPath = "/torsaRix/";
		// [Documentation/Customer] Time of last DB save (UTC) - /torsaRix/lastSave
		private const string ServerMonitoringLastSavePath = "/torsaRix/lastSave";
		// [Documentation/Customer] Time of last statistics update (UTC) - /torsaRix/lastStatsUpdate
		private const string ServerMonitoringLastStatsUpdatePath = "/torsaRix/lastStatsUpdate";
		// [Documentation/Customer] Time of server start (UTC) - /torsaRix/serverStart
		private const string ServerMonitoringServerStartPath = "/torsaRix/serverStart";
		// [Documentation/Customer] Instance name - /torsaRix/instName
		private const string ServerMonitoringInstanceName = "/torsaRix/instName";
		// [Documentation/Customer] Expiration date of license - /torsaRix/licenseExpiration
		private const string ServerMonitoringLicenseExpiration = "/torsaRix/licenseExpiration";
		// Number of variables available by license
		private const string ServerMonitoringLicensedVariableCount = "/torsaRix/licensedVariableCount";
		// [Documentation/Customer] Number of instances available by license - /torsaRix/licensedInstanceCount
		private const string ServerMonitoringLicensedInstanceCount = "/torsaRix/licensedInstanceCount";

		// [Documentation/Customer] Working set memory size - /torsaRix/memWorkingSetSize
		private const string ServerMonitoringWorkingSetMemSize = "/torsaRix/memWorkingSetSize";

		/// <summary>
		/// Earliest time the next maintenance tick refreshes monitoring and rechecks the license;
		/// it starts at DateTime.MinValue so the first tick always does.
		/// </summary>
		private DateTime m_NextServerMonitoringKick;
		#endregion

		#region Administration
		/// <summary>
		///   Server run for administration purposes.
		/// </summary>
		private AdministrationServer m_AdministrationServer;

		/// <summary>
		/// Each administration call brackets its cache call with EnteringRequest/LeavingRequest in
		/// try/finally, so Stop's wait on the counter covers it and the count is released even when
		/// the cache throws.
		/// </summary>
		internal void FillAllUsers(GetAllUsersOutputMessage outMsg)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				m_InfrastructureCache.FillAllUsers(outMsg);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}

		internal void UpdateUser(UpdateUserInputMessage inMsg, UpdateUserOutputMessage outMsg)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				m_InfrastructureCache.UpdateUser(inMsg, outMsg);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}

		internal void AddUser(AddUserInputMessage msg)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				m_InfrastructureCache.AddUser(msg);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}

		/// <summary>
		/// Reads the static monitoring store directly rather than the cache, but is still counted
		/// as a pending request.
		/// </summary>
		internal void FillAllMonitoringData(GetAllMonitoringDataOutputMessage outMsg)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				outMsg.MonitoringData = ServerMonitoringValues.GetInfo().MonitoredValues;
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}

		internal void FillAllVariables(GetAllVariablesInputMessage inMsg, GetAllVariablesOutputMessage outMsg)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				m_InfrastructureCache.FillAllVariables(inMsg, outMsg);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}

		internal void UpdateVariable(UpdateVariableInputMessage inMsg, UpdateVariableOutputMessage outMsg)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				m_InfrastructureCache.UpdateVariable(inMsg, outMsg);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}

		internal void FillAllPermissions(GetAllPermissionsInputMessage inMsg, GetAllPermissionsOutputMessage outMsg)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				m_InfrastructureCache.FillAllPermissions(inMsg, outMsg);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}

		internal void AddPermission(AddPermissionInputMessage msg)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				m_InfrastructureCache.AddPermission(msg);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}

		internal void UpdatePermission(UpdatePermissionInputMessage inMsg, UpdatePermissionOutputMessage outMsg)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				m_InfrastructureCache.UpdatePermission(inMsg, outMsg);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}

		internal void DeletePermission(DeletePermissionInputMessage inMsg, DeletePermissionOutputMessage outMsg)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				m_InfrastructureCache.DeletePermission(inMsg, outMsg);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}
		#endregion

		/// <summary>
		/// The constructor throws, leaving no usable instance, when no config file was given, when
		/// no license is found or its product ID is not one of the two accepted names, when a data
		/// folder is not writable, or when the license's update limit predates this build.
		/// </summary>
		public ServerImplementation(string instanceName, bool configFileSpecified)
		{
			if (!configFileSpecified)
				throw new ArgumentException("Config file (--configFile command-line option) must be specified.");
			#region Licensing of product
			// Compile-time information: Version
			var productAssemblyThis = GetType().Assembly;
			// Find license and perform initial check
			var licenseObject = ProductLicense.FindLicenseOnDiskAndCheckIt(Path.GetDirectoryName(productAssemblyThis.Location),null, "<DSAKeyValue><P>10ygZ68HqDiuKyz8tMIn5h3MuCNfMz9bf8snye93DXvh4Ef8bYOGpDkKrc/i9NjvSpAyUQSAATNOJGg4pHEEHwgz8itsGDlvcZpMeT1Ud3rIZSzqNyULY0RbmDfw5VzQ849PVGUqM9FmeSpLN3ISv6FXyqIhEpLo54x+UGg/daE=</P><Q>twaejfLSyG6SGs7ChHTz3rAJ4M8=</Q><G>eBlj3CBhZHk7z/4xdGW/F4BPwRjI4BUzB7ZpELXBH1IM6Y9Ib/JrvI3Pqn6l+Id3UHwk6ztMq8G7b6hPUnsw6IXy5lRniKqoItCux5/EyO0OdFWP+RlRHX/66vFcZPBLi8gT2eaALuImXjVvKcYaC7uox31QnFV72qOutrzi8cE=</G><Y>FVH5XPsaQu3fmwywQKBOsS28L76DbnrNq7lmnSq7x1biWPzdi2blwV1DW4STxR8gAiMyX9GGFEu++hp3Q+ZBhc5uUM/s6ZIeyTMSBhIxJTCxcsI+kPXca5SaWMbuKyIJdv2QncOkVpKj14o9bxsggx2fo2byQGk+7QYKzjnGrp0=</Y><J>AAAAAS0kJdVYT6xHE13nTEwQYmtmVnDpkVIYui+JlulCcDVnu2sZW0RnefcVlYpFMSSeMf9xPzZolzXya7OXNisvlqh0eDKffh1/PhrQLObPqR9dDmuAkuQtMNkNk4jxNHD4/eqVdgT//uPk9XxYYA==</J><Seed>RUxDRZY471JxsX/laHcoOSc5UWs=</Seed><PgenCounter>pQ==</PgenCounter></DSAKeyValue>");
			// These things are already checked by ProductLicense class: Signature, expiration of license, forced lock...
			//    So we are enough just check product ID and properties
			if(licenseObject==null || (licenseObject.ProductId != "JalmeDor DB" && licenseObject.ProductId != "JalmeDor DB Server")) throw new UnauthorizedAccessException("The product is not correctly licensed.");
			
			// Runs before the license features are read, so an unwritable folder stops startup
			// even with a valid license.
			InitAndCheckFileSystem();

			// The cast truncates: a licensed maxVarCount of 1000 gives 1100, one of 15 gives 16.5
			// and thus 16.
			MaxVarCount=(int)(1.1*licenseObject.GetProductFeatureAsInt32("maxVarCount"));
			MaxInstanceCount=licenseObject.GetProductFeatureAsInt32("maxInstCount");
			LicenseValidity=licenseObject.ValidityLimit;
			// A license whose update limit is earlier than the date derived from this assembly's
			// version is rejected outright, whereas an expired validity below only forces
			// read-only mode.
			if (licenseObject.UpdateLimit < ProductLicense.RetrieveDateFromAssemblyVersion(productAssemblyThis,DateTime.MinValue)) 
				throw new UnauthorizedAccessException("Your license has expired for this version of the software. You can continue to use the version you have been using until now.");
			// License is valid...
			// Let the service run forever, but let's get into "Read only" mode if license expires. This
			//  to let the software run if administrator forget to upload new version of license file.
			ReadOnlyMode=DateTime.UtcNow>LicenseValidity;
			// Expiry at construction time only logs and switches to read-only; the process keeps
			// serving reads.
			if(ReadOnlyMode)
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,"Licensing issue: license expired. Switching to the Read Only Mode.");

			// Init monitoring
			m_PendingRequestCounter=new ServerRequestCounter();
			// Monitoring server name, user and password come from settings; without a configured
			// password a fresh random GUID in 32-hex-digit form is used, so it differs on each
			// run.
			ServerMonitoringValues=new ValuesStore(AppSettingsGetter.GetString("ServerMonitoringServerName","JalmeDor DB Server"));
			m_ServerMonitoringDataServer=new DataServer(ServerMonitoringValues,AppSettingsGetter.GetString("ServerMonitoringUserName","admin"),AppSettingsGetter.GetString("ServerMonitoringPassword",Guid.NewGuid().ToString("N")));
			// MinValue makes the first maintenance tick publish monitoring values and recheck the
			// license immediately.
			m_NextServerMonitoringKick=DateTime.MinValue;
			#endregion
			// Administration server
			m_AdministrationServer=new AdministrationServer(this);

			#region Create data file system instance
			// The cache gets a file-based persistence rooted at the infrastructure folder; it is
			// not loaded here but in InitSystem, called from Start.
			m_InfrastructureCache=new InfrastructureCache(new FileInfrastructureDataPersistence(InfrastructureDataPath));

			// Set monitored values
			ServerMonitoringValues.SetValue(ServerMonitoringInstanceName,instanceName);
			// DateTime.MinValue marks that nothing has been saved since start until SaveData or
			// EnsureVariables overwrite it.
			ServerMonitoringValues.SetValue(ServerMonitoringLastSavePath,DateTime.MinValue);
			ServerMonitoringValues.SetValue(ServerMonitoringServerStartPath,DateTime.UtcNow);
			ServerMonitoringValues.SetValue(ServerMonitoringLicenseExpiration,LicenseValidity);
			ServerMonitoringValues.SetValue(ServerMonitoringLicensedVariableCount,MaxVarCount);
			ServerMonitoringValues.SetValue(ServerMonitoringLicensedInstanceCount,MaxInstanceCount);
			#endregion
		}

		/// <summary>
		/// Probes the three configured folders in turn; the first one that fails aborts the
		/// constructor with an UnauthorizedAccessException naming its setting.
		/// </summary>
		private void InitAndCheckFileSystem()
		{
			CheckDirForWriteAccess(InfrastructureDataPath,"InfrastructureDataPath");
			CheckDirForWriteAccess(LogsPath,"LogsPath");
			CheckDirForWriteAccess(PermanentFilesPath,"PermanentFilesPath");
		}

		/// <summary>
		/// Proves writability by creating a test file, writing one byte, closing it and deleting
		/// it; any failure, including a missing directory or a failed delete, is rethrown as
		/// UnauthorizedAccessException that names the setting and keeps the original as inner
		/// exception.
		/// </summary>
		private void CheckDirForWriteAccess(string path,string pathConfigName)
		{
			try
			{
				var testFile=Path.Combine(path,".___rcwdbtstfile_delete");
				using(var f=File.Create(testFile))
				{
					f.WriteByte((byte)1);
				} // gets disposed and stream closed
				File.Delete(testFile);
			}
			catch(Exception ex)
			{
				throw new UnauthorizedAccessException("Cannot write files of "+pathConfigName,ex);
			}
		}

		/// <summary>
		/// The cache is initialised first so no server can receive a request before the data is
		/// loaded. Each server start is isolated: a failure is logged and only rethrown when
		/// throwWhenStartFailure is true, otherwise the remaining servers still start. Maintenance
		/// starts even when startServers is false.
		/// </summary>
		public void Start(bool startServers,bool throwWhenStartFailure)
		{
			// Init database
			int varCountOnInit;
			InitSystem(out varCountOnInit);
			// Set before the servers are tried, so Stop will attempt to close them even if one
			// failed to start.
			m_ServersStarted=startServers;

			if(startServers)
			{
				try
				{
					// Start ASG monitoring
					m_ServerMonitoringDataServer.Start();
				}
				catch(Exception ex)
				{
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,"Cannot start server monitoring: "+ex.ToString());
					if(throwWhenStartFailure)
						throw;
				}

				try
				{
					// Start Administration server
					m_AdministrationServer.Start();
				}
				catch(Exception ex)
				{
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,"Cannot start administration: "+ex.ToString());
					if(throwWhenStartFailure)
						throw;
				}

				try
				{ 
					// WCF service host requires us to create endpoint classes and also specify base addresses
					m_WcfDbServerAccess=new HistoryAccess(this);
					// The host is given the already-built endpoint instance, so every WCF call is
					// served by this one HistoryAccess object bound to this engine.
					m_WcfServer=new ServiceHost(m_WcfDbServerAccess);
					m_WcfServer.Open();
				}
				catch(Exception ex)
				{
					// Catch all level 0 exception. We are not able to run any progress.
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical,0,"Exception during initialization. Exception: {0}.",ex.ToString());
					if(throwWhenStartFailure)
						throw;
				}
			}

			// Start maintenance thread
			try
			{
				// Creates the maintenance timer; see StartMaintenanceExecution for its first delay
				// and period.
				StartMaintenanceExecution();
			}
			catch(Exception ex)
			{
				// Catch all level 0 exception. We are not able to run any progress.
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical,0,"Exception during initialization. Exception: {0}.",ex.ToString());
				if(throwWhenStartFailure)
					throw;
			}
		}

		/// <summary>
		/// Used by each monitoring refresh in ExecuteMaintenance; a result above MaxInstanceCount
		/// puts the server into read-only mode.
		/// </summary>
		private int GetInstalledInstanceCount()
		{
			// Every Windows service whose name starts with "TorsaRix_" counts as an installed
			// instance, whether it is running or not. The comparison is case-sensitive.
			return ServiceController.GetServices().Where(s => s.ServiceName.StartsWith("TorsaRix_")).Count();
		}

		// Database instance is initialized
		private void InitSystem(out int varCountOnInit)
		{
			// The variable count reported by the cache is passed back to Start.
			m_InfrastructureCache.Init(out varCountOnInit);
		}

		/// <summary>
		/// The order matters: maintenance stops first so no tick touches the cache during shutdown,
		/// then the servers close so no new requests arrive, then pending requests drain, and only
		/// then is the cache shut down. Each step logs its own failure and the sequence continues.
		/// </summary>
		public void Stop()
		{
			try
			{
				StopMaintenanceExecution();
			}
			catch(Exception ex)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,"Cannot stop Maintenance: "+ex.ToString());
			}

			if(m_ServersStarted)
			{
				// Close WCF host
				try
				{
					if(m_WcfServer!=null)
						m_WcfServer.Close();
				}
				catch(Exception ex)
				{
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Cannot stop JalmeDor DB: "+ex.ToString());
				}
				// Close online data monitoring
				try
				{
					if(m_ServerMonitoringDataServer!=null)
						m_ServerMonitoringDataServer.Stop();
				}
				catch(Exception ex)
				{
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,"Cannot stop server monitoring: "+ex.ToString());
				}
				// Close administration server
				try
				{
					if(m_AdministrationServer!=null)
					  m_AdministrationServer.Stop();
				}
				catch(Exception ex)
				{
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,"Cannot stop administration: "+ex.ToString());
				}
			}

			// Wait till all work is done
			Thread.Sleep(500);
			// Blocks until every request that called EnteringRequest has called LeavingRequest, so
			// the cache shutdown below does not run under an active request.
			m_PendingRequestCounter.Wait();

			try
			{
				m_InfrastructureCache.Shutdown();
			}
			catch(Exception ex)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,"Cannot stop instrastructure: "+ex.ToString());
			}
		}

		/// <summary>
		/// Returns the number of records accepted, or 0 when in read-only mode, when the
		/// distribution queue cannot take records.Count more, when any record is rejected, or on
		/// any exception. Records are changed in place while being checked, so records before a
		/// rejected one are already normalised when the call returns 0.
		/// </summary>
		internal int SaveData(Credentials credentials, List<ValueRecord> records)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				if(ReadOnlyMode)
				{
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,"trying to SaveData in read only mode. Ignoring...");
					return 0;
				}
				// Start time for the duration written to the verbose trace after a successful
				// save.
				DateTime timestamp=DateTime.UtcNow;
				string rc=null;
				
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose,0,string.Format("Entering SaveData [{0}]",credentials.Name!=null?credentials.Name:"<null>"));
				// Check distribution queue capacity
				if(!m_InfrastructureCache.CanAcceptRecords(records.Count))
				{
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "Distribution queue is full !");
					// Delays the rejecting answer by half a second, which slows a client that
					// retries at once into a full queue.
					Thread.Sleep(500);
					return 0;
				}

				#region Fix data first
				// Some more work has to be done here:
				// 1) we must remove duplicate keys - if we accepted them, we would not be able to
				//    aggregate the records correctly
				// 2) check for "_user" key presence, then remove it,
				//    and if it contains different value than the user name specified in credentials=>return error
				// 3) check for NULL keys
				// Then we can forward data to all other threads
				var firstRecord=true;
				bool extraKeys=false;
				foreach(var rec in records)
				{
					// Duplicates are removed first so the later null-key check and "_user" lookup
					// work on a key list with unique keys.
					rec.Keys=KeyValuePair.RemoveDuplicateKeys(rec.Keys, out extraKeys);
					// If any timestamp is not in UTC, convert it
					rec.UtcTimeStamp=NormalizeTime(rec.UtcTimeStamp);
					// A GoodThrough earlier than the timestamp is raised to it, so each record
					// covers at least its own instant: timestamp 10:00 with GoodThrough 09:00
					// becomes 10:00 to 10:00.
					rec.GoodThrough=NormalizeTime(rec.GoodThrough);
					if(rec.GoodThrough<rec.UtcTimeStamp)
						rec.GoodThrough=rec.UtcTimeStamp;
					// Fix variable's types
					if(rec.HistoryValueType==HistoryValueType.String && rec.StringValue==null)
						rec.StringValue=string.Empty;

					// Null keys reject the whole request with code 301; the offending keys are
					// traced one per line.
					if(!KeyValuePair.CheckKeys(rec.Keys,true))
					{
						rc="301;NULL parameter;";
						RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Warning,0,"Bad data null key:");
						if(rec.Keys!=null)
							foreach(var k in rec.Keys)
								RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Warning,0,"   - {0}:{1}",k.Key,k.Value);
						break; // stop iteration
					}

					string user;
					// A "_user" key is always stripped from the stored keys; when its value
					// differs from the caller's name the whole request is rejected with code 115.
					var userIndex=KeyValuePair.FindIndex(rec.Keys,"_user",out user);
					if(userIndex>=0)
					{
						rec.Keys=KeyValuePair.RemoveAt(rec.Keys,userIndex);
						if(user!=credentials.Name)
						{
							rc="115;Data owner mismatch;";
							RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Warning,0,"Data owner mismatch: {0} x {1}",credentials.Name,user);
							break; // stop iteration
						}
					}
					if(firstRecord)
						firstRecord=false;

					// Must be the last check, because it's the slowest one
					if(rec.UtcTimeStamp<=ValueRecord.MinDateTime || rec.UtcTimeStamp>=ValueRecord.MaxDateTime)
					{
						string ck;
						rec.CreateCacheKey(credentials.Name,out ck);
						rc=rec.ComputedCacheKey;
						break;
					}
				}
				#endregion

				// If no error...
				if(rc==null)
				{
					// ...Forward data processing to other classes
					m_InfrastructureCache.SaveData(credentials,records);

					// Save stats
					var totalTime=DateTime.UtcNow;
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose,0,"Values saved: {0}. Duration: {1}s\r\n",records.Count,(totalTime-timestamp).TotalSeconds);

					// Save stats
					ServerMonitoringValues.SetValue(ServerMonitoringLastSavePath,totalTime);

					return records.Count; // Everything ok
				}

				// Store error to traces
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Warning,0,"Somebody wants to save bad data: {0}",rc);

				// There is an error: need to stop saving
				return 0;
			}
			catch(Exception ex)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical,0,"Exception on save data: {0}",ex);
				return 0;
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}

		/// <summary>
		/// Returns the cache's code unchanged; only the exact string "0;OK;" counts as success and
		/// updates the last-save time. Read-only mode answers 113 without touching the cache, and
		/// any exception answers 300.
		/// </summary>
		internal EnsureVariablesResult EnsureVariables(Credentials credentials, List<VariableDescription> variables)
		{
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				if(ReadOnlyMode)
				{
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,string.Format("trying to ensure variables in read only mode. Ignoring..."));
					return new EnsureVariablesResult { ReturnCode="113;Read only mode;" };
				}
				DateTime timestamp=DateTime.UtcNow;

				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose,0,string.Format("Entering EnsureVariables [{0}]",credentials.Name!=null?credentials.Name:"<null>"));
				// Forward data processing to other classes
				var rc=m_InfrastructureCache.EnsureVariables(credentials,variables);

				if(rc=="0;OK;")
				{
					// Save stats
					var totalTime=DateTime.UtcNow;
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose,0,"Variables ensured: {0}. Duration: {1}s\r\n",variables.Count,(totalTime-timestamp).TotalSeconds);
					// Save stats
					ServerMonitoringValues.SetValue(ServerMonitoringLastSavePath,totalTime);
				}
				else
					RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,"Ensuring variables failed.\r\n");

				return new EnsureVariablesResult { ReturnCode=rc };
			}
			catch(Exception ex)
			{
				// Store error to traces
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Critical,0,"Exception on save data: {0}",ex);
				return new EnsureVariablesResult { ReturnCode="300;Bad parameter;" };
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
			}
		}

		/// <summary>
		/// Local times are converted to UTC, while Unspecified times are treated as already UTC and
		/// only relabelled: 10:00 Unspecified becomes 10:00 UTC, not shifted by the server's
		/// offset. Any other Kind is returned unchanged.
		/// </summary>
		private static DateTime NormalizeTime(DateTime dateTime)
		{
			switch(dateTime.Kind)
			{
				case DateTimeKind.Utc:
					return dateTime;
				case DateTimeKind.Local:
					return dateTime.ToUniversalTime();
				case DateTimeKind.Unspecified:
					return DateTime.SpecifyKind(dateTime,DateTimeKind.Utc);
			}
			return dateTime;
		}

		/// <summary>
		/// Any exception from the cache counts as failed credentials; the call duration is traced
		/// whether it succeeds or not.
		/// </summary>
		internal bool CheckCredentials(Credentials credentials)
		{
			var startTime=DateTime.UtcNow;
			m_PendingRequestCounter.EnteringRequest();

			try
			{
				return m_InfrastructureCache.CheckCredentials(credentials);
			}
			catch
			{
				return false;
			}
			finally 
			{
				m_PendingRequestCounter.LeavingRequest();
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Check credentials call duration: {0}s",(DateTime.UtcNow-startTime).TotalSeconds);
			}
		}

		/// <summary>
		/// A count of zero or less returns an empty list with no more data, without reaching the
		/// cache; offset is passed on unchecked.
		/// </summary>
		internal List<VariableDescription> GetAllVariables(Credentials credentials, int offset, int count, out bool moreDataAvailable)
		{
			var startTime=DateTime.UtcNow;
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				if(count<=0)
				{
					moreDataAvailable=false;
					return new List<VariableDescription>();
				}

				// This function has not any common "getter" part => Access type is checked there
				return m_InfrastructureCache.GetAllVariables(AccessType.Read,credentials,offset,count,out moreDataAvailable);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "GetAllVariables call duration: {0}s",(DateTime.UtcNow-startTime).TotalSeconds);
			}
		}

		/// <summary>
		/// A null or empty key list, or any key set failing the check, gives 301 with nextOffset
		/// -1; a negative count gives 302. A count of zero is passed to the cache. Exceptions from
		/// the cache are not caught here.
		/// </summary>
		public List<VariableDescription> GetVariables(Credentials credentials, List<KeyValuePair[]> variableKeys, int offset, int count, out int nextOffset, out string returnCode)
		{
			var startTime=DateTime.UtcNow;
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				if(!CheckVariableKeys(variableKeys,false))
				{
					nextOffset=-1;
					returnCode="301;NULL parameter;";
					return new List<VariableDescription>();
				}
				if(count<0)
				{
					nextOffset=-1;
					returnCode="302;Negative parameter;";
					return new List<VariableDescription>();
				}

				returnCode="0;OK;";
				// This function has not any common "getter" part => Access type is checked there
				return m_InfrastructureCache.GetVariables(AccessType.Read,credentials,variableKeys,offset,count,out nextOffset);
			}
			finally 
			{
				m_PendingRequestCounter.LeavingRequest();
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "GetVariables call duration: {0}s",(DateTime.UtcNow-startTime).TotalSeconds);
			}
		}

		/// <summary>
		/// Blocks the calling thread on the asynchronous version and copies its offset and code
		/// into the out parameters.
		/// </summary>
		internal List<VariableStatistics> GetVariableStats(Credentials credentials, List<KeyValuePair[]> variableKeys, int offset, int count, out int nextOffset, out string returnCode)
		{
			// Emulate synchronous function. I implemented asynchronous implementation now only...
			var result=GetVariableStatsAsync( credentials, variableKeys, offset, count ).Result;
			nextOffset=result.NextOffset;
			returnCode=result.ReturnCode;
			return result.Data;
		}

		internal async Task<GetVariableStatsAsyncResult> GetVariableStatsAsync( Credentials credentials, List<KeyValuePair[]> variableKeys, int offset, int count )
		{
			var startTime=DateTime.UtcNow;
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				// Defaults are preset so every early return carries nextOffset -1 and a code other
				// than OK.
				var result=new GetVariableStatsAsyncResult { NextOffset=-1, ReturnCode="100;Unknown error;" };

				if( !CheckVariableKeys( variableKeys,false ) )
				{
					result.ReturnCode="301;NULL parameter;";
					result.Data=new List<VariableStatistics>( );
					return result;
				}
				if( count<0 )
				{
					result.ReturnCode="302;Negative parameter;";
					result.Data=new List<VariableStatistics>( );
					return result;
				}

				// This function has not any common "getter" part => Access type is checked there
				return await m_InfrastructureCache.GetVariableStatsAsync(AccessType.Read,credentials,variableKeys,offset,count);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "GetVariableStats call duration: {0}s",(DateTime.UtcNow-startTime).TotalSeconds);
			}
		}

		/// <summary>
		/// Synchronous wrapper that passes a null admin variable ID, so the variable keys are
		/// always validated.
		/// </summary>
		internal List<MultipleValueRecord> GetData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, 
			int variableOffset, int variableCount, out int nextVariableOffset, int valueOffset, int valueCount, out int nextValueOffset, out string returnCode)
		{
			// Emulate synchronous function. I implemented asynchronous implementation now only...
			GetDataAsyncResult result=GetDataAsync(credentials,null,variableKeys,utcFrom,utcTo,variableOffset,variableCount,valueOffset,valueCount).Result;
			nextVariableOffset=result.NextVariableOffset;
			nextValueOffset=result.NextValueOffset;
			returnCode=result.ReturnCode;
			return result.Data;
		}

		/// <summary>
		/// A non-null adminVarId skips the key check and is handed to the cache along with the
		/// keys. Checks run in order: keys (301), any negative count or offset (302), a zero value
		/// or variable count (303). Cache exceptions become code 100 followed by the exception
		/// text.
		/// </summary>
		internal async Task<GetDataAsyncResult> GetDataAsync(Credentials credentials, string adminVarId, List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount)
		{
			var startTime=DateTime.UtcNow;
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				var result=new GetDataAsyncResult { NextValueOffset=-1, NextVariableOffset=-1, ReturnCode="100;Unknown error;" };

				if(adminVarId==null && !CheckVariableKeys(variableKeys,false))
				{
					result.ReturnCode="301;NULL parameter;";
					return result;
				}
				if(variableCount<0 || valueCount<0 || valueOffset<0 || variableOffset<0)
				{
					result.ReturnCode="302;Negative parameter;";
					result.Data=new List<MultipleValueRecord>();
					return result;
				}
				if(valueCount==0 || variableCount==0)
				{
					result.ReturnCode="303;Zero parameter;";
					result.Data=new List<MultipleValueRecord>();
					return result;
				}
				// If timestamps are passed in local time, convert them to UTC
				utcFrom=NormalizeTime(utcFrom);
				// Both bounds are normalised before the call, so an Unspecified range is read as
				// UTC.
				utcTo=NormalizeTime(utcTo);

				try
				{
					// This function has not any common "getter" part => Access type is checked there
					return await m_InfrastructureCache.GetDataAsync(credentials,adminVarId,variableKeys,utcFrom,utcTo,variableOffset,variableCount,valueOffset,valueCount);
				}
				catch(Exception ex)
				{
					result.NextValueOffset=-1;
					result.NextVariableOffset=-1;
					result.Data=new List<MultipleValueRecord>();
					result.ReturnCode="100;Unknown error;"+ex.ToString();
					return result;
				}
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "GetData call duration: {0}s",(DateTime.UtcNow-startTime).TotalSeconds);
			}
		}

		/// <summary>
		/// returnCode starts as OK and stays so unless a check or exception changes it. A from
		/// later than to throws into the catch below, giving -1 and code 100 with the exception
		/// text; invalid keys without an admin ID give -1 and code 300.
		/// </summary>
		internal int DeleteData(Credentials credentials, string adminVarId, List<KeyValuePair[]> variableKeys, DateTime from, DateTime to, out string returnCode)
		{
			returnCode="0;OK;";
			var startTime=DateTime.UtcNow;
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				if(from>to)
					throw new ArgumentException("from > to");

				if(adminVarId==null && !CheckVariableKeys(variableKeys,false))
				{
					returnCode="300;Bad parameter;";
					return -1;
				}

				// This function has not any common "getter" part => Access type is checked there
				return m_InfrastructureCache.DeleteData(credentials,adminVarId,variableKeys,from,to);
			}
			catch(Exception ex)
			{
				returnCode="100;Unknown error;"+ex.ToString();
				return -1;
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "DeleteData call duration: {0}s",(DateTime.UtcNow-startTime).TotalSeconds);
			}
		}

		/// <summary>
		/// Same contract as DeleteData without the time range: -1 with code 300 for bad keys when
		/// no admin ID is given, -1 with code 100 on any exception, otherwise the cache's result.
		/// </summary>
		internal int DeleteVariables(Credentials credentials, string adminVarId, List<KeyValuePair[]> variableKeys, out string returnCode)
		{
			returnCode="0;OK;";
			var startTime=DateTime.UtcNow;
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				if(adminVarId==null && !CheckVariableKeys(variableKeys,false))
				{
					returnCode="300;Bad parameter;";
					return -1;
				}

				// This function has not any common "getter" part => Access type is checked there
				return m_InfrastructureCache.DeleteVariables(credentials,adminVarId,variableKeys);
			}
			catch(Exception ex)
			{
				returnCode="100;Unknown error;"+ex.ToString();
				return -1;
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose,0,"DeleteVariables call duration: {0}s",(DateTime.UtcNow-startTime).TotalSeconds);
			}
		}

		/// <summary>
		/// Counted and timed like a request; exceptions from the cache propagate to the caller.
		/// </summary>
		[Obsolete("Udelat obecneji tak, ze pocitame s tim, ze backend muze byt cokoliv. Takze neco na zpusob obecneho \"ioctl\"")]
		internal void ForcePermFilesMerge(string[] permFileNames)
		{
			var startTime=DateTime.UtcNow;
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				m_InfrastructureCache.ForcePermFilesMerge(permFileNames);
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "ForcePermFilesMerge call duration: {0}s",(DateTime.UtcNow-startTime).TotalSeconds);
			}
		}

		/// <summary>
		/// Synchronous wrapper that passes a null admin variable ID and blocks on the asynchronous
		/// version.
		/// </summary>
		internal List<MultipleValueRecord> GetParticularData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime? referenceTime,
			ParticularDataSpecification dataSpecification,
			int variableOffset, int variableCount, out int nextVariableOffset, out string returnCode)
		{
			// Emulate synchronous function. I implemented asynchronous implementation now only...
			var result=GetParticularDataAsync(credentials,null,variableKeys,referenceTime,dataSpecification,variableOffset,variableCount).Result;
			nextVariableOffset=result.NextVariableOffset;
			returnCode=result.ReturnCode;
			return result.Data;
		}

		/// <summary>
		/// Validation mirrors GetDataAsync: keys only when adminVarId is null (301), negatives
		/// (302), zero count (303). A null referenceTime is passed on as null; a given one is
		/// normalised to UTC first.
		/// </summary>
		internal async Task<GetParticularDataAsyncResult> GetParticularDataAsync(Credentials credentials, string adminVarId, List<KeyValuePair[]> variableKeys, DateTime? referenceTime,
			ParticularDataSpecification dataSpecification,
			int variableOffset, int variableCount)
		{
			var startTime=DateTime.UtcNow;
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				var result=new GetParticularDataAsyncResult { NextVariableOffset=-1, ReturnCode="100;Unknown error;" };

				if(adminVarId==null && !CheckVariableKeys(variableKeys,false))
				{
					result.ReturnCode="301;NULL parameter;";
					result.Data=new List<MultipleValueRecord>();
					return result;
				}
				if(variableCount<0 || variableOffset<0)
				{
					result.ReturnCode="302;Negative parameter;";
					result.Data=new List<MultipleValueRecord>();
					return result;
				}
				if(variableCount==0)
				{
					result.ReturnCode="303;Zero parameter;";
					result.Data=new List<MultipleValueRecord>();
					return result;
				}
				// If timestamps are passed in local time, convert them to UTC
				if(referenceTime.HasValue)
					referenceTime=NormalizeTime(referenceTime.Value);

				try
				{
					// This function has not any common "getter" part => Access type is checked there
					return await m_InfrastructureCache.GetParticularDataAsync(credentials,adminVarId,variableKeys,referenceTime,dataSpecification,variableOffset,variableCount);
				}
				catch(Exception ex)
				{
					result.NextVariableOffset=-1;
					result.ReturnCode="100;Unknown error;"+ex.ToString();
					result.Data=new List<MultipleValueRecord>();
					return result;
				}
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "GetParticularData call duration: {0}s",(DateTime.UtcNow-startTime).TotalSeconds);
			}
		}

		/// <summary>
		/// A null or empty input returns null with fail false, meaning no pattern. The first entry
		/// that DurationHelper cannot parse sets fail and returns null, so ["PT1H", "x"] yields
		/// fail true and no partial array.
		/// </summary>
		private static Duration[] ConvertIsoDurationPattern(string[] durations, out bool fail)
		{
			fail=false;

			if(durations!=null && durations.Length>0)
			{
				var rc=new List<Duration>(durations.Length);
				foreach(var duration in durations)
				{
					try
					{
						var d=DurationHelper.CreateFrom(duration);
						rc.Add(d);
					}
					catch
					{
						fail=true;
						return null;
					}
				}

				return rc.ToArray();
			}
			return null;
		}

		internal List<VariableAggregate> GetTransformedData(Credentials credentials, AggregationRequest request,
			List<KeyValuePair[]> variableKeys, int variableOffset, int variableCount, out int nextVariableOffset,
			int intervalOffset, int intervalCount, out int nextIntervalOffset, out string returnCode)
		{
			// Emulate synchronous API by calling asynchronous API
			var result=GetTransformedDataAsync(credentials,request,variableKeys,variableOffset,variableCount,intervalOffset,intervalCount).Result;
			nextVariableOffset=result.NextVariableOffset;
			nextIntervalOffset=result.NextIntervalOffset;
			returnCode=result.ReturnCode;
			return result.Data;

		}

		/// <summary>
		/// Checks run in order: no aggregation types (303), an unparsable duration pattern (117),
		/// bad keys (301), any negative offset or count (302), a zero count (303), an unknown named
		/// time zone (118). Unlike GetDataAsync there is no admin ID, so keys are always checked.
		/// </summary>
		internal async Task<GetTransformedDataAsyncResult> GetTransformedDataAsync(Credentials credentials, AggregationRequest request,
			List<KeyValuePair[]> variableKeys, int variableOffset, int variableCount, int intervalOffset, int intervalCount)
		{
			var startTime=DateTime.UtcNow;
			m_PendingRequestCounter.EnteringRequest();
			try
			{
				var result=new GetTransformedDataAsyncResult { NextVariableOffset=-1, ReturnCode="100;Unknown error;" };

				if(request.Types==null || request.Types.Length==0)
				{
					result.ReturnCode="303;Zero parameter;";
					result.Data=new List<VariableAggregate>();
					return result;
				}

				bool fail;
				var pattern=ConvertIsoDurationPattern(request.IsoPattern,out fail);
				if(fail)
				{
					result.ReturnCode="117;Invalid duration pattern;";
					result.Data=new List<VariableAggregate>();
					return result;
				}
				if(!CheckVariableKeys(variableKeys,false))
				{
					result.ReturnCode="301;NULL parameter;";
					return result;
				}
				if(variableOffset<0 || variableCount<0 || intervalOffset<0 || intervalCount<0)
				{
					result.ReturnCode="302;Negative parameter;";
					result.Data=new List<VariableAggregate>();
					return result;
				}
				if(variableCount==0 || intervalCount==0)
				{
					result.ReturnCode="303;Zero parameter;";
					result.Data=new List<VariableAggregate>();
					return result;
				}
				if(!string.IsNullOrEmpty(request.TimeZone) && !TimeZoneHub.ZoneExists(request.TimeZone))
				{
					result.ReturnCode="118;Invalid time-zone;";
					result.Data=new List<VariableAggregate>();
					return result;
				}

				try
				{
					// An empty zone name means UTC. From and To are read as wall-clock times in
					// that zone and converted to UTC; the library throws when a value's Kind
					// conflicts with the zone, and the catch below reports that as code 100.
					var timeZone=string.IsNullOrEmpty(request.TimeZone)?TimeZoneInfo.Utc:TimeZoneHub.FindZone(request.TimeZone);
					var from=TimeZoneInfo.ConvertTimeToUtc(request.From,timeZone);
					var to=TimeZoneInfo.ConvertTimeToUtc(request.To,timeZone);

					// This function has not any common "getter" part => Access type is checked there
					return await m_InfrastructureCache.GetTransformedDataAsync(credentials,request.Types,timeZone,from,to,pattern,
						request.Interpolation,request.MaxNeighborDistance,request.DefaultValue,variableKeys,variableOffset,
						variableCount,intervalOffset,intervalCount);
				}
				catch(Exception ex)
				{
					result.NextVariableOffset=-1;
					result.Data=new List<VariableAggregate>();
					result.ReturnCode="100;Unknown error;"+ex.ToString();
					return result;
				}
			}
			finally
			{
				m_PendingRequestCounter.LeavingRequest();
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "GetTransformedData call duration: {0}s",(DateTime.UtcNow-startTime).TotalSeconds);
			}
		}

		internal int GetServerVersion()
		{
			// A fixed value with no dependence on configuration or license.
			return 2;
		}

		/// <summary>
		/// A null or empty list is invalid, and so is the list when any one key set fails the
		/// check; the loop stops at the first failing set.
		/// </summary>
		private static bool CheckVariableKeys(List<KeyValuePair[]> variablesKey, bool reservedKeysAreInvalid)
		{
			bool bad=false;
			// Common code for ".GetVariables" and ".GetData"
			if(variablesKey!=null && variablesKey.Count>0)
			{
				for(int i=0;i<variablesKey.Count;i++)
					if(!KeyValuePair.CheckKeys(variablesKey[i],reservedKeysAreInvalid))
					{
						bad=true;
						break;
					}
			}
			else
				bad=true;
			return !bad;
		}

		internal void WaitForQueues()
		{
			// Not counted as a request, so Stop does not wait for it.
			m_InfrastructureCache.WaitForQueues();
		}

		private void StartMaintenanceExecution()
		{
			m_MaintenanceIsExecuting=false;
			// First tick after five seconds, then every five seconds; the flag is cleared first so
			// the first tick is never skipped.
			m_MaintenanceTimer=new Timer(ExecuteMaintenance,null,5000,5000);
		}

		private void StopMaintenanceExecution()
		{
			using(var waitHandle=new AutoResetEvent(false))
			{
				// Dispose with a wait handle signals once any running callback has finished, so
				// Stop does not proceed while maintenance is still using the cache.
				m_MaintenanceTimer.Dispose(waitHandle);
				waitHandle.WaitOne();
			}
		}

		private void ExecuteMaintenance(object state)
		{
			// Locking makes the test and set of the flag atomic, so two timer threads cannot both
			// start a pass; a tick that finds one running simply returns.
			lock(m_MaintenanceTimer)
			{
				if(m_MaintenanceIsExecuting)
					return;
				m_MaintenanceIsExecuting=true;
			}
			try
			{
				var now=DateTime.UtcNow;

				#region Server monitoring and license
				if(now>=m_NextServerMonitoringKick)
				{
					// The monitoring refresh and license recheck run at most every 30 seconds, on
					// every sixth five-second tick, while the cache kick below runs on every tick.
					m_NextServerMonitoringKick=now.Add(TimeSpan.FromSeconds(30.0));
					ServerMonitoringValues.SetValue(ServerMonitoringLastStatsUpdatePath,now);
					ServerMonitoringValues.SetValue(ServerMonitoringWorkingSetMemSize,Environment.WorkingSet);

					// Either condition forces read-only mode: for example a license for 2
					// instances with three matching Windows services installed, or a validity date
					// now passed; nothing shown switches it back.
					if(GetInstalledInstanceCount()>MaxInstanceCount || now>LicenseValidity)
					{
						// Too many installed instances: switch to the read only mode
						ReadOnlyMode=true;
						RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,"Licensing issue: too many instances detected or license expired - switching to the Read Only Mode");
					}
				}
				#endregion

				// Runs on every tick; an exception here or above is logged and the next tick tries
				// again.
				m_InfrastructureCache.MaintenanceKick(now);
			}
			catch(Exception ex)
			{
				RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error,0,"Error in maintenance thread: {0}",ex.ToString());
			}
			finally
			{
				// Cleared in finally so an exception in one pass does not block all later passes.
				m_MaintenanceIsExecuting=false;
			}
		}
	}
}
