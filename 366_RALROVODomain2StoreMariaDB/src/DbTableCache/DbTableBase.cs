/*
 * Keeps an in-memory cache of one database table's rows: a shared public list, plus a private list
 * for each registered writable transaction, all guarded by one ReaderWriterLockSlim. Public reads
 * and writes first call CheckDataState, which loads the public list when it is null. When the list
 * is loaded, CheckDataState instead replays the queued insert, update and delete changers of
 * transactions that StoreData no longer reports as set. Transaction reads load the private list
 * lazily from GetTransactionData. Writes under a set transaction go to the loaded private list and
 * are also queued for the public list; writes without one change the public list at once.
 * DataRefreshOperationGate lets one call per key run a database load while other callers poll.
 * Refresh flags and transaction registration cascade to registered views through a visited list
 * that stops repeats.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    /// <summary>
    /// Base for a cached table: derived classes supply the two database loads, and every read
    /// returns copies of the cached rows, so callers never hold the instances this class changes in
    /// place.
    /// </summary>
    internal abstract class DbTableBase<T> : IDbTableBase where T : DbTableRowBase
    {

        /// <summary>
        /// Loads all public rows. The returned list is stored as the public cache and later changed
        /// in place by inserts, updates and deletes, so it must not be shared with anything else.
        /// </summary>
        protected abstract Task<List<T>> GetCurrentData();
        /// <summary>
        /// Loads the rows as seen inside the given transaction. The result becomes that
        /// transaction's private copy and is also changed in place by later writes.
        /// </summary>
        protected abstract Task<List<T>> GetTransactionData(string transaction);

        #region Members

        /// <summary>
        /// Gate key for loads of the public list, so fills from InitCurrentData and from
        /// CheckDataState share one slot in the gate dictionary, apart from per-transaction loads.
        /// </summary>
        private const string CurrentPublicStateFillTransaction = "CurrentData_{CB78EEFE-6E2C-42CF-B253-45E5B8D2923C}";

        /// <summary>
        /// Total polling budget for a call that waits on another call's load; see the loop in
        /// DataRefreshOperationGate.
        /// </summary>
        private readonly int WaitTimeoutForDataFillMsec;
        /// <summary>
        /// Delay between two polls of the gate, also added to the waited total each round.
        /// </summary>
        private readonly int WaitingIntervalForDataFillMsec;
        /// <summary>
        /// Window within which a repeated public refresh or a new transaction registration is
        /// logged as a warning.
        /// </summary>
        private readonly int DataRefreshTimeGateToLogWarningMsec;

        /// <summary>
        /// Source of transaction state: IsTransactionSet and IsReadOnlyTransaction decide whether a
        /// call uses a private copy or the public list.
        /// </summary>
        protected StoreData m_StoreData;

        /// <summary>
        /// Tables built on top of this one; refresh flags and transaction registration and
        /// unregistration are forwarded to each of them.
        /// </summary>
        protected readonly List<IDbTableBase> m_ViewsOfTable;

        /// <summary>
        /// Shared public rows. Null means not loaded yet or flagged for reload, and CheckDataState
        /// turns that into a database load.
        /// </summary>
        private List<T> m_CurrentData;
        /// <summary>
        /// Start time of the last public load, used only for the repeat warning.
        /// </summary>
        private DateTime m_CurrentDataLastRefreshTime;

        /// <summary>
        /// Private copy per registered transaction. A key with a null value means registered but
        /// not yet loaded, so the next transaction read loads it from the database.
        /// </summary>
        private Dictionary<string, List<T>> m_TransactionData;
        private DateTime m_TransactionDataLastRefreshTime;
        /// <summary>
        /// Registration time before the latest one. It is restored on unregistration, so the repeat
        /// warning measures from the earlier registration again.
        /// </summary>
        private DateTime m_TransactionDataLastRefreshTime_Previous;

        /// <summary>
        /// Queued changes per set transaction as a tuple: operation type, filter, updater, records
        /// to insert and a copied audit context. They are replayed in order onto the public list
        /// once the transaction is no longer set.
        /// </summary>
        private Dictionary<string, List<Tuple<DbTableBaseHelper.DataOperationType, Predicate<T>, Action<T>, IEnumerable<T>, AuditMessageCtx>>> m_DataUnderTransactionChanger;

        /// <summary>
        /// Gate state per key, which is a transaction name or the public fill key. Each waiting or
        /// running call has a Guid entry: true for the one call allowed to load and false for
        /// callers waiting on it. Removing the key releases all waiters.
        /// </summary>
        private Dictionary<string, Dictionary<Guid, bool>> m_DataFillGate_TableRefreshOperations;

        /// <summary>
        /// Guards every collection above. It is released before each await, because
        /// ReaderWriterLockSlim is owned by a thread and an await can resume on another thread.
        /// </summary>
        private ReaderWriterLockSlim m_AllDataLock;

        private ILogger m_Logger;
        private String m_TableName;

        #endregion

        #region Constructor

        public DbTableBase(StoreData storeData, ILogger logger, StoreModulesConfig storeModulesConfig)
        {
            // The runtime type name of the derived table goes into every diagnostic key and log
            // line.
            m_TableName = this.GetType().Name;

            m_CurrentData = null;
            m_CurrentDataLastRefreshTime = DateTime.MinValue;
            m_TransactionData = new Dictionary<string, List<T>>();
            m_TransactionDataLastRefreshTime = DateTime.MinValue;
            m_TransactionDataLastRefreshTime_Previous = DateTime.MinValue;
            m_DataFillGate_TableRefreshOperations = new Dictionary<string, Dictionary<Guid, bool>>();
            m_ViewsOfTable = new List<IDbTableBase>();
            m_DataUnderTransactionChanger = new Dictionary<string, List<Tuple<DbTableBaseHelper.DataOperationType, Predicate<T>, Action<T>, IEnumerable<T>, AuditMessageCtx>>>();

            m_AllDataLock = new ReaderWriterLockSlim();

            WaitTimeoutForDataFillMsec = storeModulesConfig.DataRefreshOperationGate_WaitTimeoutForDataFillMsec;
            WaitingIntervalForDataFillMsec = storeModulesConfig.DataRefreshOperationGate_WaitingIntervalForDataFillMsec;
            DataRefreshTimeGateToLogWarningMsec = storeModulesConfig.DataRefreshOperationGate_DataRefreshTimeGateToLogWarningMsec;

            m_Logger = logger;
            m_StoreData = storeData;
            // Called after all fields are set, so anything StoreData does with the table during
            // registration finds them initialised.
            m_StoreData.RegisterTable(this);
        }

        /// <summary>
        /// Builds a table that sits on top of the given tables. Each of them adds this instance to
        /// its view list, so their refresh flags and transaction registrations reach it too. A null
        /// array is allowed and skips this step.
        /// </summary>
        public DbTableBase(StoreData storeData, ILogger logger, StoreModulesConfig storeModulesConfig, IDbTableBase[] partsOfDbView) : this(storeData, logger, storeModulesConfig)
        {
            if (partsOfDbView != null)
            {
                foreach (var table in partsOfDbView)
                {
                    table.RegisterViewAboveTable(this);
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reads the public list only, never a private transaction copy. The transaction is passed
        /// on only for statistics during a possible reload. Filtering, ordering and paging are done
        /// by GetData_NeedToReadLock under the read lock, which returns copies.
        /// </summary>
        public async Task<List<T>> GetData_CurrentPublicState(Predicate<T> filter, String transaction, AuditMessageCtx auditMessageCtx,
                                      Func<IEnumerable<T>, IEnumerable<T>> orderBy = null, uint? pageFrom = null, uint? pageTo = null)
        {
            // Awaited before the lock is taken, because the lock cannot be held across an await
            // and a reload needs the write lock itself.
            await CheckDataState(transaction, auditMessageCtx);

            string diagKey = "DbTable." + m_TableName + ".GetData_CurrentPublicState";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);

            // The read lock lets several readers filter the public list at once while excluding
            // writers and reloads.
            m_AllDataLock.EnterReadLock();
            try
            {
                return GetData_NeedToReadLock(auditMessageCtx, m_CurrentData, filter, orderBy, pageFrom, pageTo);
            }
            finally
            {
                m_AllDataLock.ExitReadLock();
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Reads the transaction's private copy when the transaction is set, writable and already
        /// registered on this table; otherwise falls back to the public list. Unlike
        /// GetData_TransactionAutoregistration, it never registers the transaction.
        /// </summary>
        public async Task<List<T>> GetData_TryGetTransaction(String transaction, AuditMessageCtx auditMessageCtx = null, Predicate<T> filter = null,
                                      Func<IEnumerable<T>, IEnumerable<T>> orderBy = null, uint? pageFrom = null, uint? pageTo = null)
        {
            String diagKey = "DbTable." + m_TableName + ".GetData_TryGetTransaction";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);

            try
            {
                // Read-only or unset transactions never get a private copy and go straight to the
                // public list.
                if (m_StoreData.IsTransactionSet(transaction) && !m_StoreData.IsReadOnlyTransaction(transaction))
                {
                    var dataFromTransactionIsMissing = false;

                    m_AllDataLock.EnterReadLock();
                    try
                    {
                        // Three cases: a loaded copy returns at once, a registered but null entry
                        // sets the flag for a load below, and a missing key falls through to the
                        // public read.
                        if (m_TransactionData.ContainsKey(transaction))
                        {
                            if (m_TransactionData[transaction] != null)
                            {
                                return GetData_NeedToReadLock(auditMessageCtx, m_TransactionData[transaction], filter, orderBy, pageFrom, pageTo);
                            }
                            else
                            {
                                dataFromTransactionIsMissing = true;
                            }
                        }
                    }
                    finally
                    {
                        m_AllDataLock.ExitReadLock();
                    }

                    // The load runs after the read lock is released, since the gate polls and
                    // awaits, and storing the result needs the write lock.
                    if (dataFromTransactionIsMissing)
                    {
                        List<T> result = null;

                        // Keyed by transaction, so concurrent readers of the same transaction
                        // cause one database load. Callers that only waited skip the delegate and
                        // leave result null.
                        await DataRefreshOperationGate(transaction, auditMessageCtx, async () =>
                        {
                            List<T> transactionData = await GetTransactionData_Internal(transaction, auditMessageCtx);

                            // The write lock is needed because the dictionary changes; filtering
                            // the new list under the same lock keeps writers out until the copies
                            // are made.
                            m_AllDataLock.EnterWriteLock();
                            try
                            {
                                m_TransactionData[transaction] = transactionData;

                                result = GetData_NeedToReadLock(auditMessageCtx, transactionData, filter, orderBy, pageFrom, pageTo);
                            }
                            finally
                            {
                                m_AllDataLock.ExitWriteLock();
                            }
                        });

                        // If this call only waited while another call loaded the data, the loaded
                        // copy is read here.
                        return result ?? GetLoadedTransactionData(transaction, auditMessageCtx, filter, orderBy, pageFrom, pageTo);
                    }
                }

                // Also reached when the transaction is set and writable but not registered on this
                // table.
                return await GetData_CurrentPublicState(filter, transaction, auditMessageCtx, orderBy, pageFrom, pageTo);
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Like GetData_TryGetTransaction, but when no loaded copy exists it registers the
        /// transaction here and then loads the private copy. The registration is forwarded to views
        /// unless passToViewsOfTable is false.
        /// </summary>
        public async Task<List<T>> GetData_TransactionAutoregistration(String transaction, AuditMessageCtx auditMessageCtx, Predicate<T> filter,
                                      Func<IEnumerable<T>, IEnumerable<T>> orderBy, uint? pageFrom = null, uint? pageTo = null, bool passToViewsOfTable = true)
        {
            String diagKey = "DbTable." + m_TableName + ".GetData_TransactionAutoregistration";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);

            try
            {
                if (m_StoreData.IsTransactionSet(transaction) && !m_StoreData.IsReadOnlyTransaction(transaction))
                {
                    m_AllDataLock.EnterReadLock();
                    try
                    {
                        // A loaded copy is returned directly; both a missing key and a null value
                        // lead to registration and a load.
                        if (m_TransactionData.ContainsKey(transaction) && m_TransactionData[transaction] != null)
                        {
                            return GetData_NeedToReadLock(auditMessageCtx, m_TransactionData[transaction], filter, orderBy, pageFrom, pageTo);
                        }
                    }
                    finally
                    {
                        m_AllDataLock.ExitReadLock();
                    }

                    List<T> result = null;

                    await DataRefreshOperationGate(transaction, auditMessageCtx, async () =>
                    {
                        // Registration adds a null entry, or resets to null a copy that another
                        // call stored since the check above; the load below fills it in either
                        // case.
                        RegisterTransactionInternal(transaction, auditMessageCtx, passToViewsOfTable);

                        List<T> transactionData = await GetTransactionData_Internal(transaction, auditMessageCtx);

                        m_AllDataLock.EnterWriteLock();
                        try
                        {
                            m_TransactionData[transaction] = transactionData;

                            result = GetData_NeedToReadLock(auditMessageCtx, transactionData, filter, orderBy, pageFrom, pageTo);
                        }
                        finally
                        {
                            m_AllDataLock.ExitWriteLock();
                        }
                    }); 

                    // When another call performed the load while this one waited, the loaded copy
                    // is read here.
                    return result ?? GetLoadedTransactionData(transaction, auditMessageCtx, filter, orderBy, pageFrom, pageTo);
                }

                // Unset or read-only transactions read the public list.
                return await GetData_CurrentPublicState(filter, transaction, auditMessageCtx, orderBy, pageFrom, pageTo);
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Runs updaterInLock on each row matching filter, or on every row when filter is null,
        /// while the write lock is held. Under a set transaction the update hits the loaded private
        /// copy and is queued for the public list; otherwise it changes the public list at once.
        /// </summary>
        public async Task UpdatePublicStateData(Predicate<T> filter, Action<T> updaterInLock, String transaction, AuditMessageCtx auditMessageCtx)
        {
            String diagKey = "DbTable." + m_TableName + ".UpdatePublicStateData"; 
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            try
            {
                // Runs first so the public list is loaded and the changes of ended transactions
                // are replayed before this change is applied or queued.
                await CheckDataState(transaction, auditMessageCtx);

                RegisterDataUnderTransactionChanger(transaction, DbTableBaseHelper.DataOperationType.Update, filter, updaterInLock, null, auditMessageCtx);
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        public async Task InsertPublicStateData(T recordToInsert, String transaction, AuditMessageCtx auditMessageCtx)
        {
            String diagKey = "DbTable." + m_TableName + ".InsertPublicStateData";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            try
            {
                await CheckDataState(transaction, auditMessageCtx);

                // The record is copied once here. The outer Select is deferred, so each later
                // enumeration by AddRange makes fresh copies of that copy: one for the private
                // list now, another for the public list on replay. The two lists therefore never
                // share an instance. OfType drops a copy that is null or not a T.
                RegisterDataUnderTransactionChanger(transaction, DbTableBaseHelper.DataOperationType.Insert, null, null, new[] { (T)recordToInsert.Copy() }.Select(x => x.Copy()).OfType<T>(), auditMessageCtx);
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        public async Task InsertPublicStateData(IEnumerable<T> recordsToInsert, String transaction, AuditMessageCtx auditMessageCtx)
        {
            String diagKey = "DbTable." + m_TableName + ".InsertPublicStateData2";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            try
            {
                await CheckDataState(transaction, auditMessageCtx);

                // The Select is deferred: recordsToInsert is enumerated and copied only when
                // AddRange runs, once for the private copy and again on replay. Changes the caller
                // makes to the sequence before then are picked up.
                RegisterDataUnderTransactionChanger(transaction, DbTableBaseHelper.DataOperationType.Insert, null, null, recordsToInsert.Select(x => x.Copy()).OfType<T>(), auditMessageCtx);
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// A null filter returns without doing anything; List.RemoveAll in the delete step throws
        /// on a null predicate.
        /// </summary>
        public async Task DeletePublicStateData(Predicate<T> filter, String transaction, AuditMessageCtx auditMessageCtx)
        {
            if (filter != null)
            {
                String diagKey = "DbTable." + m_TableName + ".DeletePublicStateData";
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
                try
                {
                    await CheckDataState(transaction, auditMessageCtx);

                    RegisterDataUnderTransactionChanger(transaction, DbTableBaseHelper.DataOperationType.Delete, filter, null, null, auditMessageCtx);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
                }
            }
        }

        /// <summary>
        /// Sets the public list to null so the next CheckDataState reloads it from the database,
        /// then forwards the flag to each view. Private transaction copies are left as they are.
        /// </summary>
        public void EnforceFlagForDataRefresh(AuditMessageCtx auditMessageCtx, List<IDbTableBase> passedTablesForRecursionCheck = null)
        {
            String diagKey = "DbTable." + m_TableName + ".EnforceDataRefresh"; 
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);

            try
            {
                // The visited list stops a table reached twice, through a cycle or through two
                // views that share a view, from being flagged again.
                CheckRecursionAndCallFunc(passedTablesForRecursionCheck, recursionCheckTables =>
                {
                    m_AllDataLock.EnterWriteLock();
                    try
                    {
                        m_CurrentData = null;
                    }
                    finally
                    {
                        m_AllDataLock.ExitWriteLock();
                    }

                    // Views are flagged after the write lock is released, so each view takes only
                    // its own lock.
                    if (m_ViewsOfTable != null)
                    {
                        foreach (var view in m_ViewsOfTable)
                        {
                            view.EnforceFlagForDataRefresh(auditMessageCtx, recursionCheckTables);
                        }
                    }
                });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Timed public wrapper; the same cascade and rules as RegisterTransactionInternal apply.
        /// </summary>
        public void RegisterTransaction(String transaction, AuditMessageCtx auditMessageCtx, bool passToViewsOfTable = true, List<IDbTableBase> passedTablesForRecursionCheck = null)
        {
            String diagKey = "DbTable." + m_TableName + ".RegisterTransaction";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);

            try
            {
                RegisterTransactionInternal(transaction, auditMessageCtx, passToViewsOfTable, passedTablesForRecursionCheck);
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Drops the transaction's private copy and its queued changes, then cascades to views.
        /// Changes removed here are never replayed onto the public list by CheckTransactions. Null
        /// or empty names are ignored.
        /// </summary>
        public void UnregisterTransaction(String transaction, AuditMessageCtx auditMessageCtx, List<IDbTableBase> passedTablesForRecursionCheck = null)
        {
            if (!String.IsNullOrEmpty(transaction))
            {
                String diagKey = "DbTable." + m_TableName + ".UnregisterTransaction";
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
                try
                {
                    CheckRecursionAndCallFunc(passedTablesForRecursionCheck, recursionCheckTables =>
                    {
                        m_AllDataLock.EnterWriteLock();
                        try
                        {
                            // The timing rolls back only when a copy entry existed, so
                            // unregistering an unknown transaction leaves the warning window
                            // alone.
                            if (m_TransactionData.Remove(transaction))
                            {
                                m_TransactionDataLastRefreshTime = m_TransactionDataLastRefreshTime_Previous;
                            }
                            // Queued changers are discarded whether or not a copy entry existed.
                            m_DataUnderTransactionChanger.Remove(transaction);
                        }
                        finally
                        {
                            m_AllDataLock.ExitWriteLock();
                        }

                        if (m_ViewsOfTable != null)
                        {
                            foreach (var view in m_ViewsOfTable)
                            {
                                view.UnregisterTransaction(transaction, auditMessageCtx, recursionCheckTables);
                            }
                        }
                    });
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
                }
            }
        }

        /// <summary>
        /// A writable set transaction is registered, or re-registered so its copy is reloaded.
        /// Anything else invalidates the public list instead.
        /// </summary>
        public void RegisterTransactionOrEnforceDataRefresh(String transaction, AuditMessageCtx auditMessageCtx, bool passToViewsOfTable = true)
        {
            String diagKey = "DbTable." + m_TableName + ".RegisterTransactionOrEnforceDataRefresh";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);

            try
            {
                if (m_StoreData.IsTransactionSet(transaction) && !m_StoreData.IsReadOnlyTransaction(transaction))
                {
                    RegisterTransaction(transaction, auditMessageCtx, passToViewsOfTable);
                }
                else
                {
                    EnforceFlagForDataRefresh(auditMessageCtx);
                }
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Adds a dependent view once; duplicates are ignored, so a view is notified once per
        /// cascade from this table.
        /// </summary>
        public void RegisterViewAboveTable(IDbTableBase view)
        {
            m_AllDataLock.EnterWriteLock();
            try
            {
                if (!m_ViewsOfTable.Contains(view))
                {
                    m_ViewsOfTable.Add(view);
                }
            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Loads the public list through the public-fill gate, so it follows the same single-loader
        /// rule as CheckDataState. No transaction is passed, so the statistics wrapper receives
        /// null.
        /// </summary>
        public async Task InitCurrentData(AuditMessageCtx auditMessageCtx)
        {
            String diagKey = "DbTable." + m_TableName + ".InitCurrentData";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            try
            {
                await DataRefreshOperationGate(CurrentPublicStateFillTransaction, auditMessageCtx, async () =>
                {
                    await RefreshCurrentData_Internal(null, auditMessageCtx);
                });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// On first registration, adds the transaction with a null copy. If a copy is already
        /// loaded, clears it so the next read reloads it; a registered entry that is still null is
        /// left alone. Then forwards to views when passToViewsOfTable is true. Unset or read-only
        /// transactions are ignored.
        /// </summary>
        private void RegisterTransactionInternal(String transaction, AuditMessageCtx auditMessageCtx, bool passToViewsOfTable, List<IDbTableBase> passedTablesForRecursionCheck = null)
        {
            String diagKey = "DbTable." + m_TableName + ".RegisterTransactionInternal";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);

            try
            {
                if (m_StoreData.IsTransactionSet(transaction) && !m_StoreData.IsReadOnlyTransaction(transaction))
                {
                    CheckRecursionAndCallFunc(passedTablesForRecursionCheck, recursionCheckTables =>
                    {
                        m_AllDataLock.EnterWriteLock();
                        try
                        {
                            if (m_TransactionData.ContainsKey(transaction) == false)
                            {
                                m_TransactionData.Add(transaction, null);
                                m_Logger.LogInformation(string.Format("Register transaction called, type: {0}, transaction: {1} ({2})", m_TableName, transaction, auditMessageCtx?.Id));

                                // A first registration finds MinValue and is not compared.
                                if (m_TransactionDataLastRefreshTime != DateTime.MinValue)
                                {
                                    // Example: with a window of 60000 ms and the last registration
                                    // 20000 ms ago, 20000 < 60000 and the warning is written.
                                    if ((DateTime.UtcNow - m_TransactionDataLastRefreshTime).TotalMilliseconds < DataRefreshTimeGateToLogWarningMsec)
                                    {
                                        m_Logger.LogWarning(string.Format("Register transaction re-called under 1 minute, type: {0}, current transaction: {1} ({2})", m_TableName, transaction, auditMessageCtx?.Id));
                                    }
                                }
                                // Only new registrations move the timing; re-registering an
                                // existing entry does not.
                                m_TransactionDataLastRefreshTime_Previous = m_TransactionDataLastRefreshTime;
                                m_TransactionDataLastRefreshTime = DateTime.UtcNow;
                            }
                            else if (m_TransactionData[transaction] != null)
                            {
                                // Setting null instead of removing keeps the transaction
                                // registered, and its queued changers are kept too.
                                m_TransactionData[transaction] = null;
                                m_Logger?.LogWarning("Transaction data was deleted during transaction because transaction was re-registered, check please statistics of server, type: " + m_TableName + ", transaction: " + transaction + " (" + auditMessageCtx?.Id + ")");
                            }
                        }
                        finally
                        {
                            m_AllDataLock.ExitWriteLock();
                        }

                        if (m_ViewsOfTable != null && passToViewsOfTable)
                        {
                            foreach (var view in m_ViewsOfTable)
                            {
                                // The shared visited list is passed on, so each view is handled at
                                // most once in this cascade.
                                view.RegisterTransaction(transaction, auditMessageCtx, passToViewsOfTable, recursionCheckTables);
                            }
                        }
                    });
                }
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Returns the loaded private copy of the transaction, or null when it is not loaded.
        /// </summary>
        private List<T> GetLoadedTransactionData(String transaction, AuditMessageCtx auditMessageCtx, Predicate<T> filter,
                                      Func<IEnumerable<T>, IEnumerable<T>> orderBy, uint? pageFrom, uint? pageTo)
        {
            m_AllDataLock.EnterReadLock();
            try
            {
                List<T> loaded;
                // Used after a gate in which another call did the load. It still returns null when
                // that load did not finish in time or threw.
                if (m_TransactionData.TryGetValue(transaction, out loaded) && loaded != null)
                {
                    return GetData_NeedToReadLock(auditMessageCtx, loaded, filter, orderBy, pageFrom, pageTo);
                }
                return null;
            }
            finally
            {
                m_AllDataLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Runs action once per table per cascade. A null list starts a new cascade, and a table
        /// already in the list is skipped. The same list instance is passed on, so every table
        /// reached records itself there.
        /// </summary>
        private void CheckRecursionAndCallFunc(List<IDbTableBase> passedTablesForRecursionCheck, Action<List<IDbTableBase>> action)
        {
            List<IDbTableBase> localpassedTablesForRecursionCheck = passedTablesForRecursionCheck;
            if (localpassedTablesForRecursionCheck == null)
            {
                localpassedTablesForRecursionCheck = new List<IDbTableBase>();
            }

            if (!localpassedTablesForRecursionCheck.Contains(this))
            {
                localpassedTablesForRecursionCheck.Add(this);
                action(localpassedTablesForRecursionCheck);
            }
        }

        /// <summary>
        /// Caller must hold at least the read lock on source. Applies filter, then orderBy, then
        /// paging, and returns copies so callers cannot change cached rows.
        /// </summary>
        private List<T> GetData_NeedToReadLock(AuditMessageCtx auditMessageCtx, List<T> source, Predicate<T> filter,
                                      Func<IEnumerable<T>, IEnumerable<T>> orderBy = null, uint? pageFrom = null, uint? pageTo = null)
        {
            String diagKey = "DbTable." + m_TableName + ".GetData_NeedToReadLock"; 
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            try
            {
                var query = source as IEnumerable<T>;

                if (filter != null)
                {
                    query = query.Where(x => filter(x));
                }

                if (orderBy != null)
                {
                    query = orderBy(query);
                }

                if(pageFrom!=null || pageTo != null)
                {
                    // pageFrom is a start index and pageTo an exclusive end index; null or zero
                    // disables that bound.
                    int start = (int?)pageFrom ?? 0;
                    int end = (int?)pageTo ?? 0;

                    if(start>0)
                    {
                        query = query.Skip(start);
                    }

                    // Example: pageFrom 10 and pageTo 30 skip 10 rows and take 20; pageFrom null
                    // and pageTo 5 take the first 5; pageFrom 10 and pageTo null only skip 10.
                    if (end > 0)
                    {
                        int count = end - start;

                        // Count enumerates the filtered, ordered query once more. When pageTo is
                        // not above pageFrom, count is zero or negative and Take yields nothing,
                        // so pageFrom 30 with pageTo 10 gives an empty page.
                        if (query.Count() > count)
                        {
                            query = query.Take(count);
                        }
                    }
                }

                // Copy runs on each returned row; OfType drops copies that are null or not a T.
                return query.Select(x => x.Copy()).OfType<T>().ToList();
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Makes the public list usable before a public read or write. When it is null, the list is
        /// loaded. Otherwise the changes of ended transactions are replayed through
        /// CheckTransactions, and the list is reloaded if any private copy was dropped.
        /// </summary>
        private async Task CheckDataState(String transaction, AuditMessageCtx auditMessageCtx)
        {
            String diagKey = "DbTable." + m_TableName + ".CheckDataState"; 
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);

            try
            {
                bool needToFullFillCurrentData = false;
                bool refreshedTransactionRequired = false;

                m_AllDataLock.EnterReadLock();
                try
                {
                    needToFullFillCurrentData = m_CurrentData == null;
                }
                finally
                {
                    m_AllDataLock.ExitReadLock();
                }

                // Replay runs only on a loaded list, since CheckTransactions applies changers to
                // m_CurrentData directly.
                if (!needToFullFillCurrentData)
                {
                    needToFullFillCurrentData = CheckTransactions(auditMessageCtx);
                    // When a reload follows a replay and another call already holds the gate, this
                    // flag makes the gate run the load again after that call finishes, instead of
                    // reusing its result.
                    refreshedTransactionRequired = true;
                }

                if (needToFullFillCurrentData)
                {
                    // Public loads share one gate key, so one caller loads while the others wait.
                    await DataRefreshOperationGate(CurrentPublicStateFillTransaction, auditMessageCtx, async () =>
                    {
                        await RefreshCurrentData_Internal(transaction, auditMessageCtx);
                    }, refreshedTransactionRequired);
                }
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Returns true when any private copy belonged to a transaction that StoreData no longer
        /// reports as set; that result makes CheckDataState reload the public list. The changers of
        /// such transactions are replayed onto the public list and then removed.
        /// </summary>
        private bool CheckTransactions(AuditMessageCtx auditMessageCtx)
        {
            String diagKey = "DbTable." + m_TableName + ".CheckTransactions";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            try
            {
                bool transactionsChanged = false;
                // Only one thread can hold the upgradeable lock at a time, so the later upgrade to
                // the write lock cannot deadlock with another upgrader, while plain readers keep
                // reading during the key scans.
                m_AllDataLock.EnterUpgradeableReadLock();
                try
                {
                    // ToArray materialises the keys before Remove changes the dictionary.
                    String[] transactionsForDelete = m_TransactionData.Keys.Where(x => !m_StoreData.IsTransactionSet(x)).ToArray();

                    transactionsChanged = transactionsForDelete.Length > 0;

                    if (transactionsChanged)
                    {
                        // Upgrading from the upgradeable lock to the write lock is allowed under
                        // the default no-recursion policy.
                        m_AllDataLock.EnterWriteLock();
                        try
                        {
                            foreach (var transaction in transactionsForDelete)
                            {
                                m_TransactionData.Remove(transaction);
                            }
                        }
                        finally
                        {
                            m_AllDataLock.ExitWriteLock();
                        }
                    }

                    // Independent of the copy check above, so a transaction with queued changers
                    // but no copy entry is still replayed.
                    var transactionsHasChangers = m_DataUnderTransactionChanger.Keys.Where(x => !m_StoreData.IsTransactionSet(x)).ToArray();
                    if (transactionsHasChangers.Length > 0)
                    {
                        m_AllDataLock.EnterWriteLock();
                        try
                        {
                            foreach (String transaction in transactionsHasChangers)
                            {
                                // Changers are grouped by debug id, with Empty for contexts that
                                // have none. GroupBy keeps first-appearance order, so changers
                                // A(id1), B(id2), C(id1) run as A, C, B. Each group's timing is
                                // closed after its changers run.
                                var dataUnderTransactionChangerGroups = m_DataUnderTransactionChanger[transaction].GroupBy(x => x.Item5?.DebugDiagnostic?.DebugDiagnosticId??String.Empty).ToArray();

                                foreach (var group in dataUnderTransactionChangerGroups)
                                {
                                    foreach (var dataUnderTransactionChangerTuple in group)
                                    {
                                        // Applied onto the shared public list while the write lock
                                        // is held.
                                        ExecuteDataUnderTransactionChanger_NeedToWriteLock(dataUnderTransactionChangerTuple.Item1, dataUnderTransactionChangerTuple.Item2, dataUnderTransactionChangerTuple.Item3, dataUnderTransactionChangerTuple.Item4, dataUnderTransactionChangerTuple.Item5, m_CurrentData);
                                    }

                                    TimePerformanceVer2.GetInstance.StopWholeParent(group.Key, () => null);
                                }

                                // Removed after replay so the same changes are not applied twice.
                                m_DataUnderTransactionChanger.Remove(transaction);
                            }
                        }
                        finally
                        {
                            m_AllDataLock.ExitWriteLock();
                        }
                    }
                }
                finally
                {
                    m_AllDataLock.ExitUpgradeableReadLock();
                }

                return transactionsChanged;
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Loads the public list from the database and swaps it in under the write lock; the await
        /// itself runs without the lock. The transaction is used only for the statistics wrapper.
        /// </summary>
        private async Task RefreshCurrentData_Internal(String transaction, AuditMessageCtx auditMessageCtx)
        {
            String diagKey = "DbTable." + m_TableName + ".RefreshCurrentData_Internal"; 
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            try
            {
                using (new StoreStatisticsOperator_MariaDbCall(transaction, diagKey, auditMessageCtx))
                {
                    m_Logger.LogInformation(string.Format("Refresh current data called, type: {0}", m_TableName));
                    if (m_CurrentDataLastRefreshTime != DateTime.MinValue)
                    {
                        if ((DateTime.UtcNow - m_CurrentDataLastRefreshTime).TotalMilliseconds < DataRefreshTimeGateToLogWarningMsec)
                        {
                            m_Logger.LogWarning(string.Format("Refresh current data re-called under 1 minute, type: {0}", m_TableName));
                        }
                    }
                    // Set before the load, so the warning window counts from the start of the
                    // previous load.
                    m_CurrentDataLastRefreshTime = DateTime.UtcNow;

                    List<T> res = await GetCurrentData();

                    m_AllDataLock.EnterWriteLock();
                    try
                    {
                        // Whole-list replacement; rows handed out earlier are copies and are
                        // unaffected.
                        m_CurrentData = res;
                    }
                    finally
                    {
                        m_AllDataLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        private async Task<List<T>> GetTransactionData_Internal(String transaction, AuditMessageCtx auditMessageCtx)
        {
            String diagKey = "DbTable." + m_TableName + ".GetTransactionData_Internal";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);

            try
            {
                // The statistics wrapper encloses only the database call.
                using (new StoreStatisticsOperator_MariaDbCall(transaction, diagKey, auditMessageCtx))
                {
                    return await GetTransactionData(transaction);
                }
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Runs tableRefreshOperation in at most one caller at a time per key. Other callers poll
        /// until the loader removes the key, their own entry disappears, or the timeout is spent.
        /// An empty key throws DomainException, and a null operation does nothing.
        /// </summary>
        private async Task DataRefreshOperationGate(String transaction, AuditMessageCtx auditMessageCtx, Func<Task> tableRefreshOperation, bool reCallIfFilledAnotherCall = false)
        {
            String diagKey = "DbTable." + m_TableName + ".DataRefreshOperationGate";
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);

            try
            {
                if (String.IsNullOrEmpty(transaction))
                {
                    throw new DomainException(RALROVO.Domain2.Shared.Exception.DomainExceptionType.INPUT_ERROR, "Internal critical error: transaction passed to WaitForDataFillGateAndRunOperation() is emty, contact programmer");
                }

                if (tableRefreshOperation != null)
                {
                    // A fresh id per call identifies this caller's own entry in the gate
                    // dictionary.
                    Guid refreshOperationId = Guid.NewGuid();
                    int waitingTime = 0;
                    bool anotherRefreshInProcess = false;

                    try
                    {
                        bool refreshEnabled = false;
                        bool firstCheckDone = false;
                        // Example: a timeout of 1000 and an interval of 250 give checks at 0, 250,
                        // 500 and 750 ms of waiting, each followed by a delay. After the fourth
                        // delay waitingTime is 1000 and the loop ends. A timeout of zero or less
                        // skips the loop, so the operation is never run.
                        while (waitingTime < WaitTimeoutForDataFillMsec)
                        {
                            m_AllDataLock.EnterUpgradeableReadLock();
                            try
                            {
                                // Registration happens once and under the write lock, so two
                                // callers cannot both see no loader and both claim the gate.
                                if (!firstCheckDone)
                                {
                                    m_AllDataLock.EnterWriteLock();
                                    try
                                    {
                                        if (!m_DataFillGate_TableRefreshOperations.ContainsKey(transaction))
                                        {
                                            m_DataFillGate_TableRefreshOperations.Add(transaction, new Dictionary<Guid, bool>());
                                        }

                                        // Any true value means a loader already holds this key.
                                        anotherRefreshInProcess = m_DataFillGate_TableRefreshOperations[transaction].Any(x => x.Value);

                                        refreshEnabled = !anotherRefreshInProcess;
                                        m_DataFillGate_TableRefreshOperations[transaction][refreshOperationId] = refreshEnabled;

                                        if (refreshEnabled)
                                        {
                                            m_Logger?.LogTrace("Table refresh is assignet to this call; type: " + m_TableName + ", transaction: " + transaction + " (" + auditMessageCtx?.Id + ")");
                                        }
                                        else
                                        {
                                            m_Logger?.LogWarning(String.Format("Another table refresh is in process; type: {0}, transaction: {1} ({2}), RefreshWatingOperations:{3}"
                                                                    , m_TableName, transaction, auditMessageCtx?.Id, m_DataFillGate_TableRefreshOperations[transaction]?.Count));
                                        }
                                    }
                                    finally
                                    {
                                        m_AllDataLock.ExitWriteLock();
                                    }

                                    firstCheckDone = true;
                                }

                                // The loop ends when this call is the loader, or when the loader's
                                // finally has removed the key, which also removes this call's
                                // entry.
                                if (refreshEnabled || !m_DataFillGate_TableRefreshOperations.ContainsKey(transaction) || m_DataFillGate_TableRefreshOperations[transaction].ContainsKey(refreshOperationId) == false)
                                {
                                    break;
                                }
                            }
                            finally
                            {
                                m_AllDataLock.ExitUpgradeableReadLock();
                            }

                            m_Logger?.LogTrace(String.Format("Wating for table gate, type: {0}, transaction: {1} ({2})", m_TableName, transaction, auditMessageCtx?.Id));

                            // The delay runs after the lock is released, so the loader can take
                            // the write lock meanwhile.
                            waitingTime = waitingTime + WaitingIntervalForDataFillMsec;
                            await Task.Delay(WaitingIntervalForDataFillMsec);
                        }

                        if (refreshEnabled)
                        {
                            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey + ".OperationRefresh");

                            try
                            {
                                // Only the loader runs the operation. An exception from it reaches
                                // the caller after the finally below has released the key.
                                await tableRefreshOperation();
                            }
                            finally
                            {
                                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey + ".OperationRefresh");
                            }
                        }
                        else if (m_DataFillGate_TableRefreshOperations.ContainsKey(transaction) && m_DataFillGate_TableRefreshOperations[transaction].ContainsKey(refreshOperationId))
                        {
                            // Reaching here means the wait ran out while the loader still held the
                            // key; this call loads nothing.
                            m_AllDataLock.EnterReadLock();
                            try
                            {
                                m_Logger?.LogCritical(String.Format("Table can not be refreshed, operation timeout; type: {0}, transaction: {1} ({2}), RefreshWatingOperations:{3}"
                                                        , m_TableName, transaction, auditMessageCtx?.Id, m_DataFillGate_TableRefreshOperations[transaction]?.Count));
                            }
                            finally
                            {
                                m_AllDataLock.ExitReadLock();
                            }
                        }
                        else
                        {
                            // The loader finished first. With reCallIfFilledAnotherCall set, the
                            // gate is entered again without the flag, so the operation runs at
                            // most once more in a new round.
                            if (reCallIfFilledAnotherCall && anotherRefreshInProcess)
                            {
                                m_Logger?.LogWarning("Table refresh re-called after another refresh; type: " + m_TableName + ", transaction: " + transaction + " (" + auditMessageCtx?.Id + ")");
                                await DataRefreshOperationGate(transaction, auditMessageCtx, tableRefreshOperation);
                            }
                        }
                    }
                    finally
                    {
                        // anotherRefreshInProcess stays false for the call that claimed the gate.
                        // Its removal of the whole key, after success or an exception, is what
                        // releases the waiters and discards their entries.
                        if (!anotherRefreshInProcess)
                        {
                            m_AllDataLock.EnterWriteLock();
                            try
                            {
                                if (m_DataFillGate_TableRefreshOperations.ContainsKey(transaction))
                                {
                                    m_DataFillGate_TableRefreshOperations[transaction].Clear();
                                    m_DataFillGate_TableRefreshOperations.Remove(transaction);
                                }
                            }
                            finally
                            {
                                m_AllDataLock.ExitWriteLock();
                            }
                        }
                    }
                }
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Applies or queues one change. Under a set transaction the change is recorded for replay
        /// and, if the private copy is loaded, applied to it at once. With no set transaction it is
        /// applied directly to the public list.
        /// </summary>
        private void RegisterDataUnderTransactionChanger(String transaction, DbTableBaseHelper.DataOperationType operationType, Predicate<T> filter, Action<T> action, IEnumerable<T> data, AuditMessageCtx auditMessageCtx)
        {
            String diagKey = "DbTable." + m_TableName + ".RegisterDataUnderTransactionChanger"; 
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);

            m_AllDataLock.EnterWriteLock();
            try
            {
                // Only IsTransactionSet is checked here, so a read-only transaction also queues
                // changers, although it never gets a loaded private copy.
                if (m_StoreData.IsTransactionSet(transaction))
                {
                    if (!m_DataUnderTransactionChanger.ContainsKey(transaction))
                    {
                        m_DataUnderTransactionChanger.Add(transaction, new List<Tuple<DbTableBaseHelper.DataOperationType, Predicate<T>, Action<T>, IEnumerable<T>, AuditMessageCtx>>());
                    }

                    if (m_TransactionData.ContainsKey(transaction) && m_TransactionData[transaction] != null)
                    {
                        ExecuteDataUnderTransactionChanger_NeedToWriteLock(operationType, filter, action, data, auditMessageCtx, m_TransactionData[transaction]);
                    }
                    // The audit context is stored as a copy with an extended debug id, and
                    // CheckTransactions groups the replay timing by that id.
                    m_DataUnderTransactionChanger[transaction].Add(new Tuple<DbTableBaseHelper.DataOperationType, Predicate<T>, Action<T>, IEnumerable<T>, AuditMessageCtx>(operationType, filter, action, data, auditMessageCtx?.CreateCustomCopyAndExtendDebugDiagnosticId("DataUnderTransactionChanger(" + operationType.ToString() + ")")));
                }
                else
                {
                    // Public callers ran CheckDataState before this, which loads the public list
                    // when it was null.
                    ExecuteDataUnderTransactionChanger_NeedToWriteLock(operationType, filter, action, data, auditMessageCtx, m_CurrentData);
                }
            }
            finally
            {
                m_AllDataLock.ExitWriteLock();
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        /// <summary>
        /// Caller must hold the write lock. Update runs action on each row matching filter, or on
        /// all rows when filter is null. Insert appends the records, or nothing when they are null.
        /// Delete removes the matching rows. Any other operation type does nothing.
        /// </summary>
        private void ExecuteDataUnderTransactionChanger_NeedToWriteLock(DbTableBaseHelper.DataOperationType operationType, Predicate<T> filter, Action<T> action, IEnumerable<T> dataToinsert, AuditMessageCtx auditMessageCtx, List<T> sourceData)
        {
            String diagKey = "DbTable." + m_TableName + ".ExecuteDataUnderTransactionChanger_NeedToWriteLock"; 
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            try
            {
                switch (operationType)
                {
                    case DbTableBaseHelper.DataOperationType.Update:
                        {
                            var query = sourceData as IEnumerable<T>;

                            if (filter != null)
                            {
                                query = query.Where(x => filter(x));
                            }
                            // Rows are changed in place, so the change shows in the cached list
                            // without reassignment. The action must not add or remove rows of the
                            // same list, since enumeration would then throw.
                            foreach (var item in query)
                            {
                                action(item);
                            }
                        }
                        break;

                    case DbTableBaseHelper.DataOperationType.Insert:
                        {
                            if (dataToinsert != null)
                            {
                                // AddRange enumerates the deferred copy sequence, which creates
                                // fresh copies for this list.
                                sourceData.AddRange(dataToinsert);
                            }
                        }
                        break;

                    case DbTableBaseHelper.DataOperationType.Delete:
                        {
                            sourceData.RemoveAll(filter);
                        }
                        break;
                }
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, diagKey);
            }
        }

        #endregion
    }
}
