/*
 * Wraps one SQLite connection and serves schema work on it. AssureConnectionAsync opens or reopens
 * the shared connection one caller at a time. CheckConnectionAsync puts a one-second cached health
 * check on top of it. The DB methods build text commands on that same connection to list, find,
 * create and drop tables, indexes and foreign keys, and the DBValueAs helpers convert raw scalar
 * and reader values. Commands need an open connection, so AssureConnectionAsync should run before
 * them. SqliteAccessHolder pairs an instance with a close callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Data.SQLite;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Logging;
using RALROVO.StructuredStorage.Shared;
using RALROVO.Core.Extensions;
using System.Diagnostics;

namespace RALROVO.StructuredStorage.Engine.Sqlite
{
    /// <summary>
    /// Owns the connection from construction until Dispose, which nulls it; after that
    /// CreateCommand throws instead of building commands.
    /// </summary>
    public class SqliteAccess : IDisposable
    {
        #region Private fileds

        private ILogger m_Logger;
        private string m_ConnectionString;
        private SQLiteConnection m_Connection;

        /// <summary>
        /// m_LastPing starts at DateTime.MinValue, so the first CheckConnectionAsync call always
        /// performs a real check rather than returning the default false status.
        /// </summary>
        private object m_LastPingLock; //objet to lock check flag operations
        private DateTime m_LastPing; //store last time access was check
        private bool m_LastPingStatus; // store last ping result

        /// <summary>
        /// Count of one, so only one AssureConnectionAsync call at a time inspects and opens the
        /// connection.
        /// </summary>
        private SemaphoreSlim m_ConnectTaskSemaphoreSlim;

        /// <summary>
        /// Stays null until AssureConnectionAsync has seen the connection open.
        /// </summary>
        private string m_DatabaseName;
        public string DatabaseName
        {
            get { return m_DatabaseName; }
        }

        #endregion Private fileds

        #region Constructor/Destructor
        /// <summary>
        /// The connection is only created here, not opened; opening is left to
        /// AssureConnectionAsync.
        /// </summary>
        public SqliteAccess(string connectionString, ILogger logger)
        {
            m_ConnectionString = connectionString;
            m_Logger = logger;
            m_LastPingLock = new object();
            m_ConnectTaskSemaphoreSlim = new SemaphoreSlim(1, 1);

            m_Connection = new SQLiteConnection(m_ConnectionString);

            m_Connection.Disposed += new EventHandler(Connection_Disposed);
            m_Connection.StateChange += new System.Data.StateChangeEventHandler(Connection_StateChange);
        }

        /// <summary>
        /// Only transitions into Broken are logged; AssureConnectionAsync recovers from that state
        /// on its next run.
        /// </summary>
        private void Connection_StateChange(object sender, StateChangeEventArgs e)
        {
            if (e.CurrentState == System.Data.ConnectionState.Broken)
                m_Logger?.LogWarning("ConnectionStateChanged: {0} -> {1}", e.OriginalState, e.CurrentState);
        }

        private void Connection_Disposed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Safe to call twice: the second call finds the field null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_Connection != null)
            {
                m_Connection.Dispose();
                m_Connection = null;
            }
        }
        #endregion Constructor/Destructor

        public async Task AssureConnectionAsync(CancellationToken cancellationToken, LogScope logScope = null)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // Waiting happens before the try block, so a cancellation here throws an unwrapped
            // cancellation exception and skips the Release in finally, matching the slot never
            // having been taken.
            await m_ConnectTaskSemaphoreSlim.WaitAsync(cancellationToken);

            try
            {
                // Polls until the state is Open, Executing or Fetching. Closed triggers an open,
                // and Broken triggers a close followed by an open. Connecting and other states
                // just wait for the state to move.
                while (true)
                {
                    var originalState = m_Connection.State;
                    var isOpen = (originalState == ConnectionState.Open || originalState == ConnectionState.Executing || originalState == ConnectionState.Fetching);

                    if (isOpen == true)
                    {
                        //database name is known only when connection is open
                        m_DatabaseName = m_Connection.Database;
                        break;
                    }

                    // Checked on every pass, so a connection stuck in Connecting still ends once
                    // the token is cancelled.
                    cancellationToken.ThrowIfCancellationRequested();

                    switch (originalState)
                    {
                        case System.Data.ConnectionState.Closed:
                            await m_Connection.OpenAsync(cancellationToken);
                            break;
                        case System.Data.ConnectionState.Broken:
                            m_Connection.Close();
                            await m_Connection.OpenAsync(cancellationToken);
                            break;
                        case System.Data.ConnectionState.Connecting:
                            break;
                        default:
                            break;
                    }

                    //wait for state change
                    if (m_Connection.State == originalState)
                        await Task.Delay(5);
                }

                // Success is still returned when slow; for example 1.3 s elapsed logs a warning
                // and completes normally.
                if (stopWatch.ElapsedMilliseconds > 1000)
                    m_Logger?.ScopeLogWarning(logScope, "AssureConnection takes long time {0}", stopWatch.Elapsed);

            }
            catch (Exception exc)
            {
                // Every failure inside the loop, including cancellation, surfaces as a DBError
                // exception carrying the elapsed time and final state.
                throw new StructuredStorageServerException(exc, StructuredStorageResultCode.DBError, $"Assure connection failed after {stopWatch.Elapsed}. Connection state = {m_Connection.State}.");
            }
            finally
            {
                m_ConnectTaskSemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Returns a cached result if the previous check started within one second. For example, a
        /// check at t=0 succeeds, a call at t=0.8 s returns true without touching the connection,
        /// and a call at t=1.5 s checks again. Failures never propagate and are reported as false.
        /// </summary>
        public async Task<bool> CheckConnectionAsync(CancellationToken cancellationToken, LogScope logScope = null)
        {
            //check access once per second
            bool result;

            lock (m_LastPingLock)
            {
                result = m_LastPingStatus;

                var diff = DateTime.UtcNow - m_LastPing;
                if (diff.TotalSeconds <= 1)
                    return result;

                // Stamped before the check runs, so callers arriving while a check is in progress
                // get the previous status instead of starting another check.
                m_LastPing = DateTime.UtcNow;
            }

            try
            {
                await this.AssureConnectionAsync(cancellationToken, logScope);
                result = true;
                if (result)
                    m_Logger?.ScopeLogInformation(logScope, "Checking connecting to StructuredStorage Sqlite succeeded.");
                else
                    m_Logger?.ScopeLogWarning(logScope, "Checking connecting to StructuredStorage Sqlite failed. Ping returned false.");
            }
            catch (Exception exc)
            {
                result = false;
                // IsCanceledException separates timeouts and cancellation from other failures, but
                // only for the log message; both yield false.
                if (exc.IsCanceledException())
                    m_Logger?.ScopeLogError(logScope, "Checking connecting to StructuredStorage Sqlite server exceeded the timeout.");
                else
                    m_Logger?.ScopeLogError(logScope, "Connection to StructuredStorage Sqlite server has failed. {0}", exc.Message);
            }

            //store last check result
            lock (m_LastPingLock)
            {
                m_LastPingStatus = result;
            }

            return result;
        }

        public async Task<SQLiteTransaction> BeginTransactioAsync(CancellationToken cancellationToken)
        {
            // BeginTransaction runs synchronously; Task.FromResult only gives it an awaitable
            // shape.
            return await Task.FromResult(m_Connection.BeginTransaction());
        }

        #region DB methods
        /// <summary>
        /// Each call returns a new command bound to the shared connection; the caller owns it.
        /// </summary>
        private SQLiteCommand CreateCommand(CommandType commandType, string commandText)
        {
            if (m_Connection == null)
                throw new StructuredStorageServerException("Database not connected");

            //we need to have unique instance of command
            var result = m_Connection.CreateCommand();

            result.CommandText = commandText;
            result.CommandType = commandType;

            return result;
        }
        public SQLiteCommand CreateCommandText(string commandText)
        {
            return CreateCommand(CommandType.Text, commandText);
        }

        public string GuidToString(Guid guid)
        {
            return guid.ToString();
        }

        /// <summary>
        /// DBNull and null both map to null, strings pass through, and anything else goes through
        /// Convert.ToString; for example 42L becomes "42".
        /// </summary>
        public string DBValueAsString(object value)
        {
            if (value is DBNull || value == null)
                return null;
            else if (value is string)
                return (string)value;
            else
                return System.Convert.ToString(value);
        }

        /// <summary>
        /// Non-bool values are treated as numbers through DBValueAsUint, so 1L gives true and 0
        /// gives false; null reaches Convert.ToUInt32(null), which yields 0 and so false.
        /// </summary>
        public bool DBValueAsBool(object value)
        {
            if (value is bool)
                return (bool)value;
            else
                return this.DBValueAsUint(value) != 0;
        }

        /// <summary>
        /// The four integer types are cast directly. Any other type goes through Convert.ToUInt32,
        /// so the string "7" gives 7, while unparsable or out-of-range input throws.
        /// </summary>
        public UInt32 DBValueAsUint(object value)
        {
            if (value is UInt32)
                return (UInt32)value;
            else if (value is UInt64)
                return (UInt32)(UInt64)value;
            else if (value is Int32)
                return (UInt32)(Int32)value;
            else if (value is Int64)
                return (UInt32)(Int64)value;
            else
                return System.Convert.ToUInt32(value);
        }

        /// <summary>
        /// Same dispatch as DBValueAsUint, but widening to 64 bits; a UInt32 value converts
        /// implicitly.
        /// </summary>
        public UInt64 DBValueAsUlong(object value)
        {
            if (value is UInt32)
                return (UInt32)value;
            else if (value is UInt64)
                return (UInt64)value;
            else if (value is Int32)
                return (UInt64)(Int32)value;
            else if (value is Int64)
                return (UInt64)(Int64)value;
            else
                return System.Convert.ToUInt64(value);
        }


        /// <summary>
        /// Nullable form: DBNull or null gives null, everything else is delegated to the
        /// non-nullable converter.
        /// </summary>
        public UInt32? DBValueAsUintNull(object value)
        {
            if (value is DBNull || value == null)
                return null;
            else
                return this.DBValueAsUint(value);
        }
        public UInt64? DBValueAsUlongNull(object value)
        {
            if (value is DBNull || value == null)
                return null;
            else
                return this.DBValueAsUlong(value);
        }

        /// <summary>
        /// return table names
        /// </summary>
        /// <returns></returns>
        public async Task<HashSet<string>> ListTablesAsync(string databaseName, CancellationToken cancellationToken)
        {
            try
            {
                // Case-insensitive, so names differing only in case count as one entry.
                var tables = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

                // databaseName is used as a schema prefix in double quotes with any inner quote
                // doubled, so a"b becomes "a""b". This reads that schema's sqlite_master, keeping
                // only rows of type table.
                var command = this.CreateCommandText($"SELECT name FROM \"{databaseName.Replace("\"", "\"\"")}\".sqlite_master WHERE type = 'table'");

                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        tables.Add(reader.GetString(0));
                    }
                }

                return tables;
            }
            catch (Exception exc)
            {
                throw new StructuredStorageServerException(exc, StructuredStorageResultCode.DBError, $"List tables from database '{databaseName}' failed.");
            }
        }

        public async Task<bool> FindTableAsync(string databaseName, string tableName, CancellationToken cancellationToken)
        {
            try
            {
                // The table name is bound as a parameter rather than spliced in. The COUNT result
                // is converted with DBValueAsUint, and nonzero means found. Text comparison here
                // uses SQLite's default case-sensitive collation, unlike the set in
                // ListTablesAsync.
                var command = this.CreateCommandText($"SELECT COUNT(1) FROM \"{databaseName.Replace("\"", "\"\"")}\".sqlite_master WHERE type = 'table' AND name = @tableName");
                command.Parameters.AddWithValue("@tableName", tableName);

                var countObject = await command.ExecuteScalarAsync(cancellationToken);

                return this.DBValueAsUint(countObject) != 0;
            }
            catch (Exception exc)
            {
                throw new StructuredStorageServerException(exc, StructuredStorageResultCode.DBError, $"Find table '{tableName}' in database '{databaseName}' failed.");
            }
        }

        public async Task CreateTableAsync(string tableName, string tableDefs, CancellationToken cancellationToken)
        {
            // Declared outside the try so the catch can include the statement text; it is still
            // null if the failure happens before assignment.
            string sql = null;
            try
            {
                // tableDefs is inserted verbatim as the column definition list. IF NOT EXISTS
                // makes the statement a no-op when the table already exists.
                sql = $"CREATE TABLE IF NOT EXISTS `{tableName}` ({tableDefs}); ";

                await this.CreateCommandText(sql).ExecuteNonQueryAsync();

                m_Logger?.LogInformation("DB table created. SQL: \r\n{0}", sql);
            }
            catch (Exception exc)
            {
                throw new StructuredStorageServerException(exc, StructuredStorageResultCode.DBError, $"Create table '{tableName}' failed. SQL:\r\n{sql}");
            }
        }

        public async Task DropTableAsync(string tableName, CancellationToken cancellationToken)
        {
            string sql = null;
            try
            {
                // The name is inserted without quoting, and with no IF EXISTS a missing table
                // makes the statement fail and raises a DBError.
                sql = $"DROP TABLE {tableName}";
                await this.CreateCommandText(sql).ExecuteNonQueryAsync();

                m_Logger?.LogInformation("DB table dropped. SQL:\r\n{0}", sql);
            }
            catch (Exception exc)
            {
                throw new StructuredStorageServerException(exc, StructuredStorageResultCode.DBError, $"Drop table '{tableName}' failed. SQL:\r\n{sql}");
            }
        }

        public async Task CreateIndexAsync(string tableName, string indexName, bool unique, string columns, CancellationToken cancellationToken)
        {
            string sql = null;
            try
            {
                // With unique=true, index "ix_a", table "t" and columns "a, b", this yields CREATE
                // UNIQUE INDEX `ix_a` ON `t` (a, b); when false, an empty string leaves an extra
                // space, which SQL ignores.
                sql = $"CREATE {(unique ? "UNIQUE" : string.Empty)} INDEX `{indexName}` ON `{tableName}` ({columns}); ";

                await this.CreateCommandText(sql).ExecuteNonQueryAsync();

                m_Logger?.LogInformation("DB index created. SQL: \r\n{0}", sql);
            }
            catch (Exception exc)
            {
                throw new StructuredStorageServerException(exc, StructuredStorageResultCode.DBError, $"Create index '{tableName}' failed. SQL:\r\n{sql}");
            }
        }

        public async Task CreateForeignKeyAsync(string constraintName, string tableName, string columnName, string foreignTableName, string foreignColumnName, CancellationToken cancellationToken)
        {
            string sql = null;
            try
            {
                // Table and constraint names are backtick-quoted, while both column lists are
                // inserted verbatim inside the parentheses.
                sql = $"ALTER TABLE `{tableName}` ADD CONSTRAINT `{constraintName}` FOREIGN KEY({columnName}) REFERENCES `{foreignTableName}` ({foreignColumnName})";

                await this.CreateCommandText(sql).ExecuteNonQueryAsync();

                m_Logger?.LogInformation("DB foreign key created. SQL:\r\n{0}", sql);
            }
            catch (Exception exc)
            {
                throw new StructuredStorageServerException(exc, StructuredStorageResultCode.DBError, $"Create ForeignKey '{constraintName}' failed. SQL:\r\n{sql}");
            }
        }


        #endregion DB methods
    }

    /// <summary>
    /// Pairs a SqliteAccess with a close action; the holder itself never disposes Access.
    /// </summary>
    public class SqliteAccessHolder
    {
        public readonly SqliteAccess Access;
        private Action m_Close;

        public SqliteAccessHolder(SqliteAccess access, Action close)
        {
            this.Access = access;
            m_Close = close;
        }

        /// <summary>
        /// Only runs the supplied callback, and a null callback makes Close a no-op.
        /// </summary>
        public void Close()
        {
            if (m_Close != null)
                m_Close();
        }
    }
}
