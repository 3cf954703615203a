/*
 * Wraps one System.Data.SQLite connection with reopening, rate-limited health checks, schema
 * commands and helpers that turn raw column values into strings, booleans and unsigned numbers.
 * The constructor only builds the connection; AssureConnectionAsync opens or reopens it while
 * holding a one-slot semaphore. CheckConnectionAsync calls AssureConnectionAsync at most about
 * once per second and hands back the last stored result in between, with the time and result kept
 * under a lock. The schema methods create commands on the shared connection and do not open it
 * themselves, so it must already be open when they run. Failures in the async operations are
 * rethrown as StructuredStorageServerException with EXCEPTION_ERROR and a message naming the
 * object and the SQL.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Engine.Sqlite
{
    /// <summary>
    /// Owns its connection: Dispose releases it and sets the field to null, and after that
    /// CreateCommand throws instead of using it.
    /// </summary>
    internal class SqliteAccess : IDisposable
    {
        private readonly ILogger m_Logger;

        private string m_ConnectionString;
        private System.Data.SQLite.SQLiteConnection m_Connection;

        /// <summary>
        /// Guards m_LastPing and m_LastPingStatus together, because CheckConnectionAsync reads and
        /// writes both from concurrent callers.
        /// </summary>
        private object m_LastPingLock;
        /// <summary>
        /// UTC time when the last check actually went to the connection. Its default of
        /// DateTime.MinValue makes the first check always run.
        /// </summary>
        private DateTime m_LastPing;
        /// <summary>
        /// Result of the last finished check, handed back to callers within the one-second window.
        /// It starts as false.
        /// </summary>
        private bool m_LastPingStatus;

        /// <summary>
        /// Lets only one AssureConnectionAsync run at a time, so concurrent callers cannot open or
        /// reopen the same connection at once.
        /// </summary>
        private SemaphoreSlim m_ConnectTaskSemaphoreSlim;

        /// <summary>
        /// Null until AssureConnectionAsync first finds the connection open.
        /// </summary>
        private string m_DatabaseName;
        internal string DatabaseName { get { return m_DatabaseName; } }

        public SqliteAccess(string connectionString, ILogger logger)
        {
           
            m_ConnectionString = connectionString;
            m_Logger = logger;
            m_LastPingLock = new object();

            m_ConnectTaskSemaphoreSlim = new SemaphoreSlim(1, 1);

            // Only constructs the connection; opening is left to AssureConnectionAsync.
            m_Connection = new System.Data.SQLite.SQLiteConnection(m_ConnectionString);
            
                       
            m_Connection.Disposed += Connection_Disposed;
            m_Connection.StateChange += Connection_StateChange;
        }

        /// <summary>
        /// Logs only transitions into Broken. AssureConnectionAsync deals with that state by
        /// closing and reopening.
        /// </summary>
        private void Connection_StateChange(object sender, StateChangeEventArgs e)
        {
            if (e.CurrentState == ConnectionState.Broken)
            {
                m_Logger?.LogWarning("ConnectionStateChanged: {0} -> {1}", e.OriginalState, e.CurrentState);
            }
        }

        private void Connection_Disposed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A second call finds the field already null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_Connection != null)
            {
                m_Connection.Dispose();
                m_Connection = null;
            }
        }

        #region Access

        /// <summary>
        /// Loops until the state is Open, Executing or Fetching. From Closed it opens the
        /// connection, from Broken it closes and then reopens, and from Connecting it only waits.
        /// Cancellation is checked once per pass. Any failure inside the try, cancellation
        /// included, is rethrown wrapped in StructuredStorageServerException.
        /// </summary>
        internal async Task AssureConnectionAsync(CancellationToken cancellationToken, LogScope logScope = null)
        {
            // Timing starts before the semaphore wait, so the slow-call warning and the failure
            // message include time spent queued behind other callers.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Awaited outside the try, so a canceled wait surfaces unwrapped and never reaches the
            // finally, which would release a slot this call never took.
            await m_ConnectTaskSemaphoreSlim.WaitAsync(cancellationToken);
            try
            {
                bool connected;
                do
                {
                    ConnectionState lastState = m_Connection.State;
                    connected = (lastState == ConnectionState.Open) || (lastState == ConnectionState.Executing) || (lastState == ConnectionState.Fetching);
                    if (connected)
                    {
                        // The continue jumps to the while test, which ends the loop because
                        // connected is true.
                        m_DatabaseName = m_Connection.Database;
                        continue;
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    
                    switch (lastState)
                    {
                        case ConnectionState.Closed:
                            await m_Connection.OpenAsync(cancellationToken);
                            break;
                        case ConnectionState.Broken:
                            m_Connection.Close();
                            await m_Connection.OpenAsync(cancellationToken);
                            break;
                        case ConnectionState.Connecting:
                            break;
                    }

                    // If the state did not move, for example while Connecting where nothing is
                    // done, the loop pauses 5 ms so it does not spin.
                    if (m_Connection.State == lastState)
                    {
                        await Task.Delay(5);
                    }
                }
                while (!connected);

                // Example: a call that took 1.2 s in total, queueing plus opening, logs a warning.
                // Exactly 1000 ms does not, because the test is strictly greater.
                if (stopwatch.ElapsedMilliseconds > 1000)
                {
                    m_Logger?.ScopeLogWarning(logScope, "AssureConnection takes long time {0}", stopwatch.Elapsed);
                }
            }
            catch (Exception err)
            {
                throw new StructuredStorageServerException(err, StructuredStorageResultCode.EXCEPTION_ERROR, string.Format("Assure connection failed after {0}. Connection state = {1}.",
                    stopwatch.Elapsed, m_Connection.State));
            }
            finally
            {
                m_ConnectTaskSemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Returns the stored result when the previous check began within the last second.
        /// Otherwise it stamps the time first, so callers arriving meanwhile get the old status
        /// instead of starting their own attempt, and then assures the connection. Errors are
        /// logged rather than thrown and yield false.
        /// </summary>
        internal async Task<bool> CheckConnectionAsync(CancellationToken cancellationToken, LogScope logScope = null)
        {
            bool pingReport;
            try
            {
                lock (m_LastPingLock)
                {
                    pingReport = m_LastPingStatus;
                    // Example: with checks at t=0.0 s and t=0.8 s, the second returns whatever
                    // status is stored, possibly the older one if the first has not finished. A
                    // check at t=1.5 s goes to the connection again.
                    if ((DateTime.UtcNow - m_LastPing).TotalSeconds <= 1)
                    {
                        return pingReport;
                    }
                    // Stamped before the attempt, so even a failing attempt holds off further
                    // attempts for a second.
                    m_LastPing = DateTime.UtcNow;
                }               

                await AssureConnectionAsync(cancellationToken, logScope);

                pingReport = true;
                if (pingReport)
                {
                    m_Logger?.ScopeLogInformation(logScope, "Checking connecting to StructuredStorage Sqlite succeeded.");
                }
                else
                {
                    m_Logger?.ScopeLogWarning(logScope, "Checking connecting to StructuredStorage Sqlite failed. Ping returned false.");
                }
            }
            catch (Exception err)
            {
                pingReport = false;
                // Cancellation is told apart so that a timeout gets its own log line.
                if (err.IsCanceledException())
                {
                    m_Logger?.ScopeLogError(logScope, "Checking connecting to StructuredStorage Sqlite server exceeded the timeout.");
                }
                else
                {
                    m_Logger?.ScopeLogError(logScope, "Connection to StructuredStorage Sqlite server has failed. {0}", err.Message);
                }
            }

            // Placed after the try, so both the success path and the failure path update the
            // stored status.
            lock (m_LastPingLock)
            {
                m_LastPingStatus = pingReport;
            }

            return pingReport;
        }

        #endregion

        #region Transaction

        /// <summary>
        /// Runs synchronously on the shared connection and only wraps the result in a completed
        /// task. The token is not consulted.
        /// </summary>
        internal async Task<System.Data.SQLite.SQLiteTransaction> BeginTransactioAsync(CancellationToken cancellationToken)
        {
            return await Task.FromResult(m_Connection.BeginTransaction());
        }

        #endregion

        #region Operations

        /// <summary>
        /// After Dispose has set the connection to null, this throws
        /// StructuredStorageServerException rather than a null reference exception.
        /// </summary>
        private System.Data.SQLite.SQLiteCommand CreateCommand(CommandType commandType, string commandText)
        {
            if (m_Connection == null)
            {
                throw new StructuredStorageServerException("Database not connected");
            }

            System.Data.SQLite.SQLiteCommand dbCommand = m_Connection.CreateCommand();
            dbCommand.CommandText = commandText;
            dbCommand.CommandType = commandType;

            return dbCommand;
        }

        internal System.Data.SQLite.SQLiteCommand CreateCommandText(string commandText)
        {
            return CreateCommand(CommandType.Text, commandText);
        }

        /// <summary>
        /// Uses the default Guid format: 32 lowercase hex digits in hyphenated 8-4-4-4-12 groups.
        /// </summary>
        internal string GuidToString(Guid guid)
        {
            return guid.ToString();
        }

        /// <summary>
        /// Null and DBNull both map to null, and strings pass through. Anything else goes through
        /// Convert.ToString with the current culture; for example, a long 42 becomes "42".
        /// </summary>
        internal string DBValueAsString(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            if (value is string)
            {
                return (string)(object)value;
            }
            return (string)Convert.ToString(value);
        }

        /// <summary>
        /// A stored bool is returned as is. Any other value counts as true when it is nonzero after
        /// the uint conversion: 1 or 2 give true, and 0 gives false. DBNull is not special-cased
        /// here; the nullable variants below handle it.
        /// </summary>
        internal bool DBValueAsBool(object value)
        {
            if (value is bool)
            {
                return (bool)(object)value;
            }
            return DBValueAsUint(value) != 0;
        }

        /// <summary>
        /// SQLite integer columns come back as long, so the direct casts cover the usual cases.
        /// Other types fall back to Convert.ToUInt32, which parses strings and range-checks its
        /// input.
        /// </summary>
        internal uint DBValueAsUint(object value)
        {
            if (value is uint)
            {
                return (uint)(object)value;
            }
            if (value is ulong)
            {
                return (uint)(ulong)value;
            }
            if (value is int)
            {
                return (uint)(int)value;
            }
            if (value is long)
            {
                return (uint)(long)value;
            }
            return Convert.ToUInt32(value);
        }

        /// <summary>
        /// Uses the same type dispatch as DBValueAsUint but widens to 64 bits, so long values above
        /// the uint range, such as 5000000000, come back whole.
        /// </summary>
        internal ulong DBValueAsUlong(object value)
        {
            if (value is uint)
            {
                return (uint)value;
            }
            if (value is ulong)
            {
                return (ulong)value;
            }
            if (value is int)
            {
                return (ulong)(int)value;
            }
            if (value is long)
            {
                return (ulong)(long)value;
            }
            return Convert.ToUInt64(value);
        }


        /// <summary>
        /// Null or DBNull gives null instead of going into the plain converter. Every other value
        /// goes through DBValueAsUint.
        /// </summary>
        internal uint? DBValueAsUintNull(object value)
        {
            if (value is System.DBNull || value == null)
            {
                return null;
            }
            return DBValueAsUint(value);
        }

        internal ulong? DBValueAsUlongNull(object value)
        {
            if (value is System.DBNull || value == null)
            {
                return null;
            }
            return DBValueAsUlong(value);
        }

        /// <summary>
        /// A null or empty databaseName queries the main schema table. Otherwise the name is used
        /// as a prefix; for example, "aux" reads aux.sqlite_master of an attached database. Names
        /// are collected case-insensitively, so names differing only in case count once.
        /// </summary>
        internal async Task<HashSet<string>> ListTablesAsync(string databaseName, CancellationToken cancellationToken)
        {
            try
            {
                HashSet<string> tables = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                System.Data.SQLite.SQLiteCommand command = CreateCommandText(string.Format("SELECT name FROM {0} WHERE type = 'table'", string.IsNullOrEmpty(databaseName) ? "sqlite_master" : databaseName + ".sqlite_master"));
                using (DbDataReader dataReader = await command.ExecuteReaderAsync(cancellationToken))
                {
                   while (await dataReader.ReadAsync(cancellationToken))
                   {
                       tables.Add(dataReader.GetString(0));
                   }
                }

                return tables;
            }
            catch (Exception err)
            {
                throw new StructuredStorageServerException(err, StructuredStorageResultCode.EXCEPTION_ERROR, string.Format("List tables from database '{0}' failed.", databaseName));
            }
        }

        /// <summary>
        /// Unlike ListTablesAsync, this always applies the databaseName prefix, so it needs a
        /// schema name such as main. COUNT(1) comes back as a long, and a nonzero count gives true.
        /// A null tableName is bound as an empty string.
        /// </summary>
        internal async Task<bool> FindTableAsync(string databaseName, string tableName, CancellationToken cancellationToken)
        {
            try
            {
                System.Data.SQLite.SQLiteCommand command = CreateCommandText(string.Format("SELECT COUNT(1) FROM {0}.sqlite_master WHERE type = 'table' AND name = @name", databaseName));
                command.Parameters.AddWithValue("@name", tableName ?? string.Empty);
                object value = await command.ExecuteScalarAsync(cancellationToken);
                return DBValueAsUint(value) != 0;
            }
            catch (Exception err)
            {
                throw new StructuredStorageServerException(err, StructuredStorageResultCode.EXCEPTION_ERROR, string.Format("Find table '{0}' in database '{1}' failed.", tableName, databaseName));
            }
        }

        /// <summary>
        /// Because of IF NOT EXISTS, a repeat call does nothing, even when tableDefs differ from
        /// the existing table. sql is declared before the try so the failure message can include
        /// the statement that was built.
        /// </summary>
        internal async Task CreateTableAsync(string tableName, string tableDefs, CancellationToken cancellationToken)
        {
            string sql = null;
            try
            {
                sql = string.Format("CREATE TABLE IF NOT EXISTS `{0}` ({1}); ", tableName, tableDefs);
                await CreateCommandText(sql).ExecuteNonQueryAsync();
                m_Logger?.LogInformation("DB table created. SQL: \r\n{0}", sql);
            }
            catch (Exception err)
            {
                throw new StructuredStorageServerException(err, StructuredStorageResultCode.EXCEPTION_ERROR, string.Format("Create table '{0}' failed. SQL:\r\n{1}", tableName, sql));
            }
        }

        /// <summary>
        /// There is no IF EXISTS, so dropping a missing table fails and surfaces as
        /// StructuredStorageServerException. The name is inserted without the backquotes the create
        /// methods use.
        /// </summary>
        internal async Task DropTableAsync(string tableName, CancellationToken cancellationToken)
        {
            string sql = null;
            try
            {
                sql = string.Format("DROP TABLE {0}", tableName);
                await CreateCommandText(sql).ExecuteNonQueryAsync();
                m_Logger?.LogInformation("DB table dropped. SQL:\r\n{0}", sql);
            }
            catch (Exception err)
            {
                throw new StructuredStorageServerException(err, StructuredStorageResultCode.EXCEPTION_ERROR, string.Format("Drop table '{0}' failed. SQL:\r\n{1}", tableName, sql));
            }
        }

        /// <summary>
        /// Example: unique true, index ix_a, table t and columns "a, b" give CREATE UNIQUE INDEX
        /// `ix_a` ON `t` (a, b);. The columns text is inserted as given, so it can list several
        /// columns with sort order.
        /// </summary>
        internal async Task CreateIndexAsync(string tableName, string indexName, bool unique, string columns, CancellationToken cancellationToken)
        {
            string sql = null;
            try
            {
                sql = string.Format("CREATE {0} INDEX `{1}` ON `{2}` ({3}); ",
                    unique ? "UNIQUE":string.Empty, indexName, tableName, columns);
                await CreateCommandText(sql).ExecuteNonQueryAsync();
                m_Logger?.LogInformation("DB index created. SQL: \r\n{0}", sql);
            }
            catch (Exception err)
            {
                throw new StructuredStorageServerException(err, StructuredStorageResultCode.EXCEPTION_ERROR, string.Format("Create index '{0}' failed. SQL:\r\n{1}", tableName, sql));
            }
        }

        /// <summary>
        /// Column names are inserted unquoted, while table and constraint names get backquotes.
        /// Errors come back with the constraint name and the built SQL.
        /// </summary>
        internal async Task CreateForeignKeyAsync(string constraintName, string tableName, string columnName, string foreignTableName, string foreignColumnName, CancellationToken cancellationToken)
        {
            string sql = null;
            try
            {
                sql = string.Format("ALTER TABLE `{0}` ADD CONSTRAINT `{1}` FOREIGN KEY({2}) REFERENCES `{3}` ({4})",
                    tableName, constraintName, columnName, foreignTableName, foreignColumnName);
                await CreateCommandText(sql).ExecuteNonQueryAsync();
                m_Logger?.LogInformation("DB foreign key created. SQL:\r\n{0}", sql);
            }
            catch (Exception err)
            {
                throw new StructuredStorageServerException(err, StructuredStorageResultCode.EXCEPTION_ERROR, string.Format("Create ForeignKey '{0}' failed. SQL:\r\n{1}", constraintName, sql));
            }
        }

        #endregion
    }
}
