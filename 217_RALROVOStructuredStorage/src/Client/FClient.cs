/*
 * Gives callers one entry point to structured storage servers. A static registration supplies
 * delegates that map either the central store or a project id to an address and id, and each
 * facade caches one StructuredStorageClient per address. API calls go through
 * CallAPIMethodWithSchemaUploadAsync, which uploads the facade's schema and retries once when the
 * server answers with the schema-needed code. BeginOperation methods optionally lock tables, then
 * wrap the lock id, an unlock delegate, a linked cancellation source and a transaction starter in
 * an SSOperation. The operation's BeginTransactionAsync goes back through the facade to build an
 * SSTransaction whose commit and rollback delegates are bound to the same client, and EndOperation
 * releases the lock and disposes the operation's cancellation source.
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
     /// <summary>
     /// Client facade of structured storage. Facade provide mapping between central/project structured storages and StructuerdStorageClient, this can help with sharding etc.
     /// </summary>
     public class StructuredStorageClientFacade : IStructuredStorageClientFacadeInternal, IStructuredStorageClientFacade, IDisposable
     {
          /// <summary>
          /// Response code compared against API results; on a match
          /// CallAPIMethodWithSchemaUploadAsync uploads m_SetSchemaInput and repeats the call once.
          /// </summary>
          private const int SchemaNeeded = 100;
          /// <summary>
          /// Success code used when an operation result is built locally, without any server call.
          /// </summary>
          private const int Ok = 0;

          /// <summary>
          /// Table accessors built over this facade; BeginOperationAsync also uses its indexer to
          /// reject unknown table names before locking.
          /// </summary>
          private SSTables m_Tables;
          /// <summary>
          /// Clients cached by storage address with case-insensitive keys, so addresses differing
          /// only in letter case share one client; GetClient guards access by locking the
          /// dictionary itself.
          /// </summary>
          private readonly Dictionary<string, StructuredStorageClient> m_Clients;
          private SSSchemaDef m_Schema;
          /// <summary>
          /// Built once from m_Schema in the constructor and reused for every schema upload.
          /// </summary>
          private SetSchemaInput m_SetSchemaInput;
          private ILogger m_Logger;
          private ILoggerFactory m_LoggerFactory;
          /// <summary>
          /// Chooses whether failed results throw or come back in the output; read here and by
          /// SSOperation through the ErrorHandling property.
          /// </summary>
          internal SSErrorHandling m_ErrorHandling;
          private bool m_LogLocalStorageDetailsIfUsed;
          /// <summary>
          /// Static, so one registration serves every facade instance in the process, and a later
          /// registration replaces it for all of them.
          /// </summary>
          private static Func<StructuredStorageIdentification> m_GetCentralStorageIdentification;
          private static Func<Guid, StructuredStorageIdentification> m_GetProjectStorageIdentification;
          /// <summary>
          /// Null or default means no application-wide cancellation is linked into method tokens.
          /// </summary>
          private CancellationToken? m_ApplicationStoppingToken;
          /// <summary>
          /// Applied only when a caller supplies no usable token of its own.
          /// </summary>
          private TimeSpan m_DefaultMethodsTimeout;
          private IStatisticsService m_StatisticsService;
          /// <summary>
          /// Guards reads and writes of the two static identification delegates.
          /// </summary>
          private static object m_StorageUrlGetterLock = new object();

          // Public
          public SSTables Tables { get { return m_Tables; } }
          public SSErrorHandling ErrorHandling { get { return m_ErrorHandling; } }

          /// <summary>
          /// Register to be able get identification (id and url) of central or project structured storage. This must be call once before use of the functionality of this library.
          /// </summary>
          /// <param name="getCentralStorageIdentification">Return id and url of central storage.</param>
          /// <param name="getProjectStorageIdentification">Return id and url of project storage with specified id.</param>
          public static void RegisterStructureStorage(
               Func<StructuredStorageIdentification> getCentralStorageIdentification,
               Func<Guid, StructuredStorageIdentification> getProjectStorageIdentification
          )
          {
               // Both delegates are swapped under one lock, so a reader holding the same lock
               // never sees one new and one old delegate.
               lock (m_StorageUrlGetterLock)
               {
                    m_GetCentralStorageIdentification = getCentralStorageIdentification;
                    m_GetProjectStorageIdentification = getProjectStorageIdentification;
               }
          }

          /// <summary>
          /// Create instance of facade. Facade is able access more instances of structured storage, central and/or project storages.
          /// </summary>
          /// <param name="schema">Schema of database filled to 'Name', 'Token' and 'VersionKey' properties. This schema is upload if structured storage instance not contains sam eschema.</param>
          /// <param name="errorHandling">How interface to errors is thouwing ThrowException or ReturnInOutput.</param>
          /// <param name="applicationStoppingToken">Application stopping token. Cancel every client call if cancelled.</param>
          /// <param name="defaultMethodTimeout">Default timeout for every called method. Method can use more restrictite timeout also.</param>
          /// <param name="loggerFactory">Logger factory.</param>
          public static IStructuredStorageClientFacade CreateInstance
              (SSSchemaDef schema,
              SSErrorHandling errorHandling,
              CancellationToken? applicationStoppingToken,
              TimeSpan? defaultMethodTimeout,
              ILoggerFactory loggerFactory,
              IStatisticsService statisticsService,
              bool logLocalStorageDetailsIfUsed = false
          )
          {
               // The constructor does not invoke the identification delegates; they are first used
               // when a client is resolved, so registration may also happen after the instance is
               // created.
               return new StructuredStorageClientFacade(schema, errorHandling, applicationStoppingToken, defaultMethodTimeout, loggerFactory, statisticsService, logLocalStorageDetailsIfUsed);
          }

          /// <summary>
          /// Invokes the registered central delegate while holding the lock; if nothing was
          /// registered, invoking the null delegate throws NullReferenceException.
          /// </summary>
          private static StructuredStorageIdentification GetCentralStorageIdentification()
          {
               lock (m_StorageUrlGetterLock)
               {
                    return m_GetCentralStorageIdentification();
               }
          }

          /// <summary>
          /// Same as the central getter, but passes the project id to the registered project
          /// delegate.
          /// </summary>
          private static StructuredStorageIdentification GetProjectStorageIdentification(Guid projectId)
          {
               lock (m_StorageUrlGetterLock)
               {
                    return m_GetProjectStorageIdentification(projectId);
               }
          }

          private StructuredStorageClientFacade(SSSchemaDef schema,
              SSErrorHandling errorHandling,
              CancellationToken? applicationStoppingToken,
              TimeSpan? defaultMethodsTimeout,
              ILoggerFactory loggerFactory,
              IStatisticsService statisticsService,
              bool logLocalStorageDetailsIfUsed = false)
          {
               m_Schema = schema;
               m_ErrorHandling = errorHandling;
               m_ApplicationStoppingToken = applicationStoppingToken;
               m_DefaultMethodsTimeout = defaultMethodsTimeout.HasValue ? defaultMethodsTimeout.Value : TimeSpan.FromSeconds(66); // 66 seconds is default value for not set this parameter.
               m_LoggerFactory = loggerFactory;
               // The logger stays null when no factory is given, which is why every log call here
               // uses the null-conditional operator.
               m_Logger = loggerFactory?.CreateLogger<StructuredStorageClientFacade>();
               m_LogLocalStorageDetailsIfUsed = logLocalStorageDetailsIfUsed;
               m_StatisticsService = statisticsService;

               m_SetSchemaInput = new SetSchemaInput()
               {
                    Schema = m_Schema
               };

               m_Clients = new Dictionary<string, StructuredStorageClient>(StringComparer.InvariantCultureIgnoreCase);

               // SSTables receives this facade as its client, so table operations route back
               // through it.
               m_Tables = new SSTables(schema: schema, client: this, loggerFactory: m_LoggerFactory);
          }

          /// <summary>
          /// Disposes every cached client and empties the cache; a later GetClient call builds
          /// fresh clients.
          /// </summary>
          public void Dispose()
          {
               foreach (var k in m_Clients)
               {
                    k.Value.Dispose();
               }
               m_Clients.Clear();
          }

          private StructuredStorageClient GetClient(Guid? projectId)
          {
               // Invokes the registered delegates directly: a null projectId selects the central
               // storage, otherwise the project storage for that id. RegisterStructureStorage must
               // have run first, or invoking the null delegate throws.
               var identification = !projectId.HasValue ? m_GetCentralStorageIdentification() : m_GetProjectStorageIdentification(projectId.Value);

               StructuredStorageClient result;
               lock (m_Clients)
               {
                    // Lookup and insert happen under one lock, so concurrent callers asking for
                    // the same address end up sharing a single client instead of creating two.
                    if (!m_Clients.TryGetValue(identification.Address, out result))
                    {
                         // The clientId comes from the first identification seen for this address;
                         // later identifications with the same address reuse this client even if
                         // their Id differs.
                         result = new StructuredStorageClient(schema: m_Schema, baseUrl: identification.Address, clientId: identification.Id,
                             loggerFactory: m_LoggerFactory, statisticsService: m_StatisticsService, logLocalStorageDetailsIfUsed: m_LogLocalStorageDetailsIfUsed);
                         m_Clients.Add(identification.Address, result);
                    }
               }
               return result;
          }

          /// <summary>
          /// Create cancellation token source that be linked to cancellation tokens specified like parameter (if specified) and application stopping token (if specified).
          /// </summary>
          /// <param name="clientCancellationToken">Create token will be linked to this token (if specifed).</param>
          public CancellationTokenSource CreateLinkedCancellationTokenSourceForMethod(CancellationToken? clientCancellationToken)
          {
               // A missing token and CancellationToken.None, which equals default, are treated
               // alike: the method gets a token that cancels itself after m_DefaultMethodsTimeout,
               // which is 66 seconds unless configured. A token supplied by the caller is used as
               // is, with no default timeout added.
               if (!clientCancellationToken.HasValue || clientCancellationToken == default(CancellationToken))
               {
                    clientCancellationToken = new CancellationTokenSource(m_DefaultMethodsTimeout).Token;
               }

               // Without an application stopping token, only the method token is linked; otherwise
               // the returned source cancels when either token fires. The caller owns the returned
               // source and must dispose it, as the using blocks and SSOperation do.
               if (!m_ApplicationStoppingToken.HasValue || m_ApplicationStoppingToken == default(CancellationToken))
               {
                    return CancellationTokenSource.CreateLinkedTokenSource(clientCancellationToken.Value);
               }
               return CancellationTokenSource.CreateLinkedTokenSource(m_ApplicationStoppingToken.Value, clientCancellationToken.Value);
          }

          // Send warning to log if server uses higher version of schema than client
          private volatile int m_LastVersionWarnTime = 0;
          /// <summary>
          /// Throttles to one check per 60,000 ms of Environment.TickCount. The stamp is updated
          /// before the output is inspected, so even a call without a version mismatch suppresses
          /// checks for the next minute. Example: a call at tick 10,000 sets the stamp, and a call
          /// at tick 50,000 returns early because 50,000 &lt; 70,000. With the initial stamp of
          /// zero, calls made before the tick count reaches 60,000 are skipped as well.
          /// </summary>
          public void CheckServerSchemaVersion(BaseInput input, BaseOutput output)
          {
               if (Environment.TickCount < m_LastVersionWarnTime + 60 * 1000) return;
               m_LastVersionWarnTime = Environment.TickCount;

               if (output?.HigherServerSchemaVersion.HasValue == true)
               {
                    m_Logger?.LogWarning("Server has higher version ({0}) of schema '{1}' than client ({2}).", output.HigherServerSchemaVersion.Value, input.DatabaseName, input.DatabaseVersionKey.MainVersion);
               }
          }

          /// <summary>
          /// Always throws. A non-empty ctxError is prepended to the server's error message, while
          /// code, code text, source and storage code stay unchanged.
          /// </summary>
          private static void ThrowResult<T>(string ctxError, StructuredStorageMethodClientResult<T> result)
          {
               var r = result.Result;
               if (!string.IsNullOrEmpty(ctxError))
               {
                    r = new StructuredStorageResult(r.Code, r.CodeText, r.Source, r.StructuredStorageCode, ctxError + r.ErrorMessage);
               }
               throw new StructuredStorageException(r);
          }

          /// <summary>
          /// Call API method request notice SchemaNeeded request.
          /// </summary>
          /// <typeparam name="TResp">Type of response of called method.</typeparam>
          /// <param name="method">Method request called.</param>
          /// <param name="projectId">Id of project with project storage to call method.</param>
          /// <param name="clientCancellationToken">Client cancellation token for linked cancellation token.</param>
          public async Task<StructuredStorageMethodClientResult<TResp>> CallAPIMethodWithSchemaUploadAsync<TResp>(
              Func<IStructuredStorageClient, Task<StructuredStorageMethodClientResult<TResp>>> method,
              Guid? projectId,
              CancellationToken? clientCancellationToken)
          {
               // The linked token only guards the schema upload and the gaps between calls; method
               // receives just the client, so any token for the API call itself must be captured
               // by the lambda.
               using (var linkedCancellationTokenSource = CreateLinkedCancellationTokenSourceForMethod(clientCancellationToken))
               {
                    CancellationToken cancellationToken = linkedCancellationTokenSource.Token;
                    StructuredStorageMethodClientResult<TResp> result;
                    var client = GetClient(projectId);

                    // Results with any code other than SchemaNeeded are returned as they are,
                    // whatever the error handling mode.
                    result = await method(client);

                    if (result.Result.Code == SchemaNeeded)
                    {
                         cancellationToken.ThrowIfCancellationRequested();
                         // Upload then retry: there is at most one upload and one repeat per call.
                         // Failures on this path throw StructuredStorageException even in
                         // ReturnInOutput mode.
                         var setSchemaResult = await client.SetSchemaAsync(m_SetSchemaInput, cancellationToken);
                         if (setSchemaResult.IsOK == false)
                         {
                              // The extra text flags the case where the upload response itself
                              // came back as SchemaNeeded.
                              ThrowResult("Error after upload schema. " + (setSchemaResult.Result.Code == SchemaNeeded ? "Response code 'SchemaNeeded' is not expected in upload schema response. " : String.Empty), setSchemaResult);
                         }
                         cancellationToken.ThrowIfCancellationRequested();
                         result = await method(client);
                         // A second SchemaNeeded after a successful upload is treated as an error
                         // instead of triggering another upload.
                         if (result.Result.Code == SchemaNeeded)
                         {
                              ThrowResult("Response code 'SchemaNeeded' is not expected after upload schema and second call of API method. ", result);
                         }
                    }
                    return result;
               }
          }

          /// <summary>
          /// Resolves the client first, then asks it to check status while waiting. A one-second
          /// timeout value is passed to CheckStatus, and the linked token bounds the whole wait;
          /// with no token given, that is the default method timeout.
          /// </summary>
          public async Task<StructuredStorageCheckResult> WaitToReadinessAsync(Guid? projectId, CancellationToken? cancellationToken = null)
          {
               var client = GetClient(projectId);

               using (var linkedCancellationTokenSource = CreateLinkedCancellationTokenSourceForMethod(cancellationToken))
               {
                    return await client.CheckStatus(wait: true, timeout: TimeSpan.FromSeconds(1d), cancellationToken: linkedCancellationTokenSource.Token);
               }
          }

          // Methods take care about structured storage operations (using it by off call using-reference) and call method in it.

          public async Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForCentralStorageAsync(
              string[] tablesToSharedLock = null,
              string[] tablesToExclusiveLock = null,
              CancellationToken? cancellationToken = null)
          {
               // Central storage is selected by passing a null project id, which GetClient maps to
               // the central identification.
               return await BeginOperationAsync(projectId: null, tablesToSharedLock: tablesToSharedLock, tablesToExclusiveLock: tablesToExclusiveLock, cancellationToken: cancellationToken);
          }
          public async Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationForProjectStorageAsync(
              Guid projectId,
              string[] tablesToSharedLock = null,
              string[] tablesToExclusiveLock = null,
              CancellationToken? cancellationToken = null)
          {
               return await BeginOperationAsync(projectId: projectId, tablesToSharedLock: tablesToSharedLock, tablesToExclusiveLock: tablesToExclusiveLock, cancellationToken: cancellationToken);
          }

          /// <summary>
          /// Reads Tables[name] for each entry only to see whether the indexer throws. Any
          /// exception becomes a plain Exception whose message is errMessage followed by the
          /// original message. A null array is accepted and passes without checks.
          /// </summary>
          private void CheckTablesExistence(string errMessage, string[] tables)
          {
               if (tables != null)
               {
                    foreach (var t in tables)
                    {
                         try
                         {
                              var table = Tables[t];
                         }
                         catch (Exception ex)
                         {
                              throw new Exception(string.Format("{0} {1}", errMessage, ex.Message));
                         }
                    }
               }
          }

          private async Task<StructuredStorageMethodClientResult<ISSOperation>> BeginOperationAsync(
              Guid? projectId,
              string[] tablesToSharedLock,
              string[] tablesToExclusiveLock,
              CancellationToken? cancellationToken = null)
          {
               var errMessage = "Bad values in tables to lock argument/s.";
               // Validation runs before any token source or client is created, so bad names fail
               // without contacting a server.
               CheckTablesExistence(errMessage, tablesToSharedLock);
               CheckTablesExistence(errMessage, tablesToExclusiveLock);

               // Not disposed here: ownership passes to the SSOperation, whose EndOperation
               // disposes it. The same token is later captured by the lock call, by the
               // transaction starter and, through it, by commit.
               var linkedCancellationTokenSource = CreateLinkedCancellationTokenSourceForMethod(cancellationToken);
               CancellationToken linkedCancellationToken = linkedCancellationTokenSource.Token;
               var client = GetClient(projectId);
               string lockId = null;
               StructuredStorageMethodClientResult<LockOutput> lockResult = null;

               // A lock request is sent only when at least one table is listed; with both arrays
               // null or empty, the operation runs without a server-side lock.
               if (tablesToSharedLock?.Length > 0 || tablesToExclusiveLock?.Length > 0)
               {
                    var input = new LockInput()
                    {
                         DatabaseToken = m_Schema.Token,
                         DatabaseName = m_Schema.Name,
                         DatabaseVersionKey = m_Schema.VersionKey,
                         ProjectId = projectId,
                         TablesToSharedLock = tablesToSharedLock,
                         TablesToExclusiveLock = tablesToExclusiveLock
                    };
                    // Passing linkedCancellationToken as the client token links a further source
                    // to it. The lambda ignores its storageClient argument and calls the client
                    // resolved above.
                    lockResult = await CallAPIMethodWithSchemaUploadAsync(projectId: projectId, clientCancellationToken: linkedCancellationToken, method: async (storageClient) =>
                    {
                         return await client.LockAsync(input, linkedCancellationToken);
                    });

                    // In ThrowException mode a failed lock throws here. In ReturnInOutput mode
                    // execution continues and an operation without lock id or unlock delegate is
                    // still built, with the failure carried in the returned result.
                    if (m_ErrorHandling == SSErrorHandling.ThrowException)
                    {
                         StructuredStorageException.ThrowOnStructuredStorageFailedResult(lockResult);
                    }

                    if (lockResult.IsOK)
                    {
                         lockId = lockResult.Data.LockId;
                    }
               }

               // The unlock delegate exists only after a successful lock. It builds its own
               // timeout source from the timeout it is given rather than using the operation
               // token, so unlocking still works after the operation token has been cancelled.
               ISSOperation operation = new SSOperation(clientFacade: this,
                   lockId: lockId,
                   unlock: lockResult?.IsOK == true ? new Func<TimeSpan, Task<StructuredStorageMethodClientResult<UnlockOutput>>>(
                    async (unlockTimeout) =>
                    {
                         var unlockInput = new UnlockInput
                         {
                              LockId = lockResult.Data.LockId
                         };
                         using (var cancellationTokenSource = new CancellationTokenSource(unlockTimeout))
                         {
                              var r = await client.UnlockAsync(unlockInput, cancellationTokenSource.Token);
                              return r;
                         }
                    }
                   ) : null,
                   beginTransaction: new Func<ISSOperation, Task<StructuredStorageMethodClientResult<ISSTransaction>>>(
                    async (op) =>
                    {
                         return await BeginTransactionAsync(op, linkedCancellationToken);
                    }
                   ),
                   projectId: projectId,
                   cancellationTokenSource: linkedCancellationTokenSource,
                   tablesToSharedLock: tablesToSharedLock,
                   tablesToExclusiveLock: tablesToExclusiveLock
               );

               // When a lock was attempted, its code and text carry over to the returned result
               // through TransformTo; without a lock, a local OK result with code 0 wraps the
               // operation.
               if (lockResult != null)
               {
                    return lockResult.TransformTo(o => operation);
               }
               else
               {
                    var operationResult = new StructuredStorageMethodClientResult<ISSOperation>(StructuredStorageResultSource.StructuredStorageClient, Ok, "OK", null, operation);
                    return operationResult;
               }
          }

          /// <summary>
          /// Builds a begin request carrying the operation's lock id and project id and sends it
          /// through the schema-upload path, resolving the client from the operation's project id.
          /// </summary>
          private async Task<StructuredStorageMethodClientResult<ISSTransaction>> BeginTransactionAsync(ISSOperation operation, CancellationToken cancellationToken)
          {
               var client = GetClient(operation.ProjectId);
               var input = new BeginTransactionInput()
               {
                    DatabaseName = m_Schema.Name,
                    DatabaseToken = m_Schema.Token,
                    DatabaseVersionKey = m_Schema.VersionKey,
                    TransactionId = null,
                    LockId = operation.LockId,
                    ProjectId = operation.ProjectId
               };

               var result = await CallAPIMethodWithSchemaUploadAsync(projectId: operation.ProjectId, clientCancellationToken: cancellationToken, method: async (storageClient) =>
               {
                    return await client.BeginTransactionAsync(input, cancellationToken);
               });

               // In throw mode a failed begin surfaces here; otherwise the failure travels in the
               // returned result.
               if (m_ErrorHandling == SSErrorHandling.ThrowException)
               {
                    StructuredStorageException.ThrowOnStructuredStorageFailedResult(result);
               }

               ISSTransaction transaction = null;

               if (result.IsOK)
               {
                    string transactionId = result.Data.TransactionId;

                    // Commit and rollback delegates capture the client and the transaction id.
                    // Commit uses the operation's token, so it fails once the operation is
                    // cancelled or has timed out. Rollback builds its own two-minute token and can
                    // still run after that.
                    transaction = new SSTransaction(this, operation, transactionId,
                        commitTransaction: async () =>
                        {
                             var commitInput = new CommitTransactionInput
                             {
                                  TransactionId = transactionId
                             };
                             var r = await client.CommitTransactionAsync(commitInput, cancellationToken);
                             return r;
                        },
                        rollbackTransaction: async () =>
                        {
                             var rollbackInput = new RollbackTransactionInput
                             {
                                  TransactionId = transactionId
                             };
                             var rTimeout = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
                             var r = await client.RollbackTransactionAsync(rollbackInput, rTimeout);
                             return r;
                        }
                    );
               }
               else
               {
                    // On failure the transaction has no id and no commit or rollback delegates;
                    // the caller learns of the failure from the result code.
                    transaction = new SSTransaction(this, operation, null, null, null);
               }
               return result.TransformTo(o => transaction);
          }
     }

     /// <summary>
     /// Implementation of ISSOperation. End of the life of this object (end operation) is reflected by unlocking tables write locks.
     /// </summary>
     public class SSOperation : ISSOperation, ISSContext
     {
          /// <summary>
          /// Code for the locally built result returned when there is nothing to unlock.
          /// </summary>
          private const int Ok = 0;

          private string m_LockId;
          private Guid? m_ProjectId;
          private IReadOnlyCollection<string> m_TablesToSharedLock;
          private IReadOnlyCollection<string> m_TablesToExclusiveLock;
          /// <summary>
          /// Owned by this operation: supplied by the facade, then disposed and set to null by
          /// EndOperation.
          /// </summary>
          private CancellationTokenSource m_CancellationTokenSource;
          /// <summary>
          /// Set only when the facade obtained a lock; cleared after an unlock that did not throw,
          /// so a repeated call sends no further unlock.
          /// </summary>
          private Func<TimeSpan, Task<StructuredStorageMethodClientResult<UnlockOutput>>> m_Unlock;
          private Func<ISSOperation, Task<StructuredStorageMethodClientResult<ISSTransaction>>> m_BeginTransaction;
          internal IStructuredStorageClientFacade m_ClientFacade;
          /// <summary>
          /// Defaults to 30 seconds; it is passed to the unlock delegate, which builds its own
          /// timeout source from it.
          /// </summary>
          private TimeSpan m_UnlockTimeout = TimeSpan.FromSeconds(30d);

          public string LockId { get { return m_LockId; } }
          public Guid? ProjectId { get { return m_ProjectId; } }
          public IReadOnlyCollection<string> TablesToSharedLock { get { return m_TablesToSharedLock; } }
          public IReadOnlyCollection<string> TablesToExclusiveLock { get { return m_TablesToExclusiveLock; } }

          /// <summary>
          /// For every request that referece by this structured storatoe operation.
          /// Valie of cancellation token cannot be used in unlock request.
          /// If is cancellation (operation is disposed), only unlock method is allow. Cancelation token passed into unlock is new one with timeout (SSOperation.UnlockTimeout).
          /// </summary>
          public CancellationToken CancellationToken
          {
               // After EndOperation the source is null, so each read yields a fresh token that
               // cancels after 3 seconds instead of the operation token.
               get
               {
                    if (m_CancellationTokenSource != null)
                    {
                         return m_CancellationTokenSource.Token;
                    }
                    var r = new CancellationTokenSource(TimeSpan.FromSeconds(3f));
                    return r.Token;
               }
          }
          public TimeSpan UnlockTimeout { get { return m_UnlockTimeout; } set { m_UnlockTimeout = value; } }

          public SSOperation(IStructuredStorageClientFacade clientFacade,
              string lockId,
              Func<TimeSpan, Task<StructuredStorageMethodClientResult<UnlockOutput>>> unlock,
              Func<ISSOperation, Task<StructuredStorageMethodClientResult<ISSTransaction>>> beginTransaction,
              Guid? projectId,
              CancellationTokenSource cancellationTokenSource,
              string[] tablesToSharedLock,
              string[] tablesToExclusiveLock
          )
          {
               m_LockId = lockId;
               // A lock id without an unlock delegate would leave the lock with no way to release
               // it, so that combination is rejected; without a lock id, no unlock delegate is
               // needed.
               if (string.IsNullOrEmpty(m_LockId) == false && unlock == null)
               {
                    throw new StructuredStorageException("Argument unlock cannot be null when lockId se specified.");
               }
               if (beginTransaction == null)
               {
                    throw new StructuredStorageException("Argument beginTransaction cannot be null.");
               }
               if (cancellationTokenSource == null)
               {
                    throw new StructuredStorageException("Argument cancellationTokenSource cannot be null.");
               }
               m_ClientFacade = clientFacade;
               m_Unlock = unlock;
               m_BeginTransaction = beginTransaction;
               m_ProjectId = projectId;
               m_CancellationTokenSource = cancellationTokenSource;
               // Duplicates are removed through a HashSet with the default, case-sensitive string
               // comparer, and the resulting order is the set's, not the caller's. Example: ["A",
               // "A", "b"] becomes two entries, A and b. Null or empty arrays leave the property
               // null, which EndOperation reads as nothing locked.
               if (tablesToSharedLock?.Length > 0)
               {
                    m_TablesToSharedLock = new List<string>(new HashSet<string>(tablesToSharedLock)).AsReadOnly();
               }
               if (tablesToExclusiveLock?.Length > 0)
               {
                    m_TablesToExclusiveLock = new List<string>(new HashSet<string>(tablesToExclusiveLock)).AsReadOnly();
               }
          }

          /// <summary>
          /// Calls the delegate supplied by the facade, passing this operation so its lock id and
          /// project id reach the begin request.
          /// </summary>
          public async Task<StructuredStorageMethodClientResult<ISSTransaction>> BeginTransactionAsync()
          {
               var result = await m_BeginTransaction(this);
               if (m_ClientFacade.ErrorHandling == SSErrorHandling.ThrowException)
               {
                    StructuredStorageException.ThrowOnStructuredStorageFailedResult(result);
               }
               return result;
          }

          /// <summary>
          /// End operation. Release locks if required.
          /// </summary>
          public async Task<StructuredStorageMethodClientResult<UnlockOutput>> EndOperation()
          {
               // The finally block disposes the cancellation source and sets it to null on every
               // path, including when unlock throws.
               try
               {
                    if (m_Unlock != null)
                    { // Structured storage like a client, release lock only if some lock is required.
                         // An unlock is sent only when a delegate exists and at least one table
                         // list was recorded.
                         if (m_TablesToSharedLock != null || m_TablesToExclusiveLock != null)
                         {
                              var result = await m_Unlock(m_UnlockTimeout);
                              if (m_ClientFacade.ErrorHandling == SSErrorHandling.ThrowException)
                              {
                                   StructuredStorageException.ThrowOnStructuredStorageFailedResult(result);
                              }
                              m_Unlock = null;
                              return result;
                         }
                    }
               }
               finally
               {
                    m_CancellationTokenSource.Dispose();
                    m_CancellationTokenSource = null;
               }
               // With no lock to release, a local OK result with an empty UnlockOutput is
               // returned.
               return new StructuredStorageMethodClientResult<UnlockOutput>(StructuredStorageResultSource.StructuredStorageClient, Ok, "OK", null, new UnlockOutput());
          }
     }
}
