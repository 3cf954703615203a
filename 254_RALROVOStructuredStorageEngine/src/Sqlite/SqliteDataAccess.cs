/*
 * Turns structured select, insert, update and delete requests into SQL text and runs it on one
 * SQLite connection, optionally inside a transaction supplied by the caller. Each public operation
 * follows the same order. It validates the request against the table definition, checks key-lock
 * status, builds the SQL, waits for the DML gate when needed, takes any missing table lock, runs
 * the statement under a statistics rate monitor, and then releases locks in reverse order. Column
 * names are mapped to their stored names and types through a case-insensitive dictionary built
 * from the table definition. Every statement is restricted to the rows of this instance's project.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Logging;
using RALROVO.StatServer.Shared;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RALROVO.StructuredStorage.Engine.Sqlite
{
    /// <summary>
    /// Short-lived per-request accessor that owns a connection holder and releases it in Dispose,
    /// so create one per batch of operations and dispose it when done.
    /// </summary>
    public class SqliteDataAccess : IDisposable
    {
        /// <summary>
        /// Only used to choose the statistics key prefix.
        /// </summary>
        private bool m_ClientSideMode;

        private ILoggerFactory          m_LoggerFactory;
        private ILogger                 m_Logger;
        private LogScope                m_LogScope;
        private SqliteAccess            m_DbAccess;
        private SqliteAccessHolder      m_DbAccessHolder;
        private CancellationToken       m_CancellationToken;
        public  SchemaRecord            m_SchemaRecord;
        private SchemaVersionRecord     m_SchemaVersion;
        private SQLiteTransaction       m_Transaction;
        private KeyLocks                m_KeyLocks;
        private CmdLocks                m_CmdLocks;
        private ulong                   m_ProjectId;
        /// <summary>
        /// Lock id of the caller's session; when absent, each command must pass through the DML
        /// gate in m_CmdLocks.
        /// </summary>
        private long?                   m_LockId;
        /// <summary>
        /// True when no lock id was given; brackets every statement with WaitAndBeginDML and
        /// DoneDML.
        /// </summary>
        private bool                    m_DMLSyncNeeded;
        private IStatisticsService      m_StatisticsService;

        /// <summary>
        /// Statistics key prefix, "strStorDb" in client-side mode and "db" otherwise; combined with
        /// the operation name in every Rate call.
        /// </summary>
        private string                  m_HiKeyForStats;
        /// <summary>
        /// Callback run as the last step of Dispose, after the connection holder is closed and the
        /// lock timeout is reset.
        /// </summary>
        private Action                  m_ActionOnDispose;
         

        /// <summary>
        /// Only stores its arguments and derives a few flags; no database work happens here, and
        /// the logger stays null when no logger factory is passed.
        /// </summary>
        public SqliteDataAccess(SqliteAccessHolder accessHolder, SchemaRecord schemaRecord,
           SchemaVersionRecord schemaVersion, long? lockId, CmdLocks cmdLocks, KeyLocks keyLocks, SQLiteTransaction transaction,
           ulong projectId, ILoggerFactory loggerFactory, CancellationToken cancellationToken, LogScope logScope,
           IStatisticsService statisticsService, bool clientSideMode, Action actionOnDispose)
        {
            m_DbAccess = accessHolder.Access;
            m_DbAccessHolder = accessHolder;
            m_SchemaRecord = schemaRecord;
            m_SchemaVersion = schemaVersion;
            m_LockId = lockId;
            m_CmdLocks = cmdLocks;
            m_KeyLocks = keyLocks;
            m_Transaction = transaction;
            m_ProjectId = projectId;
            m_LoggerFactory = loggerFactory;
            m_Logger = m_LoggerFactory?.CreateLogger<SqliteDataAccess>();
            m_CancellationToken = cancellationToken;
            m_LogScope = logScope;
            // A session that holds a lock id skips the per-command DML gate; all other callers
            // wait on it.
            m_DMLSyncNeeded = !m_LockId.HasValue;
            m_StatisticsService = statisticsService;
            m_ClientSideMode = clientSideMode;
            // Chooses the first key of every statistics rate so client-side and server-side
            // timings are counted apart.
            m_HiKeyForStats = clientSideMode ? "strStorDb" : "db";
            m_ActionOnDispose = actionOnDispose;
        }

        /// <summary>
        /// Every SQL command is created through here, so all statements are traced and bound to the
        /// caller's transaction, or to none when m_Transaction is null.
        /// </summary>
        private SQLiteCommand CreateCommandInTransactionText(String text)
        {
            m_Logger?.ScopeLogTrace(m_LogScope, "SQL to execute: {0}", text);
            SQLiteCommand cmd = m_DbAccess.CreateCommandText(text);
            // Without this assignment, statements would run outside the caller's transaction and
            // its locks.
            cmd.Transaction = m_Transaction;
            return cmd;
        }

        /// <summary>
        /// Throws on the first requested column that the table lacks or that has a different type.
        /// An empty column set passes without any check.
        /// </summary>
        private void CheckColumns(SSTableDef tableDef, SSColumns columns, bool throwIfAutoIncrementedColumnFound)
        {
            foreach (SSColumn columnCheck in columns)
            {
                SSColumn column = tableDef.GetColumn(columnCheck.Name, true);
                if (column != null)
                {
                    if (column.Type != columnCheck.Type)
                        throw new StructuredStorageServerException(String.Format("Requested column '{0}' had different type '{1}' (expected '{2}').", columnCheck.GetFullName(), columnCheck.Type, column.Type));

                    // Every caller in this class passes false, so auto-increment columns are
                    // currently accepted on write input.
                    if (throwIfAutoIncrementedColumnFound && columnCheck.Type.IsAutoIncrementedPrimaryKey())
                        throw new StructuredStorageServerException(String.Format("AutoIncremented column '{0}' cannot be on input of write operation.", columnCheck.GetFullName()));
                }
                else
                {
                    throw new StructuredStorageServerException(String.Format("Requested column '{0}' not exists.", columnCheck.GetFullName()));
                }
            }
        }

        /// <summary>
        /// Wraps a single filter so the array overload can walk it; a null filter is skipped.
        /// </summary>
        private void CheckFilter(SSTableDef tableDef, SSFilter filter)
        {
            if (filter != null)
            {
                CheckFilter(tableDef, new[] {filter});
            }
        }

        /// <summary>
        /// Walks the filter tree depth-first and checks each node's columns against the full table
        /// column set. Null or empty child arrays end the recursion.
        /// </summary>
        private void CheckFilter(SSTableDef tableDef, SSFilter[] filters)
        {
            if (filters != null && filters.Length > 0)
            {
                foreach (SSFilter filter in filters)
                {
                    filter.CheckColumns(tableDef.GetColumns());
                    CheckFilter(tableDef, filter.ChildFilters);
                }
            }
        }

        /// <summary>
        /// Stored column name and logical type; the type decides how literal values are written
        /// into SQL.
        /// </summary>
        private class RealNameAndType
        {
            public String RealName;
            public SSColumnType Type;
        }

        /// <summary>
        /// Keys are compared case-insensitively, so a request may spell a column in any case. A
        /// table with two column names that differ only in case would make Add throw.
        /// </summary>
        private Dictionary<string, RealNameAndType> CreateColumnNameToRealDict(SSTableDef tableDef)
        {
            Dictionary<string, RealNameAndType> columnNameToReal = new Dictionary<string, RealNameAndType>(StringComparer.InvariantCultureIgnoreCase);
            foreach (SSColumn column in tableDef.GetColumns())
            {
                columnNameToReal.Add(column.Name, new RealNameAndType() {
                    RealName = SqliteSchemaConv.ConvertColumnNameToRealName(column.Type, column.Name, column.MaxLengthForShortString),
                    Type = column.Type
                });
            }
            return columnNameToReal;
        }

        /// <summary>
        /// Builds an array in the same order as columnNames so index i matches the i-th input
        /// column. It returns null for null input and throws KeyNotFoundException for an unknown
        /// name.
        /// </summary>
        private RealNameAndType[] CreateColumnNameToRealDict(Dictionary<string, RealNameAndType> dict, string[] columnNames)
        {
            RealNameAndType[] columnsInfo = columnNames == null ? null : new RealNameAndType[columnNames.Length];
            if (columnNames != null)
            {
                int i = -1;
                foreach (string columnName in columnNames)
                {
                    i++;
                    columnsInfo[i] = dict[columnName];
                }
            }
            return columnsInfo;
        }

        /// <summary>
        /// Writes the backquoted stored names separated by commas, with a comma before every column
        /// after the first; for columns a, b it writes `A`,`B` with A and B being the real names.
        /// </summary>
        private void AddSqlColumns(StringBuilder dest, Dictionary<string, RealNameAndType> realNamesAndTypesDict, string[] columnNames)
        {
            bool notFirst = true;
            foreach (string columnName in columnNames)
            {
                RealNameAndType nt = realNamesAndTypesDict[columnName];
                if (!notFirst)
                    dest.Append(",");
                dest.AppendFormat("`{0}`", nt.RealName);
                notFirst = false;
            }
        }

        /// <summary>
        /// Always emits the project condition first, so even a null filter limits the statement to
        /// this instance's project; any user filter is ANDed after it in parentheses.
        /// </summary>
        private void AddSqlFilter(StringBuilder dest, Dictionary<string, RealNameAndType> realNamesAndTypesDict, string prefix, string suffix, SSFilter filter)
        {
            dest.Append(prefix);
            // Uses m_ProjectId from the constructor, not the ProjectId on the request, which is
            // only used for lock checks.
            dest.AppendFormat(" `{0}` =  {1} ", "_project", this.m_ProjectId);
            if (filter != null) 
                AddSqlFilterNested(dest, realNamesAndTypesDict, " AND (", ") ", filter);            
            dest.Append(suffix);
        }

        /// <summary>
        /// Renders one filter node recursively, wrapping it in prefix and suffix. As an example, a
        /// filter AND(EQ a 1, NOT(GT b 2)) called with " AND (" and ") " produces " AND ((A=v1 AND
        /// NOT (B&gt;v2))) ", where A and B are stored names and v1 and v2 are values rendered by
        /// ConvertValueToRealValue.
        /// </summary>
        private void AddSqlFilterNested(StringBuilder dest, Dictionary<string, RealNameAndType> realNamesAndTypesDict, string prefix, string suffix, SSFilter filter)
        {
            if (filter != null)
            {
                dest.Append(prefix);

                // Group nodes need at least one child; a single child still gets its own
                // parentheses.
                if (filter.Operator == SSFilterOperator.AND || filter.Operator == SSFilterOperator.OR)
                {
                    if (filter.ChildFilters != null && filter.ChildFilters.Length >= 1)
                    {
                        dest.Append("(");
                        string opRep = filter.Operator == SSFilterOperator.AND ? " AND " : " OR ";
                        for (int i = 0; i < filter.ChildFilters.Length; i++)
                        {
                            if (i > 0)
                                dest.Append(opRep);
                            // Children get empty prefix and suffix, so only this group's
                            // parentheses surround them.
                            AddSqlFilterNested(dest, realNamesAndTypesDict, string.Empty, string.Empty, filter.ChildFilters[i]);
                        }
                        dest.Append(")");
                    }
                    else
                    {
                        throw new StructuredStorageServerException(String.Format("Invalid count of child filters ({0}) in AND/OR filter. Expected one or more child filters.", (filter.ChildFilters == null ? 0 : filter.ChildFilters.Length)));
                    }
                }
                else if (filter.Operator == SSFilterOperator.NOT)
                {
                    // NOT takes exactly one child, and that child is written inside " NOT (" ...
                    // ").
                    if (filter.ChildFilters != null && filter.ChildFilters.Length == 1)
                    {
                        AddSqlFilterNested(dest, realNamesAndTypesDict, " NOT (", ")", filter.ChildFilters[0]);
                    }
                    else
                    {
                        throw new StructuredStorageServerException(String.Format("Invalid count of child filters ({0}) in NOT filter. Expected just one child filter.", (filter.ChildFilters == null ? 0 : filter.ChildFilters.Length)));
                    }
                }
                else
                {
                    // Leaf comparison: the operator enum maps to a SQL operator, and any unlisted
                    // operator is rejected.
                    String op;
                    switch (filter.Operator)
                    {
                        case SSFilterOperator.EQ:
                            op = "=";
                            break;
                        case SSFilterOperator.NQ:
                            op = "!=";
                            break;
                        case SSFilterOperator.GT:
                            op = ">";
                            break;
                        case SSFilterOperator.GTE:
                            op = ">=";
                            break;
                        case SSFilterOperator.LT:
                            op = "<";
                            break;
                        case SSFilterOperator.LTE:
                            op = "<=";
                            break;
                        default:
                            throw new StructuredStorageServerException(string.Format("Unknown filter operator '{0}'.", filter.Operator));
                    }
                    
                    // Leaf column names are written without backquotes, unlike column lists; a
                    // name missing from the dictionary throws KeyNotFoundException.
                    dest.Append(realNamesAndTypesDict[filter.ColumnName].RealName);
                    dest.Append(op);

                    // The literal is formatted by the column's declared type, not by the runtime
                    // type of the value.
                    dest.Append(SqliteSchemaConv.ConvertValueToRealValue(realNamesAndTypesDict[filter.ColumnName].Type, filter.Value));
                }

                dest.Append(suffix);
            }
        }

        /// <summary>
        /// Appends the prefix before the first ordered column and ", " before each later one. A
        /// null sort or an empty order list adds nothing.
        /// </summary>
        private void AddSqlSort(StringBuilder dest, string prefix, string suffix, Dictionary<string, RealNameAndType> realNamesAndTypesDict, SSSort sort)
        {
            IReadOnlyList<SSColumnOrder> orders = sort?.ColumnOrderList;
            if (orders != null && orders.Count > 0)
            {
                bool notFirst = true;
                foreach (SSColumnOrder order in orders)
                {
                    String op;
                    switch (order.Order)
                    {
                        case SSOrder.Ascending:
                            op = " ASC";
                            break;
                        case SSOrder.Descending:
                            op = " DESC";
                            break;
                        default:
                            throw new StructuredStorageServerException(string.Format("Unknown order '{0}'.", order.Order));
                        // Columns with order None are skipped and do not consume the prefix, so a
                        // list with only None entries writes no ORDER BY at all.
                        case SSOrder.None:
                            continue;
                    }                    
                    
                    dest.Append(notFirst ? prefix : ", ");
                    dest.Append(realNamesAndTypesDict[order.Column].RealName);
                    dest.Append(op);
                    notFirst = false;
                }                
            }
        }

        /// <summary>
        /// Makes user-specified SELECT operation.
        /// </summary>
        /// <param name="input">Input SELECT operation specification.</param>
        /// <returns>Output of SELECT operation.</returns>
        public async Task<SelectOutput> SelectAsync(SelectInput input)
        {
            // Both the table lookup and the column subset throw for unknown names before any lock
            // or SQL work happens.
            SSTableDef tableDef = m_SchemaRecord.RealSchemaDef.GetTable(input.Table, true);
            SSColumns columns = tableDef.GetColumnsSubset(input.Columns);
            CheckFilter(tableDef, input.Filter);

            // A read may run under either a shared or an exclusive lock held by the current
            // client; the exclusive check is made only when no shared lock is held.
            KeyLockStatus lockStatus = m_KeyLocks.GetKeyLockStatus(KeyLockType.SharedLock,
                input.DatabaseName, input.DatabaseToken, input.ProjectId, input.Table, m_LockId);
    
            if (lockStatus != KeyLockStatus.LockedByCurrentClient)
            {
                lockStatus = m_KeyLocks.GetKeyLockStatus(KeyLockType.ExclusiveLock,
                    input.DatabaseName, input.DatabaseToken, input.ProjectId, input.Table, m_LockId);
                // Outside a transaction an unlocked table is allowed, because a temporary lock is
                // taken below.
                if (m_Transaction != null && lockStatus != KeyLockStatus.LockedByCurrentClient)
                    throw new StructuredStorageServerException(string.Format("For reading operation in transaction, table must be locked first."));
            }

            Dictionary<string, RealNameAndType> realNamesAndTypesDict = CreateColumnNameToRealDict(tableDef);
            CreateColumnNameToRealDict(realNamesAndTypesDict, columns.GetColumnNames());            

            // A null key means the table is already locked by this client. Otherwise a fresh id
            // names a temporary lock that is taken before the query and released in the finally
            // block.
            string autoUnlockLockKey = lockStatus == KeyLockStatus.LockedByCurrentClient ? null : m_KeyLocks.GenerateNextIdStr();

            SelectOutput output = new SelectOutput();
            // Given the schema's highest main version and the caller's main version, so the output
            // can report a version mismatch.
            output.CheckSchemaVersion(m_SchemaRecord.GetMaxMainVersion(), input.DatabaseVersionKey.MainVersion);
            output.Rows = new SSRows(columns);
            output.NextOffset = -1;

            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT ");
            AddSqlColumns(sbSql, realNamesAndTypesDict, columns.GetColumnNames());
            sbSql.AppendFormat(" FROM `{0}` ", SqliteSchemaConv.ConvertTableNameToRealName(m_SchemaRecord.RealName, tableDef.Name));
            AddSqlFilter(sbSql, realNamesAndTypesDict, " WHERE ", string.Empty, input.Filter);
            AddSqlSort(sbSql, " ORDER BY ", string.Empty, realNamesAndTypesDict, input.Sort);
            // Asks for one row more than requested so the loop can tell whether another page
            // exists. For example, Offset 20 and Count 10 use LIMIT 11 OFFSET 20.
            sbSql.AppendFormat(" LIMIT {0} OFFSET {1} ", (uint)(input.Count + 1), input.Offset);
            int fetchCount = 0;

            using (SQLiteCommand cmd = CreateCommandInTransactionText(sbSql.ToString()))
            {
                // Begins the DML section before the try, so DoneDML runs only if the wait
                // succeeded.
                if (m_DMLSyncNeeded)
                    m_CmdLocks.WaitAndBeginDML(input.DatabaseName, input.DatabaseToken, m_CancellationToken, m_LogScope);
                try
                {
                    // The table goes in the first table-list argument, whereas the write methods
                    // pass it in the second. If this call throws, the finally block that unlocks
                    // is never entered.
                    m_KeyLocks.Lock(true, autoUnlockLockKey,
                        input.DatabaseName, input.DatabaseToken,
                        null, input.ProjectId, new string[] { input.Table }, null, input.LockId, m_CancellationToken, m_LogScope
                    );

                    m_Logger?.ScopeLogTrace(m_LogScope, "DB Select - begin");
                    try
                    {
                        // Rate times the select statement; Pause and Resume below leave value
                        // conversion and row building out of the measured time.
                        using (IStatisticsMonitor monitor = m_StatisticsService.Rate(m_HiKeyForStats, "select"))
                        using (DbDataReader reader = await cmd.ExecuteReaderAsync(m_CancellationToken))
                        {
                            while (fetchCount < input.Count && await reader.ReadAsync(m_CancellationToken))
                            {
                                // Loop rule: fetchCount never exceeds input.Count, even though
                                // LIMIT allows one extra row.
                                monitor.Pause();
                                fetchCount++;

                                object[] values = new object[columns.Count];
                                for (int i = 0; i < columns.Count; i++)
                                {
                                    // Only the raw reader access is timed; conversion to the
                                    // logical value happens while paused.
                                    monitor.Resume();
                                    object val = reader.GetValue(i);
                                    monitor.Pause();
                                    values[i] = SqliteSchemaConv.ConvertRealValueToValue(columns[i].Type, val);
                                }
                                output.Rows.AddRowAllValues(values);

                                monitor.Resume();
                            }
                            // Reads the extra row only when the page is full. In the example, 10
                            // rows fetched plus an 11th available gives NextOffset 30; otherwise
                            // NextOffset stays -1.
                            if (fetchCount == input.Count && (await reader.ReadAsync(m_CancellationToken)))
                                output.NextOffset = input.Offset + fetchCount;
                        }
                    }
                    finally
                    {
                        m_Logger?.ScopeLogTrace(m_LogScope, "DB Select - end");
                        // Releases the temporary lock by its key; when the table was already held,
                        // the key is null.
                        m_KeyLocks.Unlock(autoUnlockLockKey, m_LogScope);
                    }
                }
                finally
                {
                    // Closes the DML section opened above on both success and failure.
                    if (m_DMLSyncNeeded)
                        m_CmdLocks.DoneDML(input.DatabaseName, input.DatabaseToken, m_LogScope);
                }
            }

            return output;
        }

        /// <summary>
        /// Makes user-specified INSERT operation.
        /// </summary>
        /// <param name="input">Input INSERT operation specification.</param>
        /// <returns>Output of INSERT operation.</returns>
        public async Task<InsertOutput> InsertAsync(InsertInput input)
        {
            SSTableDef tableDef = m_SchemaRecord.RealSchemaDef.GetTable(input.Table, true);
            // The false flag accepts auto-increment columns in the input.
            CheckColumns(tableDef, input.Rows.Columns, false);

            KeyLockStatus lockStatus = m_KeyLocks.GetKeyLockStatus(KeyLockType.ExclusiveLock,
                input.DatabaseName, input.DatabaseToken, input.ProjectId, input.Table, m_LockId);
            
            // Inside a transaction, writes require an exclusive lock already held by the current
            // client; shared locks do not count.
            if (m_Transaction != null && lockStatus != KeyLockStatus.LockedByCurrentClient)
                throw new StructuredStorageServerException(string.Format("For writing operation in transaction, table must be locked exclusivelly first."));

            int fieldCount = input.Rows.Columns.Count;

            String tableNameReal = SqliteSchemaConv.ConvertTableNameToRealName(m_SchemaRecord.RealName, input.Table);

            Dictionary<string, RealNameAndType> realNamesAndTypesDict = CreateColumnNameToRealDict(tableDef);
            RealNameAndType[] columnsInfo = CreateColumnNameToRealDict(realNamesAndTypesDict, input.Rows.Columns.GetColumnNames());
            
            // Same temporary-lock scheme as SelectAsync: null when the exclusive lock is already
            // held, otherwise a new id used for Lock and Unlock.
            string autoUnlockLockKey = lockStatus == KeyLockStatus.LockedByCurrentClient ? null : m_KeyLocks.GenerateNextIdStr();

            InsertOutput output = new InsertOutput();            
            output.CheckSchemaVersion(m_SchemaRecord.GetMaxMainVersion(), input.DatabaseVersionKey.MainVersion);
            output.Rows = new SSRows(new SSColumns(new[] {
                new SSColumn(name: "count", type: SSColumnType.Int32, defaultValue: 0, maxLengthForShortString: 0),
                new SSColumn(name: "startingId", type: SSColumnType.Int64, defaultValue: 0, maxLengthForShortString: 0)
            }));

            StringBuilder sbSql = new StringBuilder();
            // Builds one multi-row INSERT whose first column is always `_project`, followed by the
            // request's columns in input order.
            sbSql.AppendFormat("INSERT INTO `{0}`(", tableNameReal);
            sbSql.AppendFormat("`{0}`", "_project");
            if (input.Rows.Columns.Count > 0) 
                sbSql.Append(",");            
            AddSqlColumns(sbSql, realNamesAndTypesDict, input.Rows.Columns.GetColumnNames());
            sbSql.Append(") VALUES");

            // One parenthesised tuple per input row, separated by commas, each starting with this
            // instance's project id.
            bool first = true;
            foreach (var value in input.Rows)
            {
                if (!first)
                    sbSql.Append(",");
                first = false;

                sbSql.Append("(");
                // The project id is written as a number, matching the `_project` column added to
                // the column list.
                sbSql.Append(this.m_ProjectId);
                if (fieldCount > 0)
                    sbSql.Append(",");

                for (int i = 0; i < fieldCount; i++)
                {
                    // Each raw value is first normalised by SSColumn.FixValue against the input
                    // column's type and then formatted by the table column's type.
                    object columnValue = SSColumn.FixValue("Inserted", input.Rows.Columns[i].GetFullName, input.Rows.Columns[i].Type, value.Values[i]);
                    sbSql.Append(SqliteSchemaConv.ConvertValueToRealValue(columnsInfo[i].Type, columnValue));
                    if (i < fieldCount - 1)
                        sbSql.Append(",");
                }                

                sbSql.Append(")");
            }
            
            // Appended second statement whose scalar is the first rowid of this batch. For
            // example, 3 rows with a last rowid of 12 give 12 - 3 + 1 = 10.
            sbSql.Append("; SELECT LAST_INSERT_ROWID() - CHANGES() + 1; ");

            using (SQLiteCommand cmd = CreateCommandInTransactionText(sbSql.ToString()))
            {
                if (m_DMLSyncNeeded)
                    m_CmdLocks.WaitAndBeginDML(input.DatabaseName, input.DatabaseToken, m_CancellationToken, m_LogScope);
                try
                {
                    // Takes an exclusive lock on the table, passed in the second table-list
                    // argument, under the temporary key when the caller does not already hold it.
                    m_KeyLocks.Lock(true, autoUnlockLockKey,
                        input.DatabaseName, input.DatabaseToken,
                        null, input.ProjectId, null, new string[] { input.Table }, input.LockId, m_CancellationToken, m_LogScope
                    );

                    m_Logger?.ScopeLogTrace(m_LogScope, "DB Insert - begin");
                    try
                    {
                        object inserted;
                        using (m_StatisticsService.Rate(m_HiKeyForStats, "insert"))
                        {
                            try
                            {
                                // ExecuteScalar returns the value of the appended SELECT, because
                                // the INSERT itself returns no rows.
                                inserted = await cmd.ExecuteScalarAsync(m_CancellationToken);
                            }
                            catch (SQLiteException ex)
                            {
                                // Any SQLite constraint error, not only a unique key clash, is
                                // reported as DuplicateEntry; other SQLite errors are rethrown
                                // unchanged.
                                if (ex.ErrorCode == ((int)SQLiteErrorCode.Constraint))
                                {
                                    throw new StructuredStorageServerException(ex, StructuredStorageResultCode.DuplicateEntry);

                                }
                                throw;
                            }
                        }                        

                        // The output row holds the number of input rows and the starting id,
                        // converted from the scalar through DBValueAsUint.
                        output.Rows.AddRowAllValues(input.Rows.RowCount, (Int64)m_DbAccess.DBValueAsUint(inserted ));
                    }
                    finally
                    {
                        m_Logger?.ScopeLogTrace(m_LogScope, "DB Insert - end");
                        m_KeyLocks.Unlock(autoUnlockLockKey, m_LogScope);
                    }
                }
                finally
                {
                    if (m_DMLSyncNeeded)
                        m_CmdLocks.DoneDML(input.DatabaseName, input.DatabaseToken, m_LogScope);
                }
            }

            return output;
        }

        /// <summary>
        /// Makes user-specified UPDATE operation.
        /// </summary>
        /// <param name="input">Input UPDATE operation specification.</param>
        /// <returns>Output of UPDATE operation.</returns>
        public async Task<UpdateOutput> UpdateAsync(UpdateInput input)
        {
            SSTableDef tableDef = m_SchemaRecord.RealSchemaDef.GetTable(input.Table, true);
            // Validates only the SET columns here; the filter columns are checked next.
            CheckColumns(tableDef, input.Set.Columns, false);
            CheckFilter(tableDef, input.Filter);

            KeyLockStatus lockStatus = m_KeyLocks.GetKeyLockStatus(KeyLockType.ExclusiveLock,
                input.DatabaseName, input.DatabaseToken, input.ProjectId, input.Table, m_LockId);
            
            if (m_Transaction != null && lockStatus != KeyLockStatus.LockedByCurrentClient)
                throw new StructuredStorageServerException(string.Format("For writing operation in transaction, table must be locked exclusivelly first."));

            int fieldCount = input.Set.Columns.Count;

            String tableNameReal = SqliteSchemaConv.ConvertTableNameToRealName(m_SchemaRecord.RealName, input.Table);

            Dictionary<string, RealNameAndType> realNamesAndTypesDict = CreateColumnNameToRealDict(tableDef);
            RealNameAndType[] columnsInfo = CreateColumnNameToRealDict(realNamesAndTypesDict, input.Set.Columns.GetColumnNames());
            
            // Same temporary-lock rule as the other write methods.
            string autoUnlockLockKey = lockStatus == KeyLockStatus.LockedByCurrentClient ? null : m_KeyLocks.GenerateNextIdStr();

            UpdateOutput output = new UpdateOutput();
            output.CheckSchemaVersion(m_SchemaRecord.GetMaxMainVersion(), input.DatabaseVersionKey.MainVersion);
            output.Row = new SSRow(new SSColumns(new[] {
                new SSColumn(name: "modifiedCount", type: SSColumnType.Int32, defaultValue: 0, maxLengthForShortString: 0)
            }));

            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendFormat("UPDATE `{0}` SET ", tableNameReal);
            // Produces `A` = v1, `B` = v2 with no trailing comma after the last pair.
            for (int i = 0; i < fieldCount; i++)
            {
                // Unlike inserts, set values go straight to ConvertValueToRealValue without
                // SSColumn.FixValue.
                string requestedVal = SqliteSchemaConv.ConvertValueToRealValue(columnsInfo[i].Type, input.Set[i]);
                sbSql.AppendFormat("`{0}` = {1}{2}", columnsInfo[i].RealName, requestedVal, (i < fieldCount - 1 ? ", " : string.Empty));
            }

            AddSqlFilter(sbSql, realNamesAndTypesDict, " WHERE ", string.Empty, input.Filter);

            using (SQLiteCommand cmd = CreateCommandInTransactionText(sbSql.ToString()))
            {
                if (m_DMLSyncNeeded)
                    m_CmdLocks.WaitAndBeginDML(input.DatabaseName, input.DatabaseToken, m_CancellationToken, m_LogScope);
                try
                {
                    m_KeyLocks.Lock(true, autoUnlockLockKey,
                        input.DatabaseName, input.DatabaseToken,
                        null, input.ProjectId, null, new string[] { input.Table }, input.LockId, m_CancellationToken, m_LogScope
                    );

                    m_Logger?.ScopeLogTrace(m_LogScope, "DB Update - begin");
                    try
                    {
                        Int32 count;
                        using (m_StatisticsService.Rate(m_HiKeyForStats, "update"))
                        {
                            try
                            {
                                // ExecuteNonQuery returns the number of rows that SQLite changed,
                                // and that number is reported as modifiedCount.
                                count = await cmd.ExecuteNonQueryAsync(m_CancellationToken);
                            }
                            catch (SQLiteException ex)
                            {
                                // Same mapping as inserts: a constraint failure becomes
                                // DuplicateEntry, and any other SQLite error is rethrown.
                                if (ex.ErrorCode == ((int)SQLiteErrorCode.Constraint))
                                {
                                    throw new StructuredStorageServerException(ex, StructuredStorageResultCode.DuplicateEntry);

                                }
                                throw;
                            }
                        }
                        
                        output.Row.Set("modifiedCount", count);
                    }
                    finally
                    {
                        m_Logger?.ScopeLogTrace(m_LogScope, "DB Update - end");
                        m_KeyLocks.Unlock(autoUnlockLockKey, m_LogScope);
                    }
                }
                finally
                {
                    if (m_DMLSyncNeeded)
                        m_CmdLocks.DoneDML(input.DatabaseName, input.DatabaseToken, m_LogScope);
                }
            }

            return output;
        }

        /// <summary>
        /// Makes user-specified DELETE operation.
        /// </summary>
        /// <param name="input">Input DELETE operation specification.</param>
        /// <returns>Output of DELETE operation.</returns>
        public async Task<DeleteOutput> DeleteAsync(DeleteInput input)
        {
            SSTableDef tableDef = m_SchemaRecord.RealSchemaDef.GetTable(input.Table, true);
            // Only the filter is validated, because DELETE takes no column list.
            CheckFilter(tableDef, input.Filter);

            KeyLockStatus lockStatus = m_KeyLocks.GetKeyLockStatus(KeyLockType.ExclusiveLock,
                input.DatabaseName, input.DatabaseToken, input.ProjectId, input.Table, m_LockId);
            
            if (m_Transaction != null && lockStatus != KeyLockStatus.LockedByCurrentClient)
                throw new StructuredStorageServerException(string.Format("For writing operation in transaction, table must be locked exclusivelly first."));
           
            String tableNameReal = SqliteSchemaConv.ConvertTableNameToRealName(m_SchemaRecord.RealName, input.Table);

            // Needed only to resolve the filter's column names into stored names.
            Dictionary<string, RealNameAndType> realNamesAndTypesDict = CreateColumnNameToRealDict(tableDef);            
            
            string autoUnlockLockKey = lockStatus == KeyLockStatus.LockedByCurrentClient ? null : m_KeyLocks.GenerateNextIdStr();

            DeleteOutput output = new DeleteOutput();
            output.CheckSchemaVersion(m_SchemaRecord.GetMaxMainVersion(), input.DatabaseVersionKey.MainVersion);
            output.Row = new SSRow(new SSColumns(new[] {
                new SSColumn(name: "deletedCount", type: SSColumnType.Int32, defaultValue: 0, maxLengthForShortString: 0)
            }));

            StringBuilder sbSql = new StringBuilder();
            // With a null filter, the WHERE clause still holds the project condition, so every row
            // of this project in the table is deleted.
            sbSql.AppendFormat("DELETE FROM `{0}` ", tableNameReal);
            AddSqlFilter(sbSql, realNamesAndTypesDict, " WHERE ", string.Empty, input.Filter);

            using (SQLiteCommand cmd = CreateCommandInTransactionText(sbSql.ToString()))
            {
                if (m_DMLSyncNeeded)
                    m_CmdLocks.WaitAndBeginDML(input.DatabaseName, input.DatabaseToken, m_CancellationToken, m_LogScope);
                try
                {
                    m_KeyLocks.Lock(true, autoUnlockLockKey,
                        input.DatabaseName, input.DatabaseToken,
                        null, input.ProjectId, null, new string[] { input.Table }, input.LockId, m_CancellationToken, m_LogScope
                    );

                    m_Logger?.ScopeLogTrace(m_LogScope, "DB Delete - begin");
                    try
                    {
                        Int32 count;
                        using (m_StatisticsService.Rate(m_HiKeyForStats, "delete"))
                        {
                            // The row count is taken as reported and stored as deletedCount;
                            // constraint errors are not remapped here.
                            count = await cmd.ExecuteNonQueryAsync(m_CancellationToken);
                        }
                        output.Row.Set("deletedCount", count);
                    }
                    finally
                    {
                        m_Logger?.ScopeLogTrace(m_LogScope, "DB Delete - end");
                        m_KeyLocks.Unlock(autoUnlockLockKey, m_LogScope);
                    }
                }
                finally
                {
                    if (m_DMLSyncNeeded)
                        m_CmdLocks.DoneDML(input.DatabaseName, input.DatabaseToken, m_LogScope);
                }
            }

            return output;
        }

        /// <summary>
        /// Order matters: the connection holder is closed first, then the inactivity timeout for
        /// this lock id is reset, and the dispose callback runs last.
        /// </summary>
        public void Dispose()
        {
            m_DbAccessHolder.Close();
            // Restarts the idle timer of the caller's lock id, which may be null, after each batch
            // of operations.
            m_KeyLocks.ResetInactiveTimeout(m_LockId);

            m_ActionOnDispose?.Invoke();
        }
    }
}
