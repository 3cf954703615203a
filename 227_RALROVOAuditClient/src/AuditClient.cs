/*
 * Buffers audit records in a bounded in-memory queue and delivers them in the background, either
 * to the audit server through its REST methods or, when the server is not ready, into a
 * SQLite-backed queue database that is later drained back to the server. A one-second timer drives
 * DoBackgroundWork, which in fixed order refreshes the cached server status by pinging, publishes
 * record counts as statistics, moves stored records to the server with "synchronize", and then
 * sends or saves in-memory batches with "add". The cached AuditServerStatus and a ready event are
 * shared with the history calls, which can block until a ping reports the server ready. Retry
 * timing lives in nullable UTC timestamps checked on each tick, and a queue database failure
 * pauses all database access for a fixed delay.
 */
using RALROVO.Audit.Shared;
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Audit.Client
{
	/// <summary>
	/// Records are accepted synchronously by AddRecord and delivered only by the timer-driven
	/// background worker, so callers never wait on the network when adding records.
	/// </summary>
	public class AuditClient : ClientBase, IAuditClient
	{
		#region Nested Classes

		public class NullAuditClient : IAuditClient
		{
			public bool IsImplemented() => false;
			public bool IsReady() => true;
			public void AddRecord(AuditRecord record) { }
			public void AddRecords(List<AuditRecord> records) { }
			public async Task<AuditMethodClientResult<GetAuditHistoryOutput>> GetHistoryAsync(GetAuditHistoryInput input, CancellationToken cancellationToken) =>
				await Task.FromResult(new AuditMethodClientResult<GetAuditHistoryOutput>(RemoteMethodResultSource.Client, AuditResultCode.Disabled, "Audit is disabled"));
			public async Task<AuditMethodClientResult<GetAuditHistoryFlatOutput>> GetHistoryFlatAsync(GetAuditHistoryInput input, CancellationToken cancellationToken) =>
				await Task.FromResult(new AuditMethodClientResult<GetAuditHistoryFlatOutput>(RemoteMethodResultSource.Client, AuditResultCode.Disabled, "Audit is disabled"));

			public void Dispose() { }
		}

		/// <summary>
		/// Snapshot of one ping outcome; UpdateAuditServerStatus builds a new instance each time
		/// and swaps the whole object in under m_CurrentAuditServerStatusLock.
		/// </summary>
		private class AuditServerStatus
		{
			public bool IsConnected = false;
			public bool IsReady = false;
			public string ErrorMessageShort = null;
			public string ErrorMessageFull = null;
			public PingOutput PingOutput = null;
			/// <summary>
			/// UTC time before which the cached status is reused instead of pinging again; set to
			/// now plus m_MinPingIntervalInSec after each ping.
			/// </summary>
			public DateTime NextUpdateAuditServerStatusAfter;
		}

		/// <summary>
		/// Thread-safe FIFO with a fixed capacity: when full, Enqueue drops the incoming item and
		/// counts it as discarded instead of growing.
		/// </summary>
		private class LimitedQueue<T>
		{
			private int m_Limit;
			private int m_Discarded;
			/// <summary>
			/// Mirrors m_Queue.Count and is volatile so Count can be read without taking m_Lock, as
			/// the background worker does.
			/// </summary>
			private volatile int m_Count;
			private object m_Lock = new object();
			private Queue<T> m_Queue = new Queue<T>();

			public int Count => m_Count;

			public LimitedQueue(int limit)
			{
				m_Limit = limit;
				m_Count = 0;
			}

			/// <summary>
			/// Returns the number of items dropped since the last clear; passing true resets the
			/// counter atomically with the read.
			/// </summary>
			public int GetDiscardedCount(bool clear)
			{
				lock (m_Lock)
				{
					int retValue = m_Discarded;

					if (clear)
						m_Discarded = 0;

					return retValue;
				}
			}

			public void Enqueue(T obj)
			{
				lock (m_Lock)
				{
					// With a limit of 10000, the 10001st item arriving while nothing has been
					// dequeued is not stored; only m_Discarded grows.
					if (m_Queue.Count < m_Limit)
					{
						m_Queue.Enqueue(obj);
						m_Count++;
					}
					else
					{
						m_Discarded++;
					}
				}
			}

			public bool TryDequeue(out T obj)
			{
				lock (m_Lock)
				{
					// Returns false with default(T) on an empty queue rather than throwing, so
					// callers can loop until it fails.
					if (m_Count > 0)
					{
						obj = m_Queue.Dequeue();
						m_Count--;
						return true;
					}

					obj = default(T);
					return false;
				}
			}
		}

		#endregion

		#region Constants

		private const string m_Stats_RecordsInMemory = "clientAudit/core/recordsInMemory";
		private const string m_Stats_RecordsInQueueDB = "clientAudit/core/recordsInQueueDB";

		/// <summary>
		/// Capacity of the in-memory queue; records added beyond it are dropped by LimitedQueue.
		/// </summary>
		private const int m_MaxRecordsInMemory = 10000;
		/// <summary>
		/// Batch size for both "add" calls from memory and reads from the queue database.
		/// </summary>
		private const int m_MaxRecordsToSendOrSave = 500;
		private const int m_MinIntervalOfSendOrSaveInSec = 3;
		/// <summary>
		/// Upper bound on how long one ProcessSendOrSaveFromMemory call keeps looping over batches.
		/// </summary>
		private const int m_MaxSendingOrSavingTimeInSec = 30;

		private const int m_MinIntervalOfMoveInSec = 5;
		private const int m_MaxMovingTimeInSec = 10;

		private const int m_PingTimeoutInSec = 5;
		private const int m_MinPingIntervalInSec = 5;
		/// <summary>
		/// Lower bound used by the adaptive send timeout; the decrement rule stops at
		/// m_MinSendTimeInSec + 1, so the timeout never drops below 4 seconds.
		/// </summary>
		private const int m_MinSendTimeInSec = 3;
		private const int m_MaxSendTimeInSec = 20;
		private const int m_MinIntervalOfQueueDatabaseCountUpdateInSec = 120;
		private const int m_MinIntervalOfMemoryCountStatsInSec = 20;
		/// <summary>
		/// Back-off applied to all queue database access after an error, and to moving after a
		/// failed synchronize.
		/// </summary>
		private const int m_DelayOfAccessToQueueDatabaseAfterFailInSec = 300;

		#endregion

		#region Private Properties

		private readonly ILogger m_Logger;
		private readonly ILoggerFactory m_LoggerFactory;

		private string m_QueueDatabaseConnectionString;
		private IQueueDatabase m_QueueDatabase;

		private LimitedQueue<AuditRecord> m_SendOrSaveQueue;

		/// <summary>
		/// Each of these timestamps is null until first set; CheckNextTry treats null as "due now",
		/// so every step runs on the first tick.
		/// </summary>
		private DateTime? m_NextSendOrSaveTryAfter = null;
		private DateTime? m_NextMoveTryAfter = null;
		private DateTime? m_NextQueueDatabaseCountUpdateTryAfter = null;
		private DateTime? m_NextMemoryCountStatsAfter = null;
		private DateTime? m_NextQueueDatabaseNextAccessTryAfter = null;

		private IStatisticsService m_StatisticsService;

		/// <summary>
		/// Guards m_ApplicationFinishToken_ReqLock because ChangeApplicationFinishToken may replace
		/// the token while the timer thread reads it.
		/// </summary>
		private object m_ApplicationFinishTokenLock;
		private CancellationToken m_ApplicationFinishToken_ReqLock;

		private Timer m_BackgroundTimer;
		/// <summary>
		/// Cached count of rows in the queue database, refreshed from the database every
		/// m_MinIntervalOfQueueDatabaseCountUpdateInSec and adjusted locally on save and move;
		/// moving is skipped while it is zero.
		/// </summary>
		private long m_DatabaseQueueCount;
		private volatile bool m_Disposed;
		
		/// <summary>
		/// Adaptive timeout for each "add" call, starting at 5 seconds and moved by
		/// ProcessSendOrSaveFromMemory between its bounds.
		/// </summary>
		private int m_CurrentSendTimeInSec = 5;
		private int m_UpdateCounter = -1;
		private object m_CurrentAuditServerStatusLock;
		private AuditServerStatus m_CurrentAuditServerStatus_ReqLock;
		private bool m_AuditServerEnabled = false;
		/// <summary>
		/// Set while the last ping reported the server ready;
		/// CallAPIMethodWithServerStatusCheckAsync waits on it when asked to wait for readiness.
		/// </summary>
		private ManualResetEventSlim m_IsReadyEvent;

		#endregion

		#region Constructor

		public AuditClient(
			string auditServerBaseUrl,
			string sourceType, string sourceId,
			ILoggerFactory loggerFactory,
			IStatisticsService statisticsService,
			string queueDatabaseConnectionString,
			CancellationToken applicationFinishToken
		) : base(auditServerBaseUrl, sourceType, sourceId, loggerFactory, statisticsService)
		{
			this.m_LoggerFactory = loggerFactory;
			this.m_Logger = loggerFactory?.CreateLogger<AuditClient>();

			this.m_StatisticsService = statisticsService;

			m_ApplicationFinishTokenLock = new object();
			m_ApplicationFinishToken_ReqLock = applicationFinishToken;

			m_QueueDatabaseConnectionString = queueDatabaseConnectionString;

			AuditParameters.SetLoggerFactory(loggerFactory);

			m_SendOrSaveQueue = new LimitedQueue<AuditRecord>(m_MaxRecordsInMemory);
			m_IsReadyEvent = new ManualResetEventSlim(initialState: false);
			
			m_CurrentAuditServerStatusLock = new object();
			m_UpdateCounter = -1;
			m_DatabaseQueueCount = 0;
			
			m_AuditServerEnabled = false;

			// The server is used only if the address parses as an absolute Uri; an unparsable
			// address is logged and leaves m_AuditServerEnabled false, so every server call then
			// returns Disabled.
			bool validServerAddress = false;

			if (!string.IsNullOrWhiteSpace(auditServerBaseUrl))
			{
				try
				{
					var uri = new Uri(auditServerBaseUrl);
					
					validServerAddress = true;
					
					m_AuditServerEnabled = !string.IsNullOrWhiteSpace(auditServerBaseUrl);
				}
				catch (Exception ex)
				{
					m_Logger?.LogError($"AUDIT -  Invalid server address {auditServerBaseUrl} {ex.GetMessages(true)}");
				}
			}
			else
				m_Logger?.LogWarning($"{LogPrefix}AuditServer disabled (server address not configured).");


			if (!string.IsNullOrWhiteSpace(queueDatabaseConnectionString))
			{
				try
				{
					// If construction throws, m_QueueDatabase stays null and
					// CheckQueueDatabaseAccess then refuses every database operation.
					m_QueueDatabase = new SqliteQueueDatabase(queueDatabaseConnectionString, loggerFactory);
				}
				catch (Exception ex)
				{
					m_Logger?.LogError(ex, $"{LogPrefix}Initialization of QueueDatabase failed.");
				}
			}
			else
				m_Logger?.LogWarning($"{LogPrefix}QueueDatabase not configured.");

			if (!validServerAddress && m_QueueDatabase == null)
			{
				m_Logger?.LogError($"AUDIT -  AuditServer and/or QueueDatabase must be configured right.");
			}
			

			// Due time 0 starts the first background run immediately on a thread-pool thread;
			// BackgroundWorker itself manages the period afterwards.
			m_BackgroundTimer = new Timer((state) => BackgroundWorker(state), null, 0, 1000);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The new token is picked up on the next timer tick; a cancelled token makes ticks skip
		/// their work while the timer keeps running.
		/// </summary>
		public void ChangeApplicationFinishToken(CancellationToken applicationFinishToken)
		{
			lock (m_ApplicationFinishTokenLock)
			{
				m_ApplicationFinishToken_ReqLock = applicationFinishToken;
			}
		}

		/// <summary>
		/// Marks the client disposed first so a concurrent tick exits or does not re-arm the timer,
		/// then runs one last flush with its own 3-second timeout so buffered records get a final
		/// chance to be sent or saved.
		/// </summary>
		public override void Dispose(bool disposing)
		{
			if (!m_Disposed)
			{
				m_Disposed = true;

				if (disposing)
				{
					m_BackgroundTimer.Dispose();

					// Try to finish background work:
					try
					{
						DoBackgroundWork(
							new CancellationTokenSource(TimeSpan.FromSeconds(3.0)).Token
						);
					}
					catch { }
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Private Methos

		/// <summary>
		/// Order matters: the status check yields the readiness flag both later steps use, and the
		/// statistics step refreshes m_DatabaseQueueCount, which gates the move step.
		/// </summary>
		private void DoBackgroundWork(CancellationToken cancellationToken)
		{
			// Check current AuditServer status and update UpdateAuditServerStatus:
			bool checkCurrentState = UpdateAuditServerStatus(false, cancellationToken);

			// Update The counters:
			UpdateRecordCountAndSendStats();

			// Try to move records from database to server:
			ProcessMoveFromQueueDatabaseToAuditServer(checkCurrentState, cancellationToken);

			// Process from memory (Send to AuditServer or save to QueueDatabase):
			ProcessSendOrSaveFromMemory(checkCurrentState, cancellationToken);
		}

		/// <summary>
		/// Timer callback that runs at most one pass at a time: it stops the timer before working
		/// and re-arms it for one second afterwards, so a slow pass delays the next one instead of
		/// overlapping it.
		/// </summary>
		private void BackgroundWorker(object state)
		{
			try
			{
				if (m_Disposed || m_BackgroundTimer == null)
					return;

				// Change(-1, -1) disables the timer so no further callbacks fire while this pass
				// runs.
				m_BackgroundTimer.Change(-1, -1);

				try
				{
					try
					{
						CancellationToken applicationFinishToken;
						lock (m_ApplicationFinishTokenLock)
						{
							applicationFinishToken = m_ApplicationFinishToken_ReqLock;
						}

						// Have we been asked to stop?
						if (applicationFinishToken.IsCancellationRequested)
							return;

						DoBackgroundWork(applicationFinishToken);
					}
					catch (Exception ex)
					{
						m_Logger?.LogError(ex, $"{LogPrefix}Background process {(ex.IsCanceledException() ? "cancelled" : "failed")}.");
					}
				}
				finally
				{
					// Re-arming is skipped after Dispose so the disposed timer is not touched
					// again.
					if (!m_Disposed)
						m_BackgroundTimer.Change(1000, 1000);
				}

			}
			catch (Exception ex)
			{
				m_Logger?.LogCritical(ex, $"AuditClient background process error.");
			}
		}

		/// <summary>
		/// True when no time is set or the current UTC time is past it.
		/// </summary>
		private bool CheckNextTry(DateTime? tryAfter) =>
			(
				!tryAfter.HasValue ||
				DateTime.UtcNow > tryAfter.Value
			);

		/// <summary>
		/// Database access needs three things at once: the global back-off set by
		/// ProcessQueueDatabaseError has expired, the step-specific time (if any) has passed, and a
		/// database instance exists.
		/// </summary>
		private bool CheckQueueDatabaseAccess(DateTime? accessAfter) =>
			(
				(m_NextQueueDatabaseNextAccessTryAfter == null || DateTime.UtcNow > m_NextQueueDatabaseNextAccessTryAfter.Value) &&
				(accessAfter == null || DateTime.UtcNow > accessAfter.Value) &&
				(m_QueueDatabase != null)
			);

		public async Task<AuditMethodClientResult<PingOutput>> PingAsync(PingInput input, CancellationToken cancellationToken = default) =>
			await CallAPIMethodAsync<PingInput, PingOutput>(
				"ping",
				input,
				cancellationToken,
				canLogNow: true
			);

		/// <summary>
		/// Returns whether the server is ready. Without force it reuses the cached status until its
		/// next-update time, so pings happen at most every m_MinPingIntervalInSec; with force it
		/// always pings. The ping blocks on .Result with a 5-second timeout linked to the caller's
		/// token.
		/// </summary>
		private bool UpdateAuditServerStatus(bool force, CancellationToken cancellationToken)
		{
			bool ret = false;

			if (!m_AuditServerEnabled)
				return false;

			bool firstCheck = false;
			if (!force)
			{
				lock (m_CurrentAuditServerStatusLock)
				{
					firstCheck = m_CurrentAuditServerStatus_ReqLock == null;

					if (m_CurrentAuditServerStatus_ReqLock != null && !CheckNextTry(m_CurrentAuditServerStatus_ReqLock.NextUpdateAuditServerStatusAfter))
					{
						ret = m_CurrentAuditServerStatus_ReqLock != null && m_CurrentAuditServerStatus_ReqLock.IsReady;
						return ret; // NO NEED TO UPDADE NOW
					}
				}
			}

			var auditServerStatus = new AuditServerStatus();

			m_UpdateCounter++;
			try
			{
				var pingInput = new PingInput { ReadyCheck = true };

				if (firstCheck)
					m_Logger?.LogInformation($"{LogPrefix}Connecting to AuditServer (on background).");

				AuditMethodClientResult<PingOutput> resPing;
				using (var pingTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
					cancellationToken,
					new CancellationTokenSource(TimeSpan.FromSeconds(m_PingTimeoutInSec)).Token
				))
				{
					resPing = CallAPIMethodAsync<PingInput, PingOutput>(
						"ping",
						pingInput,
						pingTokenSource.Token,
						canLogNow: false
					)
					.Result;
				}

				// Any answer whose source is the server counts as connected even when its result
				// code is an error; readiness additionally needs the response's IsReady flag.
				auditServerStatus.IsConnected = (resPing.AuditResultCode == AuditResultCode.OK || resPing.ResultSource == RemoteMethodResultSource.Server);
				auditServerStatus.IsReady = auditServerStatus.IsConnected && resPing.Response?.IsReady == true;
				auditServerStatus.PingOutput = resPing.Response;

				if (!auditServerStatus.IsConnected)
					auditServerStatus.ErrorMessageShort = "Not connected.";
				else if (!auditServerStatus.IsReady)
					auditServerStatus.ErrorMessageShort = "Connected but not ready.";

				// Builds a message such as "Not connected. Comm error - ..." or, for server
				// answers, includes the server result code after "error".
				auditServerStatus.ErrorMessageFull = auditServerStatus.IsReady ?
					null :
					$"{auditServerStatus.ErrorMessageShort} {resPing.ResultSource} error{(resPing.ResultSource == RemoteMethodResultSource.Server ? $" {resPing.AuditResultCode.ToString()}" : "")} - {resPing.ErrorMessage}";
			}
			catch (Exception ex)
			{
				auditServerStatus.ErrorMessageFull = ex.ToString();

				// A cancellation here usually means the 5-second ping timeout fired; it is
				// recorded as "Timeout." without logging an error.
				if (ex.IsCanceledException())
					auditServerStatus.ErrorMessageShort = "Timeout.";
				else
				{
					auditServerStatus.ErrorMessageShort = "Internal error.";
					m_Logger?.LogError(ex, $"{LogPrefix}Failed to check AuditServer status.");
				}
			}
			finally
			{
				// Runs even after an exception, so a failed ping still replaces the cached status
				// with a not-ready one and schedules the next ping.
				ret = auditServerStatus.IsReady;

				auditServerStatus.NextUpdateAuditServerStatusAfter = DateTime.UtcNow.AddSeconds(m_MinPingIntervalInSec);

				int infLev = 0;

				lock (m_CurrentAuditServerStatusLock)
				{
					// infLev logs only transitions: 1 when becoming ready, 2 when becoming not
					// ready, including the very first check; repeated identical results stay
					// silent.
					if (auditServerStatus.IsReady)
					{
						if (m_CurrentAuditServerStatus_ReqLock == null || !m_CurrentAuditServerStatus_ReqLock.IsReady)
							infLev = 1;
					}
					else
					{
						// NOT READY
						if (m_CurrentAuditServerStatus_ReqLock == null || m_CurrentAuditServerStatus_ReqLock.IsReady)
							infLev = 2;
					}

					m_CurrentAuditServerStatus_ReqLock = auditServerStatus;
				}


				if (infLev == 1)
					m_Logger?.LogInformation($"{LogPrefix}AuditServer status - Connected and ready.");
				else if (infLev == 2)
					m_Logger?.LogWarning($"{LogPrefix}AuditServer status - {auditServerStatus.ErrorMessageShort}");
			}

			// Keeps the ready event in step with the newest status so callers waiting on it are
			// released only while the server is ready.
			if (ret)
				m_IsReadyEvent.Set();
			else
				m_IsReadyEvent.Reset();

			return ret;
		}

		/// <summary>
		/// Publishes the in-memory count every 20 seconds and the queue database count every 120
		/// seconds; a failed database count triggers the shared database back-off.
		/// </summary>
		private void UpdateRecordCountAndSendStats()
		{
			if (CheckNextTry(m_NextMemoryCountStatsAfter))
			{
				int count = m_SendOrSaveQueue.Count;

				m_NextMemoryCountStatsAfter = DateTime.UtcNow.AddSeconds(m_MinIntervalOfMemoryCountStatsInSec);
				m_StatisticsService?.SendServiceValue(m_Stats_RecordsInMemory, count);

				// Warns above 90 percent of capacity, that is more than 9000 of 10000 records.
				if (count > m_MaxRecordsInMemory * 0.9)
				{
					m_Logger?.LogWarning($"{LogPrefix}Too many audit records in memory ({count} of {m_MaxRecordsInMemory}). Old record are discarted.");
				}
			}

			if (CheckQueueDatabaseAccess(m_NextQueueDatabaseCountUpdateTryAfter))
			{
				try
				{
					m_DatabaseQueueCount = m_QueueDatabase.GetTotalRecordCount().Result;

					m_NextQueueDatabaseCountUpdateTryAfter = DateTime.UtcNow.AddSeconds(m_MinIntervalOfQueueDatabaseCountUpdateInSec);
					m_StatisticsService?.SendServiceValue(m_Stats_RecordsInQueueDB, m_DatabaseQueueCount);
				}
				catch (Exception ex)
				{
					ProcessQueueDatabaseError(ex, message: $"{LogPrefix}Failed to count records in QueueDatabase.");
				}
			}
		}

		/// <summary>
		/// Logs the error and blocks database access for 300 seconds. If the error chain contains a
		/// SQLiteException, it recreates the database object from the stored connection string;
		/// when that exception's HResult is E_FAIL, the block is shortened to 1 second so the fresh
		/// instance is tried almost at once.
		/// </summary>
		private void ProcessQueueDatabaseError(Exception ex, string message, params object[] args)
		{
			m_Logger?.LogError(ex, message, args);
			m_NextQueueDatabaseNextAccessTryAfter = DateTime.UtcNow.AddSeconds(m_DelayOfAccessToQueueDatabaseAfterFailInSec);

			if (!string.IsNullOrWhiteSpace(m_QueueDatabaseConnectionString))
			{
				SQLiteException sqliteEx = ex.FindExceptionByType<SQLiteException>();
				if (sqliteEx != null)
				{
					try
					{
						m_QueueDatabase = new SqliteQueueDatabase(m_QueueDatabaseConnectionString, m_LoggerFactory);
						m_Logger?.LogDebug($"{LogPrefix}Recovered connection to QueueDatabase.");

						const int E_FAIL = unchecked((int)0x80004005);
						if (sqliteEx.HResult == E_FAIL)
							m_NextQueueDatabaseNextAccessTryAfter = DateTime.UtcNow.AddSeconds(1);

					}
					catch (Exception ex2)
					{
						m_Logger?.LogError(ex2, $"{LogPrefix}Failed to connect to QueueDatabase.");
					}
				}
			}
		}

		/// <summary>
		/// Drains the queue database only while the server is ready, the move back-off has passed
		/// and rows are believed to exist. A successful pass waits 5 seconds before the next one; a
		/// failed pass waits 300. The whole pass is capped at 10 seconds.
		/// </summary>
		private void ProcessMoveFromQueueDatabaseToAuditServer(
			bool serverIsReady,
			CancellationToken cancellationToken
		)
		{
			if(
				serverIsReady &&
				(CheckQueueDatabaseAccess(m_NextMoveTryAfter)) &&
				m_DatabaseQueueCount > 0
			)
			{
				using (var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
					cancellationToken,
					new CancellationTokenSource(TimeSpan.FromSeconds(m_MaxMovingTimeInSec)).Token
				))
				{
					bool res = MoveRecordsFromQueue(
						out int movedCount,
						cancellationTokenSource.Token
					);

					m_NextMoveTryAfter = DateTime.UtcNow.AddSeconds(
						res ? m_MinIntervalOfMoveInSec : m_DelayOfAccessToQueueDatabaseAfterFailInSec
					);

					if (res)
						m_DatabaseQueueCount -= movedCount;
				}
			}
		}

		/// <summary>
		/// Takes batches of up to 500 records from memory for at most 30 seconds. Each batch goes
		/// to the server if it is ready; a batch the server rejects, or every batch when the server
		/// is not ready, is saved to the queue database. Whatever could not go either way is put
		/// back into memory.
		/// </summary>
		private void ProcessSendOrSaveFromMemory(
			bool serverIsReady,
			CancellationToken cancellationToken
		)
		{
			if (!CheckNextTry(m_NextSendOrSaveTryAfter))
			{
				return; // Nothing to do now!
			}

			// We want at least one attempt!
			bool firstTime = true;
			int totalCount = 0;
			int totalProcessedCount = 0;

			List<AuditRecord> records = null;

			DateTime endProcessTime = DateTime.UtcNow.AddSeconds(m_MaxSendingOrSavingTimeInSec);
			while (DateTime.UtcNow < endProcessTime)
			{
				try
				{
					// Check if we have something to do
					int count = m_SendOrSaveQueue.Count;

					// Re-evaluated on every loop pass because a database error inside the loop
					// sets the global back-off.
					bool databaseEnabled = CheckQueueDatabaseAccess(null);


					if (count == 0 || (!serverIsReady && !databaseEnabled))
					{
						// Nothing to do now or nowhere to save!
						if (count > 0)
							m_Logger?.LogTrace($"{LogPrefix}Warning! {count} record(s) still in memory queue. Server is {(serverIsReady ? "" : "not ")}ready. Queue database is {(databaseEnabled ? "" : "not ")} accessible.");

						break;
					}

					// The first pass snapshots the queue size so the loop handles each record at
					// most about once per call. With 1200 records, batches of 500, 500 and 200
					// bring the processed count to 1200, and a fourth pass stops even if records
					// were put back.
					if (firstTime)
					{
						totalCount = count;
						firstTime = false;
					}
					else if (totalProcessedCount >= totalCount)
					{
						// We arleady seen all records and there are some junk. 
						// So stop the trying and keep the junl in queue!
						break;
					}

					// More records?

					int takeCount = Math.Min(count, m_MaxRecordsToSendOrSave);
					totalProcessedCount += takeCount;
					records = new List<AuditRecord>(takeCount);

					for (int i = 0; i < takeCount; i++)
					{
						if (!m_SendOrSaveQueue.TryDequeue(out AuditRecord rec))
							break; // Never should occur!

						records.Add(rec);
					}

					if (serverIsReady)
					{
						var input = new AddAuditRecordsInput { Records = records, };

						DateTime start = DateTime.UtcNow;
						using (var auditServerAccessTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
							cancellationToken,
							new CancellationTokenSource(TimeSpan.FromSeconds(m_CurrentSendTimeInSec)).Token
						))
						{
							var res = CallAPIMethodAsync<AddAuditRecordsInput, AddAuditRecordsOutput>(
								"add",
								input,
								auditServerAccessTokenSource.Token,
								canLogNow: true
							)
							.Result;

							TimeSpan duration = DateTime.UtcNow - start;
							bool sentSuccesfully = res.ResultCode == 0;

							if (sentSuccesfully)
							{
								// Adapts the timeout: a fast success shortens it by a second, down
								// to 4; a server RetryBecauseOfDB lengthens it by a second, up to
								// 20. Starting at 5, a send taking 2 seconds lowers it to 4.
								if (duration.TotalSeconds < m_CurrentSendTimeInSec - 1)
									if (m_CurrentSendTimeInSec > (m_MinSendTimeInSec + 1))
										m_CurrentSendTimeInSec--;
							}
							else
							{
								if (res.AuditResultCode == AuditResultCode.RetryBecauseOfDB)
									if (m_CurrentSendTimeInSec < m_MaxSendTimeInSec)
										m_CurrentSendTimeInSec++;
							}

							m_NextSendOrSaveTryAfter = DateTime.UtcNow.AddSeconds(m_MinIntervalOfSendOrSaveInSec);

							if (sentSuccesfully)
							{
								records = null;
								m_Logger?.LogDebug($"{LogPrefix}{input.Records.Count} audit record(s) sent to AuditServer.");
							}
							else
								serverIsReady = UpdateAuditServerStatus(true, auditServerAccessTokenSource.Token);
						}
					}


					if (records != null)
					{
						if (CheckQueueDatabaseAccess(null))
						{
							try
							{
								m_QueueDatabase.SaveRecords(records);
								m_DatabaseQueueCount += records.Count;

								m_Logger?.LogDebug($"{LogPrefix}{records.Count} audit record(s) saved to QueueDatabase.");

								records = null;
								// The batch is stored, so the loop moves on to the next batch
								// without re-enqueuing it.
								continue;
							}
							catch (Exception ex)
							{
								ProcessQueueDatabaseError(ex, $"{LogPrefix}Failed to save {records.Count} audit record(s) to QueueDatabase.");
								break; // With no database, ther will no reason for retry again...
							}
						}
					}
				}
				finally
				{
					// Retry to ToReSend or ToReSave
					if (records != null)
					{
						lock (m_SendOrSaveQueue)
						{
							foreach (var rec in records)
							{
								m_SendOrSaveQueue.Enqueue(rec);
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Repeatedly reads the oldest batch of up to 500 rows, sends it with "synchronize" and
		/// deletes those rows after the server accepts it, until the table is empty. Returns false
		/// on read, send or delete failure; a server RetryBecauseOfDB answer counts as success and
		/// just ends this pass.
		/// </summary>
		private bool MoveRecordsFromQueue(out int movedCount, CancellationToken cancellationToken)
		{
			movedCount = 0;

			try
			{
				while (true)
				{
					List<AuditRecord> records;
					long recordCount;

					try
					{
						// Item2 is passed to DeleteFirstRecordsAsync after a successful
						// synchronize, so the rows removed are the same leading rows that were
						// read.
						var res = m_QueueDatabase.GetFirstRecordsAsync(m_MaxRecordsToSendOrSave).Result;
						records = res.Item1;
						recordCount = res.Item2;
					}
					catch (Exception ex)
					{
						ProcessQueueDatabaseError(ex, message: $"{LogPrefix}Failed to read first max {m_MaxRecordsToSendOrSave} records from QueueDatabase.");
						return false;
					}

					if (records.Count == 0)
						return true;

					m_Logger?.LogDebug($"{LogPrefix}Starting moving records from QueueDatabase to AuditServer.");

					var input = new SynchronizeAuditInput { Records = records, Time = DateTime.UtcNow };
					// No waiting for readiness and no retry here, because the caller already
					// checked readiness and the outer 10-second token bounds the pass.
					var res2 = CallAPIMethodWithServerStatusCheckAsync<SynchronizeAuditInput, SynchronizeAuditOutput>(
						"synchronize",
						input,
						waitToReady: false,
						canRetry: false,
						cancellationToken
					)
					.Result;

					if (res2.ResultCode != 0 || !res2.Response.Result)
					{
						if (res2.ResultSource == RemoteMethodResultSource.Server &&
							res2.AuditResultCode == AuditResultCode.RetryBecauseOfDB
						)
						{
							// Not a problem, work database... Quit and retry again later...
							m_Logger?.LogDebug($"{LogPrefix}Moving audit record from QueueDatabase to AuditServer goes to rest.");
							return true;
						}
						else
						{
							m_Logger?.LogWarning($"{LogPrefix}Failed moving audit record from QueueDatabase to AuditServer. Error: {res2}");
							// Blocks all queue database access for 300 seconds, not only moving,
							// so the rows are not read again while the server keeps refusing them.
							m_NextQueueDatabaseNextAccessTryAfter = DateTime.UtcNow.AddSeconds(m_DelayOfAccessToQueueDatabaseAfterFailInSec);
							return false;
						}
					}

					// Added in AuditServer successfully - Delete from Queue
					movedCount += records.Count;

					try
					{
						m_QueueDatabase.DeleteFirstRecordsAsync(recordCount).Wait();
					}
					catch (Exception ex)
					{
						ProcessQueueDatabaseError(ex, $"{LogPrefix}Failed to delete {records.Count} moved record(s) from QueueDatabase.");
						return false;
					}

					m_DatabaseQueueCount -= records.Count;

					m_Logger?.LogDebug($"{LogPrefix}Audit records (count: {records.Count}) moved from QueueDatabase to AuditServer.\r\n {res2.Response.Log}");
				}
			}
			catch (Exception ex)
			{
				m_Logger?.LogError(ex, $"{LogPrefix}Failed moving records from QueueDatabase to AuditServer.");
				return false;
			}
			finally
			{
				if (movedCount > 0)
				{
					m_Logger?.LogDebug($"{LogPrefix}Done moving records from QueueDatabase to AuditServer. Total records moved: {movedCount}");
				}
			}
		}

		/// <summary>
		/// Wraps a server call with readiness handling. It returns Disabled at once when no server
		/// is configured. With waitToReady it blocks until a ping marks the server ready or the
		/// token is cancelled. A communication failure resets readiness and makes the next
		/// background tick ping again; with canRetry the call then repeats, so the retry waits
		/// until the background ping sees the server ready again.
		/// </summary>
		private async Task<AuditMethodClientResult<TResp>> CallAPIMethodWithServerStatusCheckAsync<TReq, TResp>(
			string callName,
			TReq input,
			bool waitToReady,
			bool canRetry,
			CancellationToken cancellationToken
		)
		{
			AuditServerStatus status;
			lock (m_CurrentAuditServerStatusLock)
			{
				status = m_CurrentAuditServerStatus_ReqLock;
			}

			if (!m_AuditServerEnabled)
				return new AuditMethodClientResult<TResp>(RemoteMethodResultSource.Client, AuditResultCode.Disabled, "Audit server is not configured");

			if (status == null || !status.IsReady)
			{
				if (waitToReady)
				{
					try
					{
						// Blocks a thread until a background ping succeeds; cancellation throws
						// and is turned into a CommunicationError result carrying the last short
						// status message.
						m_IsReadyEvent.Wait(cancellationToken);
					}
					catch
					{
						return new AuditMethodClientResult<TResp>(
							RemoteMethodResultSource.Comm,
							AuditResultCode.CommunicationError,
							status?.ErrorMessageShort ?? "Not connected yet."
						);
					}
				}
			}

			AuditMethodClientResult<TResp> clientRes = null;

			clientRes = await CallAPIMethodAsync<TReq, TResp>(
				callName,
				input,
				cancellationToken,
				canLogNow: true
			);


			if (clientRes.ResultSource == RemoteMethodResultSource.Comm)
			{
				m_IsReadyEvent.Reset();
				lock (m_CurrentAuditServerStatusLock)
				{
					// Force to check status on next time!
					m_CurrentAuditServerStatus_ReqLock.NextUpdateAuditServerStatusAfter = DateTime.UtcNow;
				}

				if (canRetry && !cancellationToken.IsCancellationRequested)
				{
					m_Logger?.LogWarning($"{LogPrefix}Trying again call '{callName}'.");

					return await CallAPIMethodWithServerStatusCheckAsync<TReq, TResp>(
						callName,
						input,
						waitToReady,
						canRetry,
						cancellationToken
					);
				}
			}

			return clientRes;
		}

		public bool IsImplemented() => true;
		/// <summary>
		/// Reflects only the last background ping; it does not contact the server.
		/// </summary>
		public bool IsReady()
		{
			lock (m_CurrentAuditServerStatusLock)
			{
				return m_CurrentAuditServerStatus_ReqLock != null && m_CurrentAuditServerStatus_ReqLock.IsReady;
			}
		}

		/// <summary>
		/// Detail names containing '.' are rewritten in place with '-' before queuing, so "user.id"
		/// becomes "user-id". The record is queued in memory and may be dropped if the queue is
		/// full.
		/// </summary>
		public void AddRecord(AuditRecord record)
		{
			if (record.Details != null)
			{
				// Ensure that detail names are not contains dots:
				foreach (var di in record.Details)
				{
					if (di.Name.Contains('.'))
					{
						m_Logger?.LogWarning($"AUDIT - Detail key '{di.Name}' cannot contains '.'. It was automatically replaced by '-'.");
						di.Name = di.Name.Replace('.', '-');
					}
				}
			}

			m_SendOrSaveQueue.Enqueue(record);
		}
		public void AddRecords(List<AuditRecord> records)
		{
			// A null or empty list is ignored.
			if(records?.Count > 0)
			{
				foreach (var rec in records)
				{
					AddRecord(rec);
				}
			}
		}

		/// <summary>
		/// Both history calls wait for readiness and retry after communication errors, so they can
		/// block until the server becomes ready or the token is cancelled.
		/// </summary>
		public async Task<AuditMethodClientResult<GetAuditHistoryOutput>> GetHistoryAsync(
			GetAuditHistoryInput input, CancellationToken cancellationToken
		) =>
			await CallAPIMethodWithServerStatusCheckAsync<GetAuditHistoryInput, GetAuditHistoryOutput>(
				"history",
				input,
				waitToReady: true,
				canRetry: true,
				cancellationToken
			);

		public async Task<AuditMethodClientResult<GetAuditHistoryFlatOutput>> GetHistoryFlatAsync(
			GetAuditHistoryInput input, CancellationToken cancellationToken
		) =>
			await CallAPIMethodWithServerStatusCheckAsync<GetAuditHistoryInput, GetAuditHistoryFlatOutput>(
				"history/flat",
				input,
				waitToReady: true,
				canRetry: true,
				cancellationToken
			);

		#endregion
	}
}
