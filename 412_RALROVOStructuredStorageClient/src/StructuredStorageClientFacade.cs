/*
 * Creates and coordinates structured storage operations for one schema, caching one HTTP client
 * per storage address. Addresses come from static getters registered once for the process: central
 * storage when no project id is given, project storage otherwise. API calls go through
 * CallAPIMethodWithSchemaUploadAsync, which uploads the schema and retries once when the server
 * asks for it. BeginOperationAsync optionally locks tables and builds an SSOperation whose
 * delegates call back into BeginTransactionAsync and unlock. BeginTransactionAsync in turn builds
 * an SSTransaction with commit and rollback delegates bound to the same client and transaction id.
 */
using RALROVO.StatServer.Shared;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Client
{
    public class StructuredStorageClientFacade : IStructuredStorageClientFacadeInternal
    {
        /// <summary>
        /// Passed to each cached client as its HTTP timeout; it is separate from the per-method
        /// timeout, which defaults to 66 seconds.
        /// </summary>
        private const int STRUCTURED_STORAGE_HTTP_TIMEOUT_IN_MS = 30000;

        private SSTables m_Tables;
        public SSTables Tables => m_Tables;
        /// <summary>
        /// Static, so the getter registration below is shared by every facade instance in the
        /// process.
        /// </summary>
        private static object m_StorageUrlGetterLock = new object();
        /// <summary>
        /// Keyed by storage address with case-insensitive comparison, so addresses differing only
        /// in letter case share one client; entries live until Dispose.
        /// </summary>
        private readonly Dictionary<string, StructuredStorageClient> m_Clients;
        private SSSchemaDef m_Schema;
        private SetSchemaInput m_SetSchemaInput;
        private ILogger m_Logger;
        private ILoggerFactory m_LoggerFactory;
        internal SSErrorHandling m_ErrorHandling;
        public SSErrorHandling ErrorHandling => m_ErrorHandling;
        private bool m_LogLocalStorageDetailsIfUsed;
        /// <summary>
        /// Both getters must be registered through RegisterStructureStorage before any client is
        /// requested, otherwise GetClient invokes a null delegate.
        /// </summary>
        private static Func<StructuredStorageIdentification> m_GetCentralStorageIdentification;
        private static Func<Guid, StructuredStorageIdentification> m_GetProjectStorageIdentification;
        /// <summary>
        /// Holds an Environment.TickCount stamp in milliseconds that rate-limits schema version
        /// warnings.
        /// </summary>
        private volatile int m_LastVersionWarnTime;
        private CancellationToken? m_ApplicationStoppingToken;
        private TimeSpan m_DefaultMethodsTimeout;
        private IStatisticsService m_StatisticsService;

        public static void RegisterStructureStorage(Func<StructuredStorageIdentification> getCentralStorageIdentification, Func<Guid, StructuredStorageIdentification> getProjectStorageIdentification)
        {
            lock (m_StorageUrlGetterLock)
            {
                m_GetCentralStorageIdentification = getCentralStorageIdentification;
                m_GetProjectStorageIdentification = getProjectStorageIdentification;
            }
        }

        public static IStructuredStorageClientFacade CreateInstance(SSSchemaDef schema, SSErrorHandling errorHandling, CancellationToken? applicationStoppingToken, TimeSpan? defaultMethodTimeout, ILoggerFactory loggerFactory, IStatisticsService statisticsService, bool logLocalStorageDetailsIfUsed = false)
        {
            return new StructuredStorageClientFacade(schema, errorHandling, applicationStoppingToken, defaultMethodTimeout, loggerFactory, statisticsService, logLocalStorageDetailsIfUsed);
        }

        private static StructuredStorageIdentification GetCentralStorageIdentification()
        {
            lock (m_StorageUrlGetterLock)
            {
                return m_GetCentralStorageIdentification();
            }
        }

        private static StructuredStorageIdentification GetProjectStorageIdentification(Guid projectId)
        {
            lock (m_StorageUrlGetterLock)
            {
                return m_GetProjectStorageIdentification(projectId);
            }
        }

        private StructuredStorageClientFacade(SSSchemaDef schema, SSErrorHandling errorHandling, CancellationToken? applicationStoppingToken, TimeSpan? defaultMethodsTimeout, ILoggerFactory loggerFactory, IStatisticsService statisticsService, bool logLocalStorageDetailsIfUsed = false)
        {
            m_Schema = schema;
            m_ErrorHandling = errorHandling;
            m_ApplicationStoppingToken = applicationStoppingToken;
            // Without a value, each method falls back to a 66-second cancellation timer, applied
            // in CreateLinkedCancellationTokenSourceForMethod.
            m_DefaultMethodsTimeout = defaultMethodsTimeout.HasValue ? defaultMethodsTimeout.Value : TimeSpan.FromSeconds(66);
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<StructuredStorageClientFacade>();
            m_LogLocalStorageDetailsIfUsed = logLocalStorageDetailsIfUsed;
            m_StatisticsService = statisticsService;
            // Built once and reused for every schema upload in CallAPIMethodWithSchemaUploadAsync.
            m_SetSchemaInput = new SetSchemaInput { Schema = m_Schema };

            // create clients
            m_Clients = new Dictionary<string, StructuredStorageClient>(StringComparer.InvariantCultureIgnoreCase);

            // SSTables
            m_Tables = new SSTables(schema, this, m_LoggerFactory);
        }

        public void Dispose()
        {
            // Disposes every cached client. The dictionary is then cleared, so a later GetClient
            // call would create new clients.
            foreach (var kvp in m_Clients)
            {
                kvp.Value.Dispose();
            }

            m_Clients.Clear();
        }

        private StructuredStorageClient GetClient(Guid? projectId)
        {
            // The address is looked up on every call, so a getter that starts returning another
            // address makes the next call create and cache a second client.
            var id = projectId == null ? m_GetCentralStorageIdentification() : m_GetProjectStorageIdentification(projectId.Value);
            // The dictionary is locked, so concurrent first calls for a new address share one client.
            lock (m_Clients)
            {
                if (!m_Clients.TryGetValue(id.Address, out var client))
                {
                    client = new StructuredStorageClient(m_Schema, id.Address, id.Id, m_LoggerFactory, m_StatisticsService, m_LogLocalStorageDetailsIfUsed, timeoutInMiliseconds: STRUCTURED_STORAGE_HTTP_TIMEOUT_IN_MS);
                    m_Clients.Add(id.Address, client);
                }
                return client;
            }
        }

        public CancellationTokenSource CreateLinkedCancellationTokenSourceForMethod(CancellationToken? clientCancellationToken)
        {
            // A missing or default caller token is replaced by a timer token, so every method has
            // a bound; with no arguments it cancels after 66 seconds.
            if (clientCancellationToken == null || clientCancellationToken == default(CancellationToken))
                clientCancellationToken = new CancellationTokenSource(m_DefaultMethodsTimeout).Token;
            // The result is linked to the application stopping token only when one was given.
            // Either way the caller owns the returned source and must dispose it.
            if(m_ApplicationStoppingToken == null || m_ApplicationStoppingToken == default(CancellationToken))
                return CancellationTokenSource.CreateLinkedTokenSource(clientCancellationToken.Value);
            return CancellationTokenSource.CreateLinkedTokenSource(m_ApplicationStoppingToken.Value, clientCancellationToken.Value);
        }

        public void CheckServerSchemaVersion(BaseInput input, BaseOutput output)
        {
            // Example: with the last stamp at 10,000 ms, a call at 50,000 returns at once. A call
            // at 70,000 passes and moves the stamp to 70,000, whether or not a warning is logged.
            if (Environment.TickCount < m_LastVersionWarnTime + 60 * 1000) // warn max one per minute
                return;
            m_LastVersionWarnTime = Environment.TickCount;
            if (output != null && output.HigherServerSchemaVersion.HasValue)
            {
                m_Logger?.LogWarning("Server has higher version ({0}) of schema '{1}' than client ({2}).", output.HigherServerSchemaVersion.Value, input.DatabaseName, input.DatabaseVersionKey.MainVersion);
            }
        }

        private static void ThrowResult<T>(string ctxError, StructuredStorageMethodClientResult<T> result)
        {
            // Always throws, whatever the error handling mode. The context text is put in front of
            // the server's error message, and the code and source are kept.
            var res = result.Result;
            if (!string.IsNullOrEmpty(ctxError))
                res = new StructuredStorageResult(res.Code, res.CodeText, res.Source, res.StructuredStorageCode, ctxError + res.ErrorMessage);
            throw new StructuredStorageException(res);
        }

        public async Task<StructuredStorageMethodClientResult<TResp>> CallAPIMethodWithSchemaUploadAsync<TResp>(Func<IStructuredStorageClient, Task<StructuredStorageMethodClientResult<TResp>>> method, Guid? projectId, CancellationToken? clientCancellationToken)
        {
            // The linked token is checked between steps and passed to the schema upload, while the
            // method delegate carries whatever token it captured. The source is disposed on
            // return.
            var cancellationTokenSource = CreateLinkedCancellationTokenSourceForMethod(clientCancellationToken);
            try
            {
                var cancellationToken = cancellationTokenSource.Token;
                var client = GetClient(projectId);
                var methodResult = await method(client);
                // Example: a first call answered with SchemaNeeded leads to one schema upload and
                // a single repeat of the same call. A second SchemaNeeded throws instead of
                // looping.
                if (methodResult.Result.Code == (int)StructuredStorageResultCode.SchemaNeeded)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var uploadSchemaResult = await client.SetSchemaAsync(m_SetSchemaInput, cancellationToken);
                    if (!uploadSchemaResult.IsOK)
                    {
                        // A SchemaNeeded code in the upload response itself adds an extra sentence
                        // to the message.
                        var ctxError = "Error after upload schema. " +
                            (uploadSchemaResult.Result.Code == (int)StructuredStorageResultCode.SchemaNeeded ? "Response code 'SchemaNeeded' is not expected in upload schema response. " : string.Empty);
                        ThrowResult<SetSchemaOutput>(ctxError, uploadSchemaResult);
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    methodResult = await method(client);
                    if (methodResult.Result.Code == (int)StructuredStorageResultCode.SchemaNeeded)
                    {
                        ThrowResult("Response code 'SchemaNeeded' is not expected after upload schema and second call of API method. ", methodResult);
                    }
                }
                return methodResult;
            }
            finally
            {
                cancellationTokenSource.Dispose();
            }
        }

        public async Task<StructuredStorageCheckResult> WaitToReadinessAsync(Guid? projectId, CancellationToken? cancellationToken = default)
        {
            var client = GetClient(projectId);
            // The linked source bounds the wait by the caller token or the default method timeout,
            // and by application shutdown; it is disposed once the check returns.
            var cancellationTokenSource = CreateLinkedCancellationTokenSourceForMethod(cancellationToken);
            try
            {
                return await client.CheckStatus(true, TimeSpan.FromSeconds(1), cancellationTokenSource.Token);
            }
            finally
            {
                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Both public entry points forward to BeginOperationAsync; a null project id selects
        /// central storage.
        /// </summary>
        public async Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForCentralStorageAsync(string[] tablesToSharedLock = null, string[] tablesToExclusiveLock = null, CancellationToken? cancellationToken = default) => await BeginOperationAsync(null, tablesToSharedLock, tablesToExclusiveLock, cancellationToken);
        public async Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForProjectStorageAsync(Guid projectId, string[] tablesToSharedLock = null, string[] tablesToExclusiveLock = null, CancellationToken? cancellationToken = default) => await BeginOperationAsync(projectId, tablesToSharedLock, tablesToExclusiveLock, cancellationToken);

        /// <summary>
        /// Check tables existence
        /// </summary>
        /// <param name="errMessage">prefix of error message if tables doesn't exist</param>
        private void CheckTablesExistence(string errMessage, string[] tables)
        {
            if (tables != null)
            {
                foreach (var tableName in tables)
                {
                    try
                    {
                        // The indexer lookup serves only to throw for an unknown name. Its message
                        // is appended to errMessage, and any exception type becomes a plain
                        // Exception.
                        var t = Tables[tableName];
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"{errMessage} {ex.Message}");
                    }
                }
            }
        }

        private async Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationAsync(Guid? projectId, string[] tablesToSharedLock, string[] tablesToExclusiveLock, CancellationToken? cancellationToken = default)
        {

            const string errMessage = "Bad values in tables to lock argument/s.";
            // Table names are checked locally before any network call, so a bad name throws before
            // a cancellation source or client is created.
            CheckTablesExistence(errMessage, tablesToSharedLock);
            CheckTablesExistence(errMessage, tablesToExclusiveLock);


            // This source is handed to the SSOperation, which disposes it in EndOperation. Its
            // token also feeds the lock call and the transaction delegate.
            var cancellationTokenSource = CreateLinkedCancellationTokenSourceForMethod(cancellationToken);
            var cancellationTokenValue = cancellationTokenSource.Token;
            var client = GetClient(projectId);

            string lockId = null;
            // Only a non-empty table list triggers a lock request. With none, the operation has no
            // lock id and no unlock delegate.
            var shouldLock = tablesToSharedLock?.Length > 0 || tablesToExclusiveLock?.Length > 0;

            StructuredStorageMethodClientResult<LockOutput> lockResult = null;
            Func<TimeSpan, Task<StructuredStorageMethodClientResult<UnlockOutput>>> unlock = null;

            if (shouldLock)
            {
                var input = new LockInput
                {
                    DatabaseToken = m_Schema.Token,
                    DatabaseName = m_Schema.Name,
                    DatabaseVersionKey = m_Schema.VersionKey,
                    ProjectId = projectId,
                    TablesToSharedLock = tablesToSharedLock,
                    TablesToExclusiveLock = tablesToExclusiveLock
                };
                // The lambda ignores its client argument and uses the client captured above;
                // schema upload and retry still apply to the lock call.
                lockResult = await CallAPIMethodWithSchemaUploadAsync(async apiClient => await client.LockAsync(input, cancellationTokenValue), projectId, cancellationTokenValue);
                if (m_ErrorHandling == SSErrorHandling.ThrowByFacade)
                {
                    StructuredStorageException.ThrowOnStructuredStorageFailedResult(lockResult);
                }
                // When the lock fails and no exception was thrown, the operation is still built,
                // without a lock id or unlock delegate, and returned inside the failed result.
                if (lockResult.IsOK)
                {
                    lockId = lockResult.Data.LockId;
                    // The unlock request gets its own token from the operation's UnlockTimeout, so
                    // it does not depend on the operation's cancellation source, which
                    // EndOperation disposes after unlocking.
                    unlock = async (TimeSpan unlockTimeout) => await client.UnlockAsync(new UnlockInput { LockId = lockResult.Data.LockId }, new CancellationTokenSource(unlockTimeout).Token);
                }
                else
                    unlock = null;
            }

            // The transaction delegate closes over the operation's token, which is then used for
            // the begin and commit calls of transactions started from this operation.
            Func<ISSOperation, Task<StructuredStorageMethodClientResult<ISSTransaction>>> beginTransaction = async (ISSOperation op) => await BeginTransactionAsync(op, cancellationTokenValue);
            var operation = new SSOperation(this, lockId, unlock, beginTransaction, projectId, cancellationTokenSource, tablesToSharedLock, tablesToExclusiveLock);

            // A lock result keeps its code and message while its data is replaced by the
            // operation. Without locking, a client-side OK result is built instead.
            if (lockResult != null)
                return lockResult.TransformTo<ISSOperation>(o => operation);

            return new StructuredStorageMethodClientResult<ISSOperation>(StructuredStorageResultSource.Client, 0, "OK", null, operation);
        }

        private async Task<StructuredStorageMethodClientResult<ISSTransaction>> BeginTransactionAsync(ISSOperation operation, CancellationToken cancellationToken)
        {
            // The client is resolved again from the operation's project id. The operation's lock
            // id, null when nothing was locked, goes into the request.
            var client = GetClient(operation.ProjectId);
            var input = new BeginTransactionInput
            {
                DatabaseName = m_Schema.Name,
                DatabaseToken = m_Schema.Token,
                DatabaseVersionKey = m_Schema.VersionKey,
                TransactionId = null,
                LockId = operation.LockId,
                ProjectId = operation.ProjectId
            };
            var result = await CallAPIMethodWithSchemaUploadAsync(async apiClient => await client.BeginTransactionAsync(input, cancellationToken), operation.ProjectId, cancellationToken);
            if (m_ErrorHandling == SSErrorHandling.ThrowByFacade)
            {
                StructuredStorageException.ThrowOnStructuredStorageFailedResult(result);
            }
            ISSTransaction transaction = null;
            if (result.IsOK)
            {
                var transactionId = result.Data.TransactionId;
                // The commit and rollback delegates capture this client and transaction id; commit
                // uses the operation's token.
                transaction = new SSTransaction(this, operation, transactionId,
                    async () =>
                    {
                        var commitInput = new CommitTransactionInput
                        {
                            TransactionId = transactionId
                        };
                        return await client.CommitTransactionAsync(commitInput, cancellationToken);
                    },
                    async () =>
                    {
                        var rollbackInput = new RollbackTransactionInput
                        {
                            TransactionId = transactionId
                        };
                        // Rollback uses its own two-minute token, so it can run even after the
                        // operation's token has been cancelled.
                        var ct = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
                        return await client.RollbackTransactionAsync(rollbackInput, ct);
                    });
            }
            else
            {
                // A failed begin still yields a transaction object, with no id and no delegates,
                // which the failed result carries as its data.
                transaction = new SSTransaction(this, operation, null, null, null);
            }
            return result.TransformTo(o => transaction);
        }
    }
}
