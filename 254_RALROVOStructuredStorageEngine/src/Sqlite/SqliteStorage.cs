/*
 * Provides a storage engine backed by SQLite that handles locks, transactions, schema changes and
 * row operations. Before any schema, transaction or row work, each public operation awaits a
 * one-time preparation that loads the control schema, the schema cache and the project cache.
 * Concurrent commands are gated by m_CmdLocks. A key lock taken by LockAsync keeps its DML slot
 * until UnlockAsync releases it. Each transaction runs on its own session access, keyed by its
 * generated id, until commit or rollback pops it and closes that access. ProcessCycleAsync is
 * meant to be called repeatedly so that lock and transaction clean-up runs between requests.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Logging;
using RALROVO.StructuredStorage.Shared;
using RALROVO.StatServer.Shared;
using RALROVO.Core.Extensions;

namespace RALROVO.StructuredStorage.Engine.Sqlite
{
	public class SqliteStorage : IStorage, IDisposable
	{
		private ILoggerFactory m_LoggerFactory;
		private ILogger m_Logger;

		private SqliteAccesses m_DbAccesses;
		private SqliteAccessHolder m_DbMainAccessHolder;
		private SqliteAccess m_DbMainAccess;

		private SqliteControlSchema m_ControlSchema;
		/// <summary>
		/// Set to true only after preparation fully succeeds, so a failed preparation is retried by
		/// the next request.
		/// </summary>
		private bool m_ControlSchemaPrepared;
		/// <summary>
		/// Counts 1 of 1, so only one request at a time can check and perform the preparation.
		/// </summary>
		private SemaphoreSlim m_ControlSchemaPrepareSemaphore;

		/// <summary>
		/// Limits concurrent DML and DDL per database name and token; the DML limit comes from
		/// maxConcurrentDML.
		/// </summary>
		private CmdLocks m_CmdLocks;
		private KeyLocks m_KeyLocks;
		/// <summary>
		/// Holds open SQLite transactions by their generated id, each pushed together with the lock
		/// id it was begun under.
		/// </summary>
		private Transactions<SQLiteTransaction> m_Transactions;

		/// <summary>
		/// Both caches stay null until PrepareAsync loads them from the control schema.
		/// </summary>
		private Schemas m_Schemas;
		private Projects m_Projects;

		private IStatisticsService m_StatisticsService;
		private bool m_ClientSideMode;

		public SqliteStorage(string connectionString, ILoggerFactory loggerFactory, IStatisticsService statisticsService, bool clientSideMode, int? maxConcurrentDML, TimeSpan? tableLockInactivityTimeout, TimeSpan? transactionInactivityTimeout, Action<LogScope, int> sendConcurrentDbConnectionsAction)
		{
			m_LoggerFactory						= loggerFactory;
			m_Logger							= loggerFactory?.CreateLogger<SqliteStorage>();

			m_StatisticsService					= statisticsService;
			m_ClientSideMode					= clientSideMode;

			m_ControlSchemaPrepared				= false;
			m_ControlSchemaPrepareSemaphore		= new SemaphoreSlim(1, 1);

			m_Schemas					        = null;
			m_Projects					        = null;

			m_CmdLocks							= new CmdLocks(loggerFactory, maxConcurrentDML);
			m_KeyLocks							= new KeyLocks(loggerFactory, tableLockInactivityTimeout);
			m_Transactions						= new Transactions<SQLiteTransaction>(loggerFactory, transactionInactivityTimeout);
			// Releasing a key lock hands its id to the transaction clean-up, so transactions begun
			// under that lock are cleaned up with it.
			m_KeyLocks.OnUnlock					+= (string unlockedLockId) =>
			{
				m_Transactions.CleanUp(unlockedLockId);
			};

			m_DbAccesses						= new SqliteAccesses(connectionString, m_LoggerFactory, statisticsService, clientSideMode, sendConcurrentDbConnectionsAction);
			// The main access is taken once here and used for the control schema, schema reading
			// and pings.
			m_DbMainAccessHolder				= m_DbAccesses.GetMainAccess(true);
			m_DbMainAccess						= m_DbMainAccessHolder.Access;
		}

		public void Dispose()
		{
			// Only the main access holder is closed here.
			m_DbMainAccessHolder?.Close();
		}

		public async Task ProcessCycleAsync(CancellationToken cancellationToken)
		{
			// Runs the lock clean-up and then the general transaction clean-up (null selects no
			// lock id).
			m_KeyLocks.CleanUp();
			m_Transactions.CleanUp(null);

			// Yields so the method stays asynchronous even though both clean-ups are synchronous.
			await Task.Yield();
		}

		public async Task<bool> PingAsync(CancellationToken cancellationToken, LogScope logScope = null)
		{
			// Does not call PrepareAsync, so a ping works before the control schema has been
			// loaded.
			return await m_DbMainAccess.CheckConnectionAsync(cancellationToken, logScope);
		}

		private async Task PrepareAsync(CancellationToken cancellationToken, LogScope logScope = null)
		{
			// The connection is assured on every call, outside the semaphore; only the schema
			// loading below is one-time.
			await m_DbMainAccess.AssureConnectionAsync(cancellationToken, logScope);

			await m_ControlSchemaPrepareSemaphore.WaitAsync(cancellationToken);
			try
			{
				// Checked inside the semaphore, so a second caller that waited sees true and skips
				// the loading.
				if (!m_ControlSchemaPrepared)
				{
					m_ControlSchema             = new SqliteControlSchema(m_DbMainAccess, m_LoggerFactory);
					await m_ControlSchema.CreateOrUpdateSchemaAsync(cancellationToken);

					// Loaded after the create-or-update step so the caches reflect the current
					// control tables.
					m_Schemas = await m_ControlSchema.LoadSchemasAsync(cancellationToken);
					m_Projects = await m_ControlSchema.LoadProjectsAsync(cancellationToken);

					m_ControlSchemaPrepared     = true;
				}
			}
			finally
			{
				m_ControlSchemaPrepareSemaphore.Release();
			}
		}

		public async Task<LockOutput> LockAsync(LockInput input, CancellationToken cancellationToken, LogScope logScope = null)
		{
			await PrepareAsync(cancellationToken, logScope);

			// A new lock may not be taken inside an existing lock or transaction.
			if (!string.IsNullOrEmpty(input.LockId)) throw new StructuredStorageServerException(StructuredStorageResultCode.ClientError, "Nested locks are not allowed.");
			if (!string.IsNullOrEmpty(input.TransactionId)) throw new StructuredStorageServerException(StructuredStorageResultCode.ClientError, "Nested locks in transaction are not allowed.");

			// Takes a DML slot. After a successful return the slot stays taken; UnlockAsync
			// releases it using the name and token stored with the lock. The catch releases it on
			// any failure.
			m_CmdLocks.WaitAndBeginDML(input.DatabaseName, input.DatabaseToken, cancellationToken, logScope);
			try
			{
				// Throws SchemaNeeded if the database or its requested version is unknown, before
				// any lock is registered.
				GetSchemaVersion(input, out SchemaRecord schemaRecord, out SchemaVersionRecord schemaVersionRecord);

				// The returned table definitions are discarded; these loops only look up every
				// named table in the real schema before locking.
				if (input.TablesToSharedLock != null) foreach (string tableName in input.TablesToSharedLock) schemaRecord.RealSchemaDef.GetTable(tableName, true);		// check only
				if (input.TablesToExclusiveLock != null) foreach (string tableName in input.TablesToExclusiveLock) schemaRecord.RealSchemaDef.GetTable(tableName, true);	// check only

				string lockId = m_KeyLocks.GenerateNextIdStr();
				// The inactivity timeout returned here is passed back to the client with the new
				// lock id.
				TimeSpan inactivityTimeout = m_KeyLocks.Lock(false, lockId, input.DatabaseName, input.DatabaseToken, m_CmdLocks.DoneDML, input.ProjectId, input.TablesToSharedLock, input.TablesToExclusiveLock, null, cancellationToken, logScope);

				return new LockOutput()
				{
					LockId				    = lockId,
					InactivityTimeout	    = inactivityTimeout,
				};
			}
			catch
			{
				m_CmdLocks.DoneDML(input.DatabaseName, input.DatabaseToken, logScope);
				throw;
			}
		}

		public async Task<UnlockOutput> UnlockAsync(UnlockInput input, CancellationToken cancellationToken, LogScope logScope = null)
		{
			// When Unlock returns null, no DML slot is released.
			KeyLockInfo lockInfo = m_KeyLocks.Unlock(input.LockId, logScope);
			if (lockInfo != null)
			{
				m_CmdLocks.DoneDML(lockInfo.DatabaseName, lockInfo.DatabaseToken, logScope);
			}

			// Wraps an already finished result so the method matches the asynchronous interface.
			return await Task.FromResult(new UnlockOutput());
		}

		public async Task<BeginTransactionOutput> BeginTransactionAsync(BeginTransactionInput input, CancellationToken cancellationToken, LogScope logScope = null)
		{
			await PrepareAsync(cancellationToken, logScope);

			if (!string.IsNullOrEmpty(input.TransactionId)) throw new StructuredStorageServerException(StructuredStorageResultCode.ClientError, "Nested transactions are not allowed.");

			// Only looks up the given lock (the second argument is true); the result is not kept.
			if (!string.IsNullOrEmpty(input.LockId)) m_KeyLocks.Find(input.LockId, true);

			string newTransactionId = m_Transactions.GenerateNextIdStr();
			// The session access is keyed by the new transaction id, so later calls that carry
			// this id reach the same connection and transaction.
			SQLiteTransaction transaction = await (await m_DbAccesses.GetSessionAccess(newTransactionId, false, cancellationToken, logScope)).Access.BeginTransactioAsync(cancellationToken);

			// Pushed under the lock id so that unlocking that lock also cleans up this
			// transaction.
			m_Transactions.PushTransaction(input.LockId, newTransactionId, transaction);

			return new BeginTransactionOutput()
			{
				TransactionId			= newTransactionId,
				InactivityTimeout		= m_Transactions.m_InactivityTimeout,
			};
		}

		public async Task<CommitTransactionOutput> CommitTransactionAsync(CommitTransactionInput input, CancellationToken cancellationToken, LogScope logScope = null)
		{
			await PrepareAsync(cancellationToken, logScope);

			// Removes the record before committing; afterwards the session access for this id is
			// fetched and closed.
			TransactionsRecord<SQLiteTransaction> transaction = m_Transactions.PopTransaction(input.TransactionId, true);
			transaction.Transaction.Commit();
			transaction.Transaction.Dispose();

			(await m_DbAccesses.GetSessionAccess(input.TransactionId, true, cancellationToken, logScope)).Close();	// has already finished

			return new CommitTransactionOutput();
		}

		public async Task<RollbackTransactionOutput> RollbackTransactionAsync(RollbackTransactionInput input, CancellationToken cancellationToken, LogScope logScope = null)
		{
			await PrepareAsync(cancellationToken, logScope);

			// Same sequence as commit: remove the record, roll back, dispose, then close the
			// session access for this id.
			TransactionsRecord<SQLiteTransaction> transaction = m_Transactions.PopTransaction(input.TransactionId, true);
			transaction.Transaction.Rollback();
			transaction.Transaction.Dispose();

			(await m_DbAccesses.GetSessionAccess(input.TransactionId, true, cancellationToken, logScope)).Close();	// has already finished

			return new RollbackTransactionOutput();
		}

		public async Task<SetSchemaOutput> SetSchemaAsync(SetSchemaInput input, CancellationToken cancellationToken, LogScope logScope = null)
		{
			await PrepareAsync(cancellationToken, logScope);

			// Holds the DDL gate for this schema name and token until the finally block releases
			// it.
			m_CmdLocks.WaitAndBeginDDL(input.Schema.Name, input.Schema.Token, cancellationToken, logScope);
			try
			{
				SetSchemaOutput output = new SetSchemaOutput();

				// A schema is identified by token and name together.
				SchemaIdentityKey schemaIdentity = new SchemaIdentityKey(input.Schema.Token, input.Schema.Name);
				SchemaRecord schema = m_Schemas.Get(schemaIdentity);
				if (schema == null)
				{
					// A new schema record is written to the control schema, added to the cache,
					// and reported as just created.
					schema = await m_ControlSchema.CreateSchemaRecord(input.Schema.Token, input.Schema.Name, cancellationToken);

					m_Schemas.Add(schema);
					output.NewSchemaJustCreated = true;
				}

				// If this version key is already known, nothing in the database changes and only
				// the version count is returned.
				SchemaVersionRecord? schemaVersion = m_Schemas.FindVersion(schemaIdentity, input.Schema.VersionKey);
				if (schemaVersion == null)
				{
					// read real schema from database
					SqliteDynamicSchema dynamicSchema = new SqliteDynamicSchema(m_DbMainAccess, m_LoggerFactory);
					// Reads the tables that actually exist in the database for this schema, not
					// the ones recorded in the control schema.
					SSSchemaDef realSchemaDef = await dynamicSchema.ReadRealSchemaDefAsync(schema, cancellationToken);

					// A null difference means the database already matches the requested schema.
					SSSchemaDef schemaDiff = input.Schema.GetDiffForUpdateFrom(realSchemaDef);
					if (schemaDiff != null)
					{
						// ensure schema in database
						await m_ControlSchema.UpdateSchemaRecord(schema.Id, null, cancellationToken);

						foreach (SSTableDef tableDef in schemaDiff.TableDefs)
						{
							SSTableDef realTableDefOrNull = realSchemaDef.GetTable(tableDef.Name, false);
							// A null real table definition is passed when the table does not exist
							// yet.
							await dynamicSchema.CreateOrUpdateTableAsync(schema.RealName, realTableDefOrNull, tableDef, cancellationToken);
						}
					}

					// A version record is created even when the difference is null, so every new
					// version key is stored.
					SSSchemaDefDiff addedDifference = new SSSchemaDefDiff(schemaDiff);
					string strAddedDifference = Newtonsoft.Json.JsonConvert.SerializeObject(addedDifference, Newtonsoft.Json.Formatting.Indented);
					string strSchema = Newtonsoft.Json.JsonConvert.SerializeObject(input.Schema, Newtonsoft.Json.Formatting.Indented);
					// Stores the applied difference and the full requested schema as indented
					// JSON, along with the main and auto version numbers.
					SchemaVersionRecord schemaVersionRecord = await m_ControlSchema.CreateSchemaVersionRecord(schema.Id, input.Schema.VersionKey.MainVersion, input.Schema.VersionKey.AutoVersion, strAddedDifference, strSchema, cancellationToken);
					schemaVersion = schemaVersionRecord;
					
					m_Schemas.AddVersion(schemaIdentity, schemaVersionRecord);

					output.AddedDifference = addedDifference;
					output.NewSchemaVersionJustCreated = true;

					// Re-reads the real schema after a change, or when none is cached yet, and
					// stores it both in the control record and on the cached schema that LockAsync
					// checks tables against.
					if (schemaDiff != null || schema.RealSchemaDef == null)
					{
						// update enhanced schema
						SSSchemaDef newRealSchemaDef = await dynamicSchema.ReadRealSchemaDefAsync(schema, cancellationToken);
						await m_ControlSchema.UpdateSchemaRecord(schema.Id, newRealSchemaDef, cancellationToken);
						schema.RealSchemaDef = newRealSchemaDef;
					}
				}

				// Counts the versions on the cached schema record, including any version added
				// above.
				output.NumberOfVersions = schema.SchemaVersions.Count;
				return output;
			}
			finally
			{
				m_CmdLocks.DoneDDL(input.Schema.Name, input.Schema.Token, logScope);
			}
		}

		private void GetSchemaVersion(BaseInput input, out SchemaRecord schemaRecord, out SchemaVersionRecord schemaVersionRecord)
		{
			// Data inputs name their schema through the database token and name; a missing schema
			// and a missing version both yield SchemaNeeded.
			SchemaIdentityKey schemaIdentity = new SchemaIdentityKey(input.DatabaseToken, input.DatabaseName);
			schemaRecord = m_Schemas.Get(schemaIdentity);
			
			if (schemaRecord == null) throw new StructuredStorageServerException(StructuredStorageResultCode.SchemaNeeded, "No version of wanted database found.");
			SchemaVersionRecord? tmpSchemaVersionRecord = m_Schemas.FindVersion(schemaIdentity, input.DatabaseVersionKey);
			if (tmpSchemaVersionRecord == null) throw new StructuredStorageServerException(StructuredStorageResultCode.SchemaNeeded, $"Wanted version '{input.DatabaseVersionKey}' of schema is unknown for database.");

			schemaVersionRecord = tmpSchemaVersionRecord.Value;
		}

		private async Task<SqliteDataAccess> CreateDataAccessAsync(BaseInput input, CancellationToken cancellationToken, LogScope logScope)
		{
			GetSchemaVersion(input, out SchemaRecord schemaRecord, out SchemaVersionRecord schemaVersionRecord);

			long? lockIdNum = null;

			// Empty ids are rewritten to null on the input object itself, so later checks only
			// have to test for null.
			input.LockId = string.IsNullOrEmpty(input.LockId) ? null : input.LockId;
			if (input.LockId != null)
			{
				lockIdNum = m_KeyLocks.Find(input.LockId, true);
			}

			Action resetTransactionInactiveTimeout = null;
			TransactionsRecord<SQLiteTransaction> transactionRecord = null;

			input.TransactionId = string.IsNullOrEmpty(input.TransactionId) ? null : input.TransactionId;
			if (input.TransactionId != null)
			{
				// Runs the general clean-up before looking up the transaction, the same call that
				// ProcessCycleAsync makes.
				m_Transactions.CleanUp(null);
				transactionRecord = m_Transactions.GetTransaction(input.TransactionId, true);
				// The closure captures input.TransactionId and is handed to the data access
				// wrapped in a null-safe call, so it does nothing when there is no transaction.
				resetTransactionInactiveTimeout = () => m_Transactions.ResetInactiveTimeout(input.TransactionId);
			}

			// With no transaction the key is null; with one, this is the session access opened by
			// BeginTransactionAsync.
			SqliteAccessHolder accessHolder = await m_DbAccesses.GetSessionAccess(input.TransactionId, transactionRecord == null, cancellationToken, logScope);

			ulong projectLongId;
			if (input.ProjectId.HasValue)
			{
				// Maps the project GUID to its numeric row id. On a cache miss the row is inserted
				// through the same session access, so the insert joins an open transaction.
				projectLongId = await m_Projects.GetOrAdd(input.ProjectId.Value, async () => { return await AddProjectsAsync(accessHolder.Access, input.ProjectId.Value, cancellationToken); }, cancellationToken);
			}
			else
			{
				projectLongId = 1;		// assign root project as last resort
			}

			return new SqliteDataAccess(accessHolder, schemaRecord, schemaVersionRecord,
				lockIdNum, m_CmdLocks, m_KeyLocks, transactionRecord?.Transaction, projectLongId,
				m_LoggerFactory, cancellationToken, logScope, m_StatisticsService, m_ClientSideMode,
				() => resetTransactionInactiveTimeout?.Invoke()
			);
		}

		internal async Task<ulong> AddProjectsAsync(SqliteAccess dbAccess, Guid projectId, CancellationToken cancellationToken)
		{
			// Runs the insert and LAST_INSERT_ROWID in one command, so the scalar result is the
			// new row's id.
			SQLiteCommand cmd = dbAccess.CreateCommandText("INSERT INTO `_project`(project_id) VALUES(@project_id); SELECT LAST_INSERT_ROWID(); ");
			// The GUID is stored in its string form produced by SqliteSchemaConv.
			cmd.Parameters.AddWithValue("@project_id", SqliteSchemaConv.ConvertGuidToString(projectId));
			object obj = await cmd.ExecuteScalarAsync();

			return dbAccess.DBValueAsUlong(obj);
		}

		public async Task<SelectOutput> SelectAsync(SelectInput input, CancellationToken cancellationToken, LogScope logScope = null)
		{
			await PrepareAsync(cancellationToken, logScope);

			// The data access is disposed after each call; an open transaction lives on in
			// m_Transactions.
			using (SqliteDataAccess dataAccess = await CreateDataAccessAsync(input, cancellationToken, logScope))
			{
				return await dataAccess.SelectAsync(input);
			}
		}

		public async Task<InsertOutput> InsertAsync(InsertInput input, CancellationToken cancellationToken, LogScope logScope = null)
		{
			await PrepareAsync(cancellationToken, logScope);

			using (SqliteDataAccess dataAccess = await CreateDataAccessAsync(input, cancellationToken, logScope))
			{
				return await dataAccess.InsertAsync(input);
			}
		}

		public async Task<UpdateOutput> UpdateAsync(UpdateInput input, CancellationToken cancellationToken, LogScope logScope = null)
		{
			await PrepareAsync(cancellationToken, logScope);

			using (SqliteDataAccess dataAccess = await CreateDataAccessAsync(input, cancellationToken, logScope))
			{
				return await dataAccess.UpdateAsync(input);
			}
		}

		public async Task<DeleteOutput> DeleteAsync(DeleteInput input, CancellationToken cancellationToken, LogScope logScope = null)
		{
			await PrepareAsync(cancellationToken, logScope);

			using (SqliteDataAccess dataAccess = await CreateDataAccessAsync(input, cancellationToken, logScope))
			{
				return await dataAccess.DeleteAsync(input);
			}
		}
	}
}
