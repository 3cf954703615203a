/*
 * Coordinates data changes (DML) and schema changes (DDL) per database, keyed by name ignoring
 * case plus token, as a reader-writer style gate. CmdLocks keeps one DMLSync per key, created on
 * first use and not removed by this code. Its counter holds the number of active DML operations,
 * or -1 while a DDL runs. Callers must pair WaitAndBeginDML with DoneDML and WaitAndBeginDDL with
 * DoneDDL. Waiters block on two auto-reset events, log a warning every ten seconds, check
 * cancellation, and re-test the counter under the sync object's lock.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace RALROVO.StructuredStorage.Engine
{
    /// <summary>
    /// Key for the per-database map that also acts as its own comparer, which is why an empty
    /// instance is passed to the Dictionary; DatabaseName must be non-null because both Equals and
    /// GetHashCode dereference it.
    /// </summary>
    public struct DbNameAndToken : IEqualityComparer<DbNameAndToken>
    {
        public string DatabaseName;
        public Guid DatabaseToken;

        public bool Equals(DbNameAndToken x, DbNameAndToken y)
        {
            return x.DatabaseToken.Equals(y.DatabaseToken) && x.DatabaseName.Equals(y.DatabaseName, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(DbNameAndToken obj)
        {
            // The name is hashed ignoring case, matching Equals.
            return obj.DatabaseToken.GetHashCode() ^ StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.DatabaseName);
        }
    }

    public class DMLSync
    {
        /// <summary>
        /// If counter is negative, it indicates some DDL is in progress.
        /// </summary>
        public int Counter_ReqLock;
        /// <summary>
        /// Both events start signaled and are auto-reset, so a successful WaitOne lets one waiter
        /// through, and the winner signals again when others may proceed.
        /// </summary>
        public AutoResetEvent DDLEvent;
        public AutoResetEvent DMLEvent;

        public DMLSync(int counter)
        {
            Counter_ReqLock = counter;
            DDLEvent = new AutoResetEvent(true);
            DMLEvent = new AutoResetEvent(true);
        }
    }

    public class CmdLocks
    {
        /// <summary>
        /// Default cap on simultaneous DML operations per database, which the constructor can
        /// override.
        /// </summary>
        int m_MaxConcurrentDML = 100;

        ILogger m_Logger;
        ILoggerFactory m_LoggerFactory;
        Dictionary<DbNameAndToken, DMLSync> m_DML_ReqLock;

        public CmdLocks(ILoggerFactory loggerFactory, int? maxConcurrentDML)
        {
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<CmdLocks>();

            m_DML_ReqLock = new Dictionary<DbNameAndToken, DMLSync>(new DbNameAndToken());

            if (maxConcurrentDML != null)
                m_MaxConcurrentDML = maxConcurrentDML.Value;

            m_Logger?.LogInformation("MaxConcurrentDML: {0}", m_MaxConcurrentDML);
        }

        /// <summary>
        /// Returns true when the entry already existed. When it is created here, counterForCreate
        /// becomes its initial counter, so the creating caller has already taken its slot (1 for
        /// DML, -1 for DDL) without waiting. The map lock guards only lookup and insertion, and
        /// counter changes use the DMLSync's own lock.
        /// </summary>
        private bool GetOrCreateDMLSync(string databaseName, Guid databaseToken, int counterForCreate, out DMLSync sync)
        {
            var dbNameAndToken = new DbNameAndToken { DatabaseName = databaseName, DatabaseToken = databaseToken };

            lock (m_DML_ReqLock)
            {
                if (m_DML_ReqLock.TryGetValue(dbNameAndToken, out sync))
                    return true;
                sync = new DMLSync(counterForCreate);
                m_DML_ReqLock.Add(dbNameAndToken, sync);
                return false;
            }
        }

        public void WaitAndBeginDML(string databaseName, Guid databaseToken, CancellationToken cancellationToken, LogScope logScope = null)
        {
            string debugMessageFormat = null;

            var alreadyExisted = GetOrCreateDMLSync(databaseName, databaseToken, 1, out var sync);
            if (!alreadyExisted)
                // We created dml count with initial counter of 1
                return;

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            while (true)
            {
                // A timeout does not abort the wait: after the warning the loop still checks
                // cancellation and the counter, so the counter test under the lock is the real
                // gate and the event only limits polling.
                if (!sync.DMLEvent.WaitOne(10000))
                {
                    // The format is built once, and the doubled braces leave {0} free for the
                    // elapsed time.
                    debugMessageFormat = debugMessageFormat ?? $"Still waiting to DML (Duration: {{0}}) for {databaseName}/{databaseToken:D}.";
                    m_Logger?.ScopeLogWarning(logScope, string.Format(debugMessageFormat, stopwatch.Elapsed));
                }
                cancellationToken.ThrowIfCancellationRequested();

                lock (sync)
                {
                    // DML is admitted when no DDL holds the key (counter not negative) and fewer
                    // than the cap are active; for example, with a cap of 100 and a counter of 99,
                    // this caller raises it to 100 and later callers keep waiting until a DoneDML.
                    if (sync.Counter_ReqLock >= 0 && sync.Counter_ReqLock < m_MaxConcurrentDML)
                    {
                        sync.Counter_ReqLock++;
                        m_Logger?.ScopeLogTrace(logScope, "DML Counter+: {0}", sync.Counter_ReqLock);
                        // Signals the auto-reset event that this waiter consumed, so the next DML
                        // waiter can also test the counter.
                        sync.DMLEvent.Set();

                        // Block DDL while any DML is in progress
                        sync.DDLEvent.Reset();
                        return;
                    }
                }
            }
        }

        public void DoneDML(string databaseName, Guid databaseToken, LogScope logScope = null)
        {
            // With 0 passed here, a missing key is inserted with counter 0 before the exception is
            // thrown.
            var alreadyExisted = GetOrCreateDMLSync(databaseName, databaseToken, 0, out var sync);
            if (!alreadyExisted)
                throw new StructuredStorageServerException("DoneDML called without any WaitAndBeginDML.");

            lock (sync)
            {
                if (sync.Counter_ReqLock <= 0)
                    throw new StructuredStorageServerException("DoneDML called moretimes than WaitAndBeginDML.");

                // Example with two DML active: the counter goes from 2 to 1 and only DMLEvent is
                // signaled; going from 1 to 0 also signals DDLEvent so a waiting DDL can claim the
                // key.
                sync.Counter_ReqLock--;
                m_Logger?.ScopeLogTrace(logScope, "DML Counter-: {0}", sync.Counter_ReqLock);

                // Release DDL if there is no more DML
                if (sync.Counter_ReqLock == 0)
                    sync.DDLEvent.Set();

                // negative DML counter must be used for DDL time, no need to release DML
                if (sync.Counter_ReqLock >= 0)
                    sync.DMLEvent.Set();
            }
        }

        public void WaitAndBeginDDL(string databaseName, Guid databaseToken, CancellationToken cancellationToken, LogScope logScope = null)
        {
            string debugMessageFormat = null;

            var alreadyExisted = GetOrCreateDMLSync(databaseName, databaseToken, -1, out var sync);
                // We created dml count with initial counter of -1 indicating DDL in progress
            if (!alreadyExisted)
                return;

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            while (true)
            {
                if (!sync.DDLEvent.WaitOne(10000))
                {
                    debugMessageFormat = debugMessageFormat ?? $"Still waiting to DDL (Duration: {{0}}) for {databaseName}/{databaseToken:D}.";
                    m_Logger?.ScopeLogWarning(logScope, string.Format(debugMessageFormat, stopwatch.Elapsed));
                }
                cancellationToken.ThrowIfCancellationRequested();

                lock (sync)
                {
                    // DDL needs exclusive use, so only an idle key (counter 0) can be taken and
                    // set to -1; while it is -1, DML waiters fail the non-negative test and other
                    // DDL waiters fail this one.
                    if (sync.Counter_ReqLock == 0)
                    {
                        sync.Counter_ReqLock = -1;
                        m_Logger?.ScopeLogTrace(logScope, "DML Counter-: {0}", sync.Counter_ReqLock);

                        // Block DML while DDL is in progress
                        sync.DMLEvent.Reset();

                        // Also, block DDL while any DDL is in progress
                        sync.DDLEvent.Reset();
                        return;
                    }
                }
            }
        }

        public void DoneDDL(string databaseName, Guid databaseToken, LogScope logScope = null)
        {
            var alreadyExisted = GetOrCreateDMLSync(databaseName, databaseToken, 0, out var sync);
            if (!alreadyExisted)
                throw new StructuredStorageServerException("DoneDDL called without any WaitAndBeginDDL.");

            lock (sync)
            {
                // A non-negative counter means no DDL is held, so ending one is rejected.
                if (sync.Counter_ReqLock >= 0)
                    throw new StructuredStorageServerException("DoneDDL called without any WaitAndBeginDDL.");

                // The counter is reset straight to 0 because a DDL holder is always alone; both
                // events are then signaled so one waiter of each kind can re-test.
                sync.Counter_ReqLock = 0;
                m_Logger?.ScopeLogTrace(logScope, "DML Counter+: {0}", sync.Counter_ReqLock);

                // Release DDL and DML now that DDL is done
                sync.DDLEvent.Set();

                sync.DMLEvent.Set();
            }
        }
    }
}
