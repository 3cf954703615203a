/*
 * Coordinates commands per database name and token: up to a configured number of DML commands may
 * run at once, while a DDL command runs alone. Each database gets a DMLSync whose counter holds
 * the number of running DML commands, 0 when idle or -1 during DDL. Its two auto-reset events each
 * admit one waiter at a time to re-check the counter. Each WaitAndBeginDML must be paired with
 * DoneDML, and each WaitAndBeginDDL with DoneDDL.
 */
using RALROVO.Core.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;

namespace RALROVO.StructuredStorage.Engine
{
    /// <summary>
    /// Serves as the dictionary key and, through a default instance, as its comparer; two keys are
    /// equal when the tokens match and the names are equal ignoring case.
    /// </summary>
    internal struct DbNameAndToken : System.Collections.Generic.IEqualityComparer<DbNameAndToken>
    {
        public string DatabaseName;
        public Guid DatabaseToken;

        public bool Equals(DbNameAndToken x, DbNameAndToken y)
        {
            return x.DatabaseToken.Equals(y.DatabaseToken) && x.DatabaseName.Equals(y.DatabaseName, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(DbNameAndToken obj)
        {
            // The name is hashed ignoring case, so names that differ only in case hash alike,
            // matching Equals.
            return obj.DatabaseToken.GetHashCode() ^ StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.DatabaseName);
        }
    }

    /// <summary>
    /// The counter is read and changed only under a lock on this instance; both events start
    /// signaled.
    /// </summary>
    class DMLSync
    {
        public int Counter_ReqLock;
        public AutoResetEvent DDLEvent;
        public AutoResetEvent DMLEvent;

        public DMLSync(int counter)
        {
            Counter_ReqLock = counter;
            DDLEvent = new AutoResetEvent(true);
            DMLEvent = new AutoResetEvent(true);
        }
    }

    class CmdLocks
    {
        ILogger m_Logger;
        ILoggerFactory m_LoggerFactory;

        System.Collections.Generic.Dictionary<DbNameAndToken, DMLSync> m_DML_ReqLock; // name -> (state, counter)
        /// <summary>
        /// Limit on concurrent DML per database when the constructor receives null.
        /// </summary>
        int m_MaxConcurrentDML = 100;

        public CmdLocks(ILoggerFactory loggerFactory, int? maxConcurrentDML)
        {
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<CmdLocks>();

            m_DML_ReqLock = new System.Collections.Generic.Dictionary<DbNameAndToken, DMLSync>(new DbNameAndToken());
            if (maxConcurrentDML.HasValue)
                m_MaxConcurrentDML = maxConcurrentDML.Value;
            m_Logger?.LogInformation("MaxConcurrentDML: {0}", m_MaxConcurrentDML);
        }


        /// <summary>
        /// Returns true if an entry already existed; otherwise adds one whose counter is
        /// counterForCreate and returns false, so the creating caller already counts as the first
        /// holder.
        /// </summary>
        bool GetOrCreateDMLSync(string databaseName, Guid databaseToken, int counterForCreate, out DMLSync sync)
        {
            DbNameAndToken key = new DbNameAndToken() { DatabaseName = databaseName, DatabaseToken = databaseToken };
            lock (m_DML_ReqLock)
            {
                if (m_DML_ReqLock.TryGetValue(key, out sync))
                {
                    return true;
                }
                sync = new DMLSync(counterForCreate);
                m_DML_ReqLock.Add(key, sync);
                return false;
            }
        }

