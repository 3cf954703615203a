/*
 * Hands out SQLite connections wrapped in SqliteAccessHolder objects: one shared main connection
 * created in the constructor, and per-session connections kept in a dictionary keyed by
 * transaction id and reader index. Calls with the same non-empty transaction id share one
 * connection, while calls without one each get a new connection. When prepareClose is set, the
 * holder's callback removes the session entry, reports the remaining count to statistics and
 * disposes the connection. Without prepareClose, the entry stays registered so later calls with
 * that transaction id reuse it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;
using System.Threading;
using RALROVO.StructuredStorage.Shared;
using RALROVO.StatServer.Shared;
using RALROVO.Core.Logging;

namespace RALROVO.StructuredStorage.Engine.Sqlite
{
    public class SqliteAccesses
    {
        private ILogger m_Logger;
        private string m_ConnectionString;
        private SqliteAccess m_MainAccess;
        private long m_SqlReaderIndex;
        private IStatisticsService m_StatisticsService;
        /// <summary>
        /// Statistics key prefix: "strStor" in client-side mode and "service" otherwise.
        /// "/concurrentDbConnections" is appended to it when a session connection is released.
        /// </summary>
        private string m_HiKeyForStats;
        private bool m_ClientSideMode;
        private Action<LogScope, int> m_SendConcurrentDbConnectionsAction;

        /// <summary>
        /// Open session connections keyed by (transaction id, reader index). Every read or write of
        /// this dictionary locks on the dictionary itself.
        /// </summary>
        private Dictionary<Tuple<string, long>, SqliteAccess> m_Accesses_ReqLock;

        public SqliteAccesses(string connectionString, ILoggerFactory loggerFactory, IStatisticsService statisticsService, bool clientSideMode, Action<LogScope, int> sendConcurrentDbConnectionsAction)
        {
            this.m_ConnectionString = connectionString;
            this.m_Logger = loggerFactory != null ? loggerFactory.CreateLogger<SqliteAccesses>() : null;
            this.m_StatisticsService = statisticsService;
            this.m_ClientSideMode = clientSideMode;
            this.m_HiKeyForStats = clientSideMode ? "strStor" : "service";
            m_Accesses_ReqLock = new Dictionary<Tuple<string, long>, SqliteAccess>();

            this.m_MainAccess = new SqliteAccess(this.m_ConnectionString, this.m_Logger);
            this.m_SendConcurrentDbConnectionsAction = sendConcurrentDbConnectionsAction;
            this.m_SqlReaderIndex = 0;
        }

        public SqliteAccessHolder GetMainAccess(bool prepareClose)
        {
            // The release callback disposes the shared main connection only when prepareClose is
            // true; otherwise the connection stays open for later holders.
            return new SqliteAccessHolder(this.m_MainAccess, () =>
            {
                if (prepareClose)
                {
                    this.m_MainAccess.Dispose();
                }
            });
        }
        
        public async Task<SqliteAccessHolder> GetSessionAccess(string transactionId, bool prepareClose, CancellationToken cancellationToken, LogScope logScope)
        {
            SqliteAccess access = null;

            // Calls with a transaction id keep index 0, so they map to the same key and share a
            // connection. Without one, the atomic counter gives each call a unique key (1, 2, 3,
            // ...) and therefore a new connection.
            long sqlReaderIndex = 0;
            if (string.IsNullOrEmpty(transactionId))
            {
                sqlReaderIndex = Interlocked.Increment(ref m_SqlReaderIndex);
            }
            Tuple<string, long> key = Tuple.Create(transactionId, sqlReaderIndex);

            // Stays -1 when an existing connection is reused, so the count is logged and reported
            // only when a connection was added.
            int conCount_Plus = -1;

            lock (m_Accesses_ReqLock)
            {
                if (!m_Accesses_ReqLock.TryGetValue(key, out access))
                {
                    access = new SqliteAccess(m_ConnectionString, m_Logger);
                    m_Accesses_ReqLock.Add(key, access);
                    conCount_Plus = m_Accesses_ReqLock.Count;
                    m_Logger?.ScopeLogTrace(logScope, "DB Conn for tranId: {0}, cmdIdx: {1} - Opening", transactionId, sqlReaderIndex);
                }
                else
                {
                    m_Logger?.ScopeLogTrace(logScope, "DB Conn for tranId: {0}, cmdIdx: {1} - Reusing", transactionId, sqlReaderIndex);
                }
            }
            if (conCount_Plus >= 0)
            {
                // Counts of 40 and above are logged as warnings instead of trace.
                if (conCount_Plus < 40)
                {
                    m_Logger?.ScopeLogTrace(logScope, "DB Conn Count+: {0}", conCount_Plus + 1);
                }
                else
                {
                    m_Logger?.ScopeLogWarning(logScope, "DB Conn Count+: {0}", conCount_Plus + 1);
                }
                m_SendConcurrentDbConnectionsAction?.Invoke(logScope, conCount_Plus);
            }

            // Runs outside the lock, so a slow open does not hold up other callers of the
            // dictionary.
            await access.AssureConnectionAsync(cancellationToken, logScope);

            if (prepareClose)
            {
                return new SqliteAccessHolder(access, () =>
                {
                    int conCount_Minus;
                    lock (m_Accesses_ReqLock)
                    {
                        // The captured access variable is overwritten here. If the key is no
                        // longer present, access becomes null and the disposal below is skipped.
                        if (m_Accesses_ReqLock.TryGetValue(key, out access))
                        {
                            m_Accesses_ReqLock.Remove(key);
                        }
                        conCount_Minus = m_Accesses_ReqLock.Count;
                    }
                    m_Logger?.ScopeLogTrace(logScope, "DB Conn Count-: {0}", conCount_Minus + 1);
                    m_StatisticsService?.SendServiceValue(m_HiKeyForStats + "/concurrentDbConnections", conCount_Minus, null, MessageOperation.SET_ACTUAL);

                    if (access != null)
                    {
                        try
                        {
                            m_Logger?.ScopeLogTrace(logScope, "DB Conn for tranId: {0}, cmdIdx: {1} - Closing", transactionId, sqlReaderIndex);
                            access.Dispose();
                        }
                        catch (Exception ex)
                        {
                            m_Logger?.ScopeLogError(logScope, ex, "Failed dispose of SqliteAccess.");
                        }
                    }
                });
            }
            else
            {
                return new SqliteAccessHolder(access, null);
            }
        }
    }
}
