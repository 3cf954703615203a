/*
 * Hands out SqliteAccess instances inside holders whose Close action decides what closing does.
 * One main access is created up front and shared. Session accesses live in a locked dictionary
 * keyed by transaction id plus a counter. Calls with a transaction id always use counter 0 and so
 * reuse one access until it is closed; calls without one draw a new counter value and get a new
 * access. GetSessionAccess opens the access before returning it, and a closing holder removes the
 * access, reports the remaining count and disposes it.
 */
using RALROVO.Core.Logging;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Engine.Sqlite
{
    /// <summary>
    /// Close runs the supplied action if there is one. With a null action, Close does nothing and
    /// the access stays registered and open.
    /// </summary>
    internal class SqliteAccessHolder
    {
        public readonly SqliteAccess Access;

        private Action m_Close;

        public SqliteAccessHolder(SqliteAccess access, Action close)
        {
            Access = access;
            m_Close = close;
        }

        public void Close()
        {
            if (m_Close != null)
                m_Close();
        }
    }

    internal class SqliteAccesses
    {
        private readonly ILogger m_Logger;

        private string m_ConnectionString;

        private SqliteAccess m_MainAccess;

        /// <summary>
        /// Gives each call without a transaction its own key. It is incremented atomically, so
        /// concurrent callers never share a value, and the first such key gets 1, leaving 0 to
        /// transactions.
        /// </summary>
        private long m_SqlReaderIndex;

        private IStatisticsService m_StatisticsService;

        /// <summary>
        /// Read and written only while holding a lock on the dictionary itself.
        /// </summary>
        private Dictionary<Tuple<string, long>, SqliteAccess> m_Accesses_ReqLock;

        public SqliteAccesses(string connectionString, ILoggerFactory loggerFactory, IStatisticsService statisticsService)
        {
            m_ConnectionString = connectionString;
            m_Logger = loggerFactory?.CreateLogger<SqliteAccesses>();
            m_StatisticsService = statisticsService;
            m_Accesses_ReqLock = new Dictionary<Tuple<string, long>, SqliteAccess>();
            m_MainAccess = new SqliteAccess(m_ConnectionString, m_Logger);
            m_SqlReaderIndex = 0;
        }

        /// <summary>
        /// The main access is not opened here. With prepareClose true, Close disposes the shared
        /// main access for everyone using it.
        /// </summary>
        internal SqliteAccessHolder GetMainAccess(bool prepareClose)
        {
            return new SqliteAccessHolder(m_MainAccess, () =>
            {
                if (prepareClose)
                {
                    m_MainAccess.Dispose();
                }
            });
        }

        internal async Task<SqliteAccessHolder> GetSessionAccess(string transactionId, bool prepareClose, CancellationToken cancellationToken, LogScope logScope)
        {
            SqliteAccess access = null;

            long sqlReaderIndex = 0;

            if (string.IsNullOrEmpty(transactionId))
            {
                sqlReaderIndex = Interlocked.Increment(ref m_SqlReaderIndex);
            }

            // Example: transactionId "t1" maps to ("t1", 0) on every call, so the second call
            // reuses the first access. Two calls with no id get (null, 1) and (null, 2).
            Tuple<string, long> key = new Tuple<string, long>(transactionId, sqlReaderIndex);

            int connCount = -1;
            lock (m_Accesses_ReqLock)
            {
                if (!m_Accesses_ReqLock.TryGetValue(key, out access))
                {
                    access = new SqliteAccess(m_ConnectionString, m_Logger);
                    m_Accesses_ReqLock.Add(key, access);
                    connCount = m_Accesses_ReqLock.Count;
                    m_Logger?.ScopeLogTrace(logScope, "DB Conn for tranId: {0}, cmdIdx: {1} - Opening", transactionId, sqlReaderIndex);
                }
                else
                {
                    m_Logger?.ScopeLogTrace(logScope, "DB Conn for tranId: {0}, cmdIdx: {1} - Reusing", transactionId, sqlReaderIndex);
                }
            }

            // connCount stays -1 when an existing access was reused, so counts are logged only for
            // new entries. At 40 or more entries the log level switches to warning.
            if (connCount >= 0)
            {
                if (connCount < 40)
                {
                    m_Logger?.ScopeLogTrace(logScope, "DB Conn Count+: {0}", connCount + 1);
                }
                else
                {
                    m_Logger?.ScopeLogWarning(logScope, "DB Conn Count+: {0}", connCount + 1);
                }
            }

            // Done outside the dictionary lock, because opening may await.
            await access.AssureConnectionAsync(cancellationToken, logScope);

            if (prepareClose)
            {
                return new SqliteAccessHolder(access, () =>
                {
                    int remainingCount;

                    lock (m_Accesses_ReqLock)
                    {
                        // TryGetValue writes into the captured access variable. On a miss, such as
                        // a second Close for the same key, it becomes null, so the dispose below
                        // is skipped as well.
                        if (m_Accesses_ReqLock.TryGetValue(key, out access))
                        {
                            m_Accesses_ReqLock.Remove(key);
                        }

                        remainingCount = m_Accesses_ReqLock.Count;
                    }

                    m_Logger?.ScopeLogTrace(logScope, "DB Conn Count-: {0}", remainingCount + 1);
                    // Reports the entry count after the removal.
                    m_StatisticsService?.SendActualServiceValue($"strStor/concurrentDbConnections", remainingCount);


                    if (access != null)
                    {
                        try
                        {
                            m_Logger?.ScopeLogTrace(logScope, "DB Conn for tranId: {0}, cmdIdx: {1} - Closing", transactionId, sqlReaderIndex);
                            access.Dispose();
                        }
                        catch (Exception err)
                        {
                            m_Logger?.ScopeLogError(logScope, err, "Failed dispose of SqliteAccess.");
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