        internal void WaitAndBeginDML(string databaseName, Guid databaseToken, CancellationToken cancellationToken, LogScope logScope = null)
        {
            DMLSync sync;
            string logMsg = null;
            // Creating the entry with 1 registers this DML as the first one, so the caller
            // proceeds without waiting.
            bool alreadyExisted = GetOrCreateDMLSync(databaseName, databaseToken, 1, out sync);
            
            if (!alreadyExisted)
                return;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            while (true)
            {
                // Waits up to 10 seconds and logs on timeout, then checks the counter anyway; the
                // auto-reset event lets one waiter through per signal.
                if (!sync.DMLEvent.WaitOne(10000))
                {
                    logMsg = logMsg ?? string.Format("Still waiting to DML (Duration: {0}) for {1}/{2:D}.", "{0}", databaseName, databaseToken);
                    m_Logger?.ScopeLogWarning(logScope, string.Format(logMsg, sw.Elapsed));
                }
                cancellationToken.ThrowIfCancellationRequested();

                lock (sync)
                {
                    // Entry needs no running DDL (counter not -1) and room under the limit; e.g.
                    // with a limit of 2 and two DML running, a third loops until DoneDML lowers
                    // the counter to 1.
                    if (sync.Counter_ReqLock >= 0 && sync.Counter_ReqLock < m_MaxConcurrentDML)
                    {
                        sync.Counter_ReqLock++;
                        m_Logger?.ScopeLogTrace(logScope, "DML Counter+: {0}", sync.Counter_ReqLock);
                        // Signals again so the next DML waiter can check, and blocks DDL while DML
                        // runs.
                        sync.DMLEvent.Set();
                        sync.DDLEvent.Reset();
                        break;
                    }
                }
            }
        }
        internal void DoneDML(string databaseName, Guid databaseToken, LogScope logScope = null)
        {
            DMLSync sync;
            // A missing entry is created with counter 0 before the throw, so later calls find it.
            if (!GetOrCreateDMLSync(databaseName, databaseToken, 0, out sync))
            {
                throw new StructuredStorageServerException("DoneDML called without any WaitAndBeginDML.");
            }
            lock (sync)
            {
                if (sync.Counter_ReqLock <= 0)
                {
                    throw new StructuredStorageServerException("DoneDML called moretimes than WaitAndBeginDML.");
                }
                sync.Counter_ReqLock--;
                m_Logger?.ScopeLogTrace(logScope, "DML Counter-: {0}", sync.Counter_ReqLock);
                // The last DML to finish signals DDL; DMLEvent is signaled on every release, so a
                // waiter held at the limit can enter.
                if (sync.Counter_ReqLock == 0)
                {
                    sync.DDLEvent.Set();
                }
                if (sync.Counter_ReqLock >=0)
                {
                    sync.DMLEvent.Set();
                }
            }
        }

        internal void WaitAndBeginDDL(string databaseName, Guid databaseToken, CancellationToken cancellationToken, LogScope logScope = null)
        {
            DMLSync sync;
            string logMsg = null;
            // Creating the entry with -1 marks this DDL as running at once.
            bool alreadyExisted = GetOrCreateDMLSync(databaseName, databaseToken, -1, out sync);

            if (!alreadyExisted)
                return;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            while (true)
            {
                if (!sync.DDLEvent.WaitOne(10000))
                {
                    logMsg = logMsg ?? string.Format("Still waiting to DDL (Duration: {0}) for {1}/{2:D}.", "{0}", databaseName, databaseToken);
                    m_Logger?.ScopeLogWarning(logScope, string.Format(logMsg, sw.Elapsed));
                }
                cancellationToken.ThrowIfCancellationRequested();

                lock (sync)
                {
                    // DDL starts only when no DML is running and no other DDL holds the counter;
                    // both events are reset so new DML and DDL waiters block until DoneDDL.
                    if (sync.Counter_ReqLock == 0)
                    {
                        sync.Counter_ReqLock = -1;
                        m_Logger?.ScopeLogTrace(logScope, "DML Counter-: {0}", sync.Counter_ReqLock);
                        sync.DMLEvent.Reset();
                        sync.DDLEvent.Reset();
                        break;
                    }
                }
            }
        }

        internal void DoneDDL(string databaseName, Guid databaseToken, LogScope logScope = null)
        {
            DMLSync sync;
            if (!GetOrCreateDMLSync(databaseName, databaseToken, 0, out sync))
            {
                throw new StructuredStorageServerException("DoneDDL called without any WaitAndBeginDDL.");
            }
            lock (sync)
            {
                // A counter of 0 or more means no DDL is running, so the call is rejected.
                if (sync.Counter_ReqLock >= 0)
                {
                    throw new StructuredStorageServerException("DoneDDL called without any WaitAndBeginDDL.");
                }
                // Returning to 0 and signaling both events lets either a DML or a DDL waiter go
                // next.
                sync.Counter_ReqLock = 0;
                m_Logger?.ScopeLogTrace(logScope, "DML Counter+: {0}", sync.Counter_ReqLock);
                sync.DDLEvent.Set();
                sync.DMLEvent.Set();
            }
        }
    }

}
