/*
 * Runs structured-storage select, insert, update and delete requests against one SQLite schema by
 * turning each request into SQL text. Every operation follows the same path: it resolves the table
 * definition from the schema record and validates the requested columns and filter. It then checks
 * the client's key-lock status on the table and builds the statement through the shared
 * column-mapping, filter and sort helpers. Execution is wrapped in an optional CmdLocks DML
 * section and, when the table is not already locked by the caller, a temporary KeyLocks lock
 * released in a finally block. Statements run on the instance's transaction when one is set, and
 * Dispose closes the connection holder and runs the disposal callback.
 */
using RALROVO.Core;
using RALROVO.Core.Logging;
using RALROVO.StatServer.Shared;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Engine.Sqlite
{
    /// <summary>
    /// Bound to one connection holder, schema record, optional transaction and optional lock id.
    /// All four operations read this shared state and never change it after construction.
    /// </summary>
    internal class SqliteDataAccess : IDisposable
    {
        /// <summary>
        /// Statistics key under which the "select", "insert", "update" and "delete" rates are
        /// recorded.
        /// </summary>
        private const string m_HiKeyForStats = "strStorDb";

        private readonly ILoggerFactory m_LoggerFactory;
        private readonly ILogger m_Logger;
        private readonly LogScope m_LogScope;

        /// <summary>
        /// Taken from the holder passed to the constructor; it is used to create commands and
        /// convert scalar results. The holder itself is what Dispose closes.
        /// </summary>
        private readonly SqliteAccess m_DbAccess;
        private readonly SqliteAccessHolder m_DbAccessHolder;
        private readonly CancellationToken m_CancellationToken;
        private readonly KeyLocks m_KeyLocks;
        private readonly CmdLocks m_CmdLocks;
        /// <summary>
        /// When set, every generated WHERE clause requires `_project` to equal this value and every
        /// INSERT writes it into that column. When null, WHERE clauses require `_project IS NULL`
        /// instead.
        /// </summary>
        private readonly ulong? m_ProjectId;

        /// <summary>
        /// The caller's key-lock id. It is used to query lock status and to reset the inactive
        /// timeout in Dispose.
        /// </summary>
        private readonly long? m_LockId;
        /// <summary>
        /// True only when no lock id was given. Each operation then brackets its statement with
        /// CmdLocks.WaitAndBeginDML and DoneDML.
        /// </summary>
        private readonly bool m_DMLSyncNeeded;
        private readonly IStatisticsService m_StatisticsService;
        private readonly Action m_ActionOnDispose;

        /// <summary>
        /// Source of table definitions, the real schema name used to build physical table names,
        /// and the maximum main version reported to clients.
        /// </summary>
        internal SchemaRecord m_SchemaRecord;
        private SchemaVersionRecord m_SchemaVersion;
        /// <summary>
        /// Attached to every command created here. When it is non-null, reads and writes refuse to
        /// run unless the caller already holds the table lock.
        /// </summary>
        private SQLiteTransaction m_Transaction;

        /// <summary>
        /// <para lang="cs">Konstruktor</para>
        /// <para lang="en">Constructor</para>
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        /// <para lang="cs"><paramref name="accessHolder"/> je null.</para>
        /// <para lang="en"><paramref name="accessHolder"/> is null.</para>
        /// </exception>
        public SqliteDataAccess(
            SqliteAccessHolder accessHolder,
            SchemaRecord schemaRecord,
            SchemaVersionRecord schemaVersion,
            long? lockId,
            CmdLocks cmdLocks,
            KeyLocks keyLocks,
            SQLiteTransaction transaction,
            ulong? projectId,
            ILoggerFactory loggerFactory,
            CancellationToken cancellationToken,
            LogScope logScope,
            IStatisticsService statisticsService,
            Action actionOnDispose
        )
        {
            this.m_DbAccess = accessHolder.Access;
            this.m_DbAccessHolder = accessHolder;
            this.m_SchemaRecord = schemaRecord;
            this.m_SchemaVersion = schemaVersion;
            this.m_LockId = lockId;
            this.m_CmdLocks = cmdLocks;
            this.m_KeyLocks = keyLocks;
            this.m_Transaction = transaction;
            this.m_ProjectId = projectId;
            this.m_LoggerFactory = loggerFactory;
            // A null factory leaves the logger null; every logging call uses ?. so logging stays
            // optional.
            this.m_Logger = loggerFactory?.CreateLogger<SqliteDataAccess>();
            this.m_CancellationToken = cancellationToken;
            this.m_LogScope = logScope;
            // Derived from the lock id. For example, lockId null gives true, so DML sync is used;
            // lockId 5 gives false.
            this.m_DMLSyncNeeded = !this.m_LockId.HasValue;
            this.m_StatisticsService = statisticsService;
            this.m_ActionOnDispose = actionOnDispose;
        }

        /// <summary>
        /// Every statement passes through here, so the SQL text is trace-logged and the command is
        /// enlisted in the current transaction, which may be null.
        /// </summary>
        private SQLiteCommand CreateCommandInTransactionText(string text)
        {
            m_Logger?.ScopeLogTrace(this.m_LogScope, "SQL to execute: {0}", text);
            SQLiteCommand result = this.m_DbAccess.CreateCommandText(text);
            result.Transaction = this.m_Transaction;
            return result;
        }

        /// <summary>
        /// Each requested column must exist in the table definition with exactly the same type,
        /// otherwise a StructuredStorageServerException is thrown. When
        /// throwIfAutoIncrementedColumnFound is true, as for inserts, an auto-incremented primary
        /// key column is also rejected.
        /// </summary>
        private void CheckColumns(SSTableDef tableDef, SSColumns columns, bool throwIfAutoIncrementedColumnFound)
        {
            foreach (var requestedColumn in columns)
            {
                var existedColumn = tableDef.GetColumn(requestedColumn.Name, true);
                if (existedColumn != null)
                {
                    if (existedColumn.Type != requestedColumn.Type)
                    {
                        throw new StructuredStorageServerException(String.Format("Requested column '{0}' had different type '{1}' (expected '{2}').",
                            requestedColumn.GetFullName(),
                            requestedColumn.Type,
                            existedColumn.Type));
                    }
                    // Reached only after the types have matched, so the stored column has the same
                    // auto-increment type as the requested one.
                    if (throwIfAutoIncrementedColumnFound && requestedColumn.Type.IsAutoIncrementedPrimaryKey())
                    {
                        throw new StructuredStorageServerException(String.Format("AutoIncremented column '{0}' cannot be on input of write operation.",
                            requestedColumn.GetFullName()));
                    }
                }
                else
                {
                    throw new StructuredStorageServerException(String.Format("Requested column '{0}' not exists.",
                        requestedColumn.GetFullName()));
                }
            }
        }

        /// <summary>
        /// A null filter means no condition and skips validation entirely.
        /// </summary>
        private void CheckFilter(SSTableDef tableDef, SSFilter filter)
        {
            if (filter != null)
            {
                CheckFilter(tableDef, new SSFilter[] { filter });
            }
        }

        /// <summary>
        /// Recursive: each filter validates its own columns against the table and then descends
        /// into its child filters. A null or empty child array ends the recursion.
        /// </summary>
        private void CheckFilter(SSTableDef tableDef, SSFilter[] filters)
        {
            if (filters != null && filters.Length > 0)
            {
                foreach (var f in filters)
                {
                    f.CheckColumns(tableDef.GetColumns());
                    this.CheckFilter(tableDef, f.ChildFilters);
                }
            }
        }

        private SSFilter ExpandFilter(SSFilter filter)
        {
            if (!m_ProjectId.HasValue) return filter;
            var filterProject = SSFilter.EQ("_project", m_ProjectId.Value);
            return filter != null ? SSFilter.And(filterProject, filter) : filterProject;
        }

        /// <summary>
        /// Pairs a column's physical name in SQLite with its logical type, used when emitting names
        /// and converting values.
        /// </summary>
        private class RealNameAndType
        {
            public string RealName;
            public SSColumnType Type;
        }

        /// <summary>
        /// Maps each logical column name, compared case-insensitively, to its physical name and
        /// type. Dictionary.Add throws if two columns differ only by letter case.
        /// </summary>
        private Dictionary<string, RealNameAndType> CreateColumnNameToRealDict(SSTableDef tableDef)
        {
            var result = new Dictionary<string, RealNameAndType>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var column in tableDef.GetColumns())
            {
                result.Add(
                    column.Name,
                    new RealNameAndType()
                    {
                        RealName = SqliteSchemaConv.ConvertColumnNameToRealName(column.Type, column.Name, column.MaxLengthForShortString),
                        Type = column.Type
                    });
            }
            // The helpers below index this map directly, so an unknown name raises
            // KeyNotFoundException rather than a server exception.
            return result;
        }

        /// <summary>
        /// Maps an ordered list of logical names into a positional array. For example,
        /// ["id","name"] gives [dict["id"], dict["name"]], so index i matches column i of the
        /// request. A null list returns null.
        /// </summary>
        private RealNameAndType[] CreateColumnNameToRealDict(Dictionary<string, RealNameAndType> dict, string[] columnNames)
        {
            var result = columnNames == null ? null : new RealNameAndType[columnNames.Length];
            if (columnNames != null)
            {
                int idx = -1;
                foreach (var columnName in columnNames)
                {
                    idx++;
                    result[idx] = dict[columnName];
                }
            }
            return result;
        }

        /// <summary>
        /// Emits backtick-quoted physical names separated by commas. For example, ["a","b"] becomes
        /// `ra`,`rb` when a and b map to ra and rb. An empty array appends nothing.
        /// </summary>
        private void AddSqlColumns(StringBuilder dest, Dictionary<string, RealNameAndType> realNamesAndTypesDict, string[] columnNames)
        {
            // The flag is true only before the first column, which suppresses a leading comma;
            // after the first column it stays false so each later name is preceded by ",".
            bool appendedAnyColumn = true;
            for (int i = 0; i < columnNames.Length; i++)
            {
                var columnName = columnNames[i];
                var realNameAndType = realNamesAndTypesDict[columnName];
                if (!appendedAnyColumn) dest.Append(",");
                dest.AppendFormat("`{0}`", realNameAndType.RealName);
                appendedAnyColumn = false;
            }
        }

        /// <summary>
        /// Always writes the project condition, so a WHERE clause is produced even for a null
        /// filter. For example, projectId 7 and EQ(a,1) give " WHERE  `_project` =  7  AND (ra=1)
        /// ", assuming a maps to ra and 1 renders as 1.
        /// </summary>
        private void AddSqlFilter(StringBuilder dest, Dictionary<string, RealNameAndType> realNamesAndTypesDict, string prefix, string suffix, SSFilter filter)
        {
            dest.Append(prefix);
            if (m_ProjectId.HasValue)
            {
                dest.AppendFormat(" `{0}` =  {1} ", "_project", this.m_ProjectId.Value);
            }
            else
            {
                dest.AppendFormat(" `{0}` IS NULL ", "_project");
            }
            if (filter != null)
            {
                this.AddSqlFilterNested(dest, realNamesAndTypesDict, " AND (", ") ", filter);
            }
            dest.Append(suffix);
        }

        /// <summary>
        /// Recursively renders a filter tree. AND/OR nodes become a parenthesised list joined by
        /// the conjunction, NOT wraps its single child in " NOT (...)", and leaves become physical
        /// name, operator and converted literal. Tracing OR(EQ(a,1), NOT(LT(b,2))) with prefix "
        /// AND (" gives " AND ((ra=1 OR  NOT (rb&lt;2))) ".
        /// </summary>
        private void AddSqlFilterNested(StringBuilder dest, Dictionary<string, RealNameAndType> realNamesAndTypesDict, string prefix, string suffix, SSFilter filter)
        {
            if (filter != null)
            {
                dest.Append(prefix);
                if (filter.Operator == SSFilterOperator.AND || filter.Operator == SSFilterOperator.OR)
                {
                    if (filter.ChildFilters != null && filter.ChildFilters.Length >= 1)
                    {
                        dest.Append("(");
                        var conjunction = filter.Operator == SSFilterOperator.AND ? " AND " : " OR ";
                        for (int i = 0; i < filter.ChildFilters.Length; i++)
                        {
                            if (i > 0) dest.Append(conjunction);
                            // Children are rendered with empty prefix and suffix, so only the
                            // conjunctions and the surrounding parentheses separate them.
                            this.AddSqlFilterNested(dest, realNamesAndTypesDict, String.Empty, String.Empty, filter.ChildFilters[i]);
                        }
                        dest.Append(")");
                    }
                    else
                    {
                        // AND/OR with a null or empty child array is rejected; a single child is
                        // allowed and renders as "(child)".
                        throw new StructuredStorageServerException(String.Format("Invalid count of child filters ({0}) in AND/OR filter. Expected one or more child filters.",
                            filter.ChildFilters == null ? 0 : filter.ChildFilters.Length));
                    }
                }
                else if (filter.Operator == SSFilterOperator.NOT)
                {
                    // NOT must have exactly one child; zero or several throw.
                    if (filter.ChildFilters != null && filter.ChildFilters.Length == 1)
                    {
                        this.AddSqlFilterNested(dest, realNamesAndTypesDict, " NOT (", ")", filter.ChildFilters[0]);
                    }
                    else
                    {
                        throw new StructuredStorageServerException(String.Format("Invalid count of child filters ({0}) in NOT filter. Expected just one child filter.",
                            filter.ChildFilters == null ? 0 : filter.ChildFilters.Length));
                    }
                }
                else
                {
                    string opStr;
                    switch (filter.Operator)
                    {
                        case SSFilterOperator.EQ: opStr = "="; break;
                        case SSFilterOperator.NE: opStr = "!="; break;
                        case SSFilterOperator.GT: opStr = ">"; break;
                        case SSFilterOperator.GTE: opStr = ">="; break;
                        case SSFilterOperator.LT: opStr = "<"; break;
                        case SSFilterOperator.LTE: opStr = "<="; break;
                        default: throw new StructuredStorageServerException(String.Format("Unknown filter operator '{0}'.", filter.Operator));
                    }
                    dest.Append(realNamesAndTypesDict[filter.ColumnName].RealName);
                    dest.Append(opStr);
                    // The value is converted using the column's stored type, not the filter's own
                    // value type.
                    dest.Append(SqliteSchemaConv.ConvertValueToRealValue(realNamesAndTypesDict[filter.ColumnName].Type, filter.Value));
                }
                dest.Append(suffix);
            }
        }

        /// <summary>
        /// Skips items whose order is None and writes the prefix only before the first emitted
        /// item. A sort whose items are all None, or a null or empty list, therefore adds no ORDER
        /// BY at all. Later items are joined with ", ".
        /// </summary>
        private void AddSqlSort(StringBuilder dest, string prefix, string suffix, Dictionary<string, RealNameAndType> realNamesAndTypesDict, SSSort sort)
        {
            var columnOrderList = sort?.ColumnOrderList;
            if (columnOrderList != null && columnOrderList.Count > 0)
            {
                bool first = true;
                foreach (var sortItm in columnOrderList)
                {
                    string orderStr;
                    switch (sortItm.Order)
                    {
                        case SSOrder.None: continue;
                        case SSOrder.ASC: orderStr = " ASC"; break;
                        case SSOrder.DESC: orderStr = " DESC"; break;
                        default: throw new StructuredStorageServerException(String.Format("Unknown order '{0}'.", sortItm.Order));
                    }
                    dest.Append(first ? prefix : ", ");
                    dest.Append(realNamesAndTypesDict[sortItm.Column].RealName);
                    dest.Append(orderStr);
                    first = false;
                }
            }
        }

        /// <summary>
        /// Returns one page of rows. It requests Count+1 rows so it can detect whether more exist.
        /// NextOffset stays -1 when the page is the last one; otherwise it is the offset of the
        /// next page.
        /// </summary>
        internal async Task<SelectOutput> SelectAsync(SelectInput input)
        {
            var tableDef = this.m_SchemaRecord.RealSchemaDef.GetTable(input.Table, true);
            var columnsToSelect = tableDef.GetColumnsSubset(input.Columns);
            this.CheckFilter(tableDef, input.Filter);

            // A shared lock satisfies a read; otherwise an exclusive lock is tried. Inside a
            // transaction, holding neither throws; outside a transaction, the read proceeds under
            // a temporary lock.
            var lockStatus = this.m_KeyLocks.GetKeyLockStatus(KeyLockType.SharedLock, input.DatabaseName, input.DatabaseToken, input.ProjectId, input.Table, this.m_LockId);
            if (lockStatus != KeyLockStatus.LockedByCurrentClient)
            {
                lockStatus = this.m_KeyLocks.GetKeyLockStatus(KeyLockType.ExclusiveLock, input.DatabaseName, input.DatabaseToken, input.ProjectId, input.Table, this.m_LockId);
                if (this.m_Transaction != null && lockStatus != KeyLockStatus.LockedByCurrentClient)
                {
                    throw new StructuredStorageServerException(String.Format("For reading operation in transaction, table must be locked first."));
                }
            }

            var columnNameToRealDict = CreateColumnNameToRealDict(tableDef);
            // Computed but not read afterwards; values are converted using columnsToSelect types
            // instead.
            var columnsToSelectZZ = CreateColumnNameToRealDict(columnNameToRealDict, columnsToSelect.GetColumnNames());

            // When the caller already holds a lock, no new id is generated and null is passed to
            // Lock and Unlock. Otherwise a fresh id names the temporary lock that the finally
            // block releases.
            var lockIdToUnlock = lockStatus == KeyLockStatus.LockedByCurrentClient ? null : this.m_KeyLocks.GenerateNextIdStr();
            SelectOutput output = new SelectOutput();
            output.CheckSchemaVersion(this.m_SchemaRecord.GetMaxMainVersion(), input.DatabaseVersionKey.MainVersion);
            output.Rows = new SSRows(columnsToSelect);
            output.NextOffset = -1;

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            this.AddSqlColumns(sb, columnNameToRealDict, columnsToSelect.GetColumnNames());
            sb.AppendFormat(" FROM `{0}` ", SqliteSchemaConv.ConvertTableNameToRealName(this.m_SchemaRecord.RealName, tableDef.Name));
            this.AddSqlFilter(sb, columnNameToRealDict, " WHERE ", String.Empty, input.Filter);
            this.AddSqlSort(sb, " ORDER BY ", String.Empty, columnNameToRealDict, input.Sort);
            // For example, Count 10 and Offset 20 give "LIMIT 11 OFFSET 20". The 11th row is only
            // probed, never returned.
            sb.AppendFormat(" LIMIT {0} OFFSET {1} ", (uint)(input.Count + 1), input.Offset);

            int cnt = 0;
            SQLiteCommand cmd = this.CreateCommandInTransactionText(sb.ToString());
            // Begin is called before the try, so DoneDML in the finally runs only after begin
            // returned.
            if (this.m_DMLSyncNeeded)
            {
                this.m_CmdLocks.WaitAndBeginDML(
                    input.DatabaseName,
                    input.DatabaseToken,
                    this.m_CancellationToken,
                    this.m_LogScope);
            }
            try
            {
                // The table is passed in the argument just before the one that insert, update and
                // delete use for their table, while those writes pass null here.
                this.m_KeyLocks.Lock(
                    true,
                    lockIdToUnlock,
                    input.DatabaseName,
                    input.DatabaseToken,
                    null,
                    input.ProjectId,
                    new string[] { input.Table },
                    null,
                    input.LockId,
                    this.m_CancellationToken,
                    this.m_LogScope);

                this.m_Logger?.ScopeLogTrace(this.m_LogScope, "DB Select - begin");
                try
                {
                    // The rate is paused while values are converted and rows are appended, and
                    // resumed around each reader.GetValue and ReadAsync call.
                    using (var stat = this.m_StatisticsService.Rate(m_HiKeyForStats, "select"))
                    using (var reader = await cmd.ExecuteReaderAsync(this.m_CancellationToken))
                    {
                        // cnt < Count is tested before ReadAsync, so the extra Count+1 row is not
                        // consumed by this loop.
                        while ((cnt < input.Count) && (await reader.ReadAsync(this.m_CancellationToken)))
                        {
                            stat.Pause();
                            cnt++;
                            object[] row = new object[columnsToSelect.Count];
                            for (int i = 0; i < columnsToSelect.Count; i++)
                            {
                                stat.Resume();
                                var val = reader.GetValue(i);
                                stat.Pause();
                                row[i] = SqliteSchemaConv.ConvertRealValueToValue(columnsToSelect[i].Type, val);
                            }
                            output.Rows.AddRowAllValues(row);
                            stat.Resume();
                        }
                        // The probe read happens only after a full page. For example, with Count
                        // 10, Offset 20 and 11 rows available, NextOffset becomes 30. With exactly
                        // 10 rows it stays -1.
                        if (cnt == input.Count)
                        {
                            if (await reader.ReadAsync(this.m_CancellationToken))
                            {
                                output.NextOffset = input.Offset + cnt;
                            }
                        }
                    }
                }
                finally
                {
                    this.m_Logger?.ScopeLogTrace(this.m_LogScope, "DB Select - end");
                    // Runs even when the query throws or is cancelled, so a temporary lock taken
                    // above is always released.
                    this.m_KeyLocks.Unlock(lockIdToUnlock, this.m_LogScope);
                }
            }
            finally
            {
                if (this.m_DMLSyncNeeded)
                {
                    this.m_CmdLocks.DoneDML(
                        input.DatabaseName,
                        input.DatabaseToken,
                        this.m_LogScope);
                }
            }
            return output;
        }

        /// <summary>
        /// Builds a single multi-row INSERT and appends a SELECT that computes the first new rowid.
        /// It returns a row holding the inserted count and that starting id. For example, 3 rows
        /// with a last rowid of 12 give 12 - 3 + 1 = 10.
        /// </summary>
        internal async Task<InsertOutput> InsertAsync(InsertInput input)
        {
            var tableDef = this.m_SchemaRecord.RealSchemaDef.GetTable(input.Table, true);
            // Passing true rejects auto-incremented key columns, because those values are assigned
            // by the database.
            this.CheckColumns(tableDef, input.Rows.Columns, true);
            var lockStatus = this.m_KeyLocks.GetKeyLockStatus(KeyLockType.ExclusiveLock, input.DatabaseName, input.DatabaseToken, input.ProjectId, input.Table, this.m_LockId);
            // Writes need the exclusive lock; a shared lock is not enough inside a transaction.
            if (this.m_Transaction != null && lockStatus != KeyLockStatus.LockedByCurrentClient)
            {
                throw new StructuredStorageServerException(String.Format("For writing operation in transaction, table must be locked exclusivelly first."));
            }

            var columnsToInsertCnt = input.Rows.Columns.Count;
            var realTableName = SqliteSchemaConv.ConvertTableNameToRealName(this.m_SchemaRecord.RealName, input.Table);
            var columnNameToRealDict = this.CreateColumnNameToRealDict(tableDef);
            var columnsToInsert = this.CreateColumnNameToRealDict(columnNameToRealDict, input.Rows.Columns.GetColumnNames());

            var lockIdToUnlock = lockStatus == KeyLockStatus.LockedByCurrentClient ? null : this.m_KeyLocks.GenerateNextIdStr();
            InsertOutput output = new InsertOutput();
            output.CheckSchemaVersion(this.m_SchemaRecord.GetMaxMainVersion(), input.DatabaseVersionKey.MainVersion);
            output.Rows = new SSRows(new SSColumns(new SSColumn("count", SSColumnType.Int32), new SSColumn("startingId", SSColumnType.UInt64)));
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("INSERT INTO `{0}`(", realTableName);
            // With a project id, the `_project` column is prepended to the column list and its
            // value to every row. A comma is added only if request columns follow.
            if (this.m_ProjectId.HasValue)
            {
                sb.AppendFormat("`{0}`", "_project");
                if (input.Rows.Columns.Count > 0) sb.Append(",");
            }
            this.AddSqlColumns(sb, columnNameToRealDict, input.Rows.Columns.GetColumnNames());
            sb.Append(") VALUES");
            bool firstRow = true;
            // Rows are emitted as comma-separated "(...)" groups in request order, with values in
            // the same order as the column list.
            foreach (var row in input.Rows)
            {
                if (!firstRow) sb.Append(",");
                firstRow = false;
                sb.Append("(");
                if (this.m_ProjectId.HasValue)
                {
                    sb.Append(this.m_ProjectId.HasValue ? this.m_ProjectId.Value.ToString() : "NULL");
                    if (columnsToInsertCnt > 0) sb.Append(",");
                }
                for (int i = 0; i < columnsToInsertCnt; i++)
                {
                    // Each value is normalised against its column type by SSColumn.FixValue before
                    // conversion to an SQL literal.
                    var val = SSColumn.FixValue("Inserted", input.Rows.Columns[i].GetFullName, input.Rows.Columns[i].Type, row.Values[i]);
                    sb.Append(SqliteSchemaConv.ConvertValueToRealValue(columnsToInsert[i].Type, val));
                    if (i < columnsToInsertCnt - 1) sb.Append(",");
                }
                sb.Append(")");
            }
            // The scalar returned by the combined command is the computed starting rowid, derived
            // from the last rowid and the number of rows the INSERT changed.
            sb.Append("; SELECT LAST_INSERT_ROWID() - CHANGES() + 1; ");

            uint lastInsertedRowId = 0;
            using (SQLiteCommand cmd = this.CreateCommandInTransactionText(sb.ToString()))
            {
                if (this.m_DMLSyncNeeded)
                {
                    this.m_CmdLocks.WaitAndBeginDML(
                        input.DatabaseName,
                        input.DatabaseToken,
                        this.m_CancellationToken,
                        this.m_LogScope);
                }
                try
                {
                    this.m_KeyLocks.Lock(
                        true,
                        lockIdToUnlock,
                        input.DatabaseName,
                        input.DatabaseToken,
                        null,
                        input.ProjectId,
                        null,
                        new string[] { input.Table },
                        input.LockId,
                        this.m_CancellationToken,
                        this.m_LogScope);

                    this.m_Logger?.ScopeLogTrace(this.m_LogScope, "DB Insert - begin");
                    try
                    {
                        using (this.m_StatisticsService.Rate(m_HiKeyForStats, "insert"))
                        {
                            object res = await cmd.ExecuteScalarAsync(this.m_CancellationToken);
                            // The scalar is converted to uint and then widened to long for the
                            // UInt64 "startingId" column, alongside the request's row count.
                            lastInsertedRowId = this.m_DbAccess.DBValueAsUint(res);
                        }
                        output.Rows.AddRowAllValues(input.Rows.RowCount, (long)lastInsertedRowId);
                    }
                    finally
                    {
                        this.m_Logger?.ScopeLogTrace(this.m_LogScope, "DB Insert - end");
                        this.m_KeyLocks.Unlock(lockIdToUnlock, this.m_LogScope);
                    }
                }
                finally
                {
                    if (this.m_DMLSyncNeeded)
                    {
                        this.m_CmdLocks.DoneDML(
                            input.DatabaseName,
                            input.DatabaseToken,
                            this.m_LogScope);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Builds "UPDATE table SET col = value, ..." followed by the project-scoped WHERE clause.
        /// It reports the affected row count as "modifiedCount".
        /// </summary>
        internal async Task<UpdateOutput> UpdateAsync(UpdateInput input)
        {
            var tableDef = this.m_SchemaRecord.RealSchemaDef.GetTable(input.Table, true);
            // Passing false lets an auto-incremented column appear in the SET list, unlike
            // inserts.
            this.CheckColumns(tableDef, input.Set.Columns, false);
            this.CheckFilter(tableDef, input.Filter);
            var lockStatus = this.m_KeyLocks.GetKeyLockStatus(KeyLockType.ExclusiveLock, input.DatabaseName, input.DatabaseToken, input.ProjectId, input.Table, this.m_LockId);
            if (this.m_Transaction != null && lockStatus != KeyLockStatus.LockedByCurrentClient)
            {
                throw new StructuredStorageServerException(String.Format("For writing operation in transaction, table must be locked exclusivelly first."));
            }

            var columnsSetCnt = input.Set.Columns.Count;
            var realTableName = SqliteSchemaConv.ConvertTableNameToRealName(this.m_SchemaRecord.RealName, input.Table);
            var columnNameToRealDict = this.CreateColumnNameToRealDict(tableDef);
            var columnsSet = this.CreateColumnNameToRealDict(columnNameToRealDict, input.Set.Columns.GetColumnNames());

            var lockIdToUnlock = lockStatus == KeyLockStatus.LockedByCurrentClient ? null : this.m_KeyLocks.GenerateNextIdStr();
            UpdateOutput output = new UpdateOutput();
            output.CheckSchemaVersion(this.m_SchemaRecord.GetMaxMainVersion(), input.DatabaseVersionKey.MainVersion);
            output.Row = new SSRow(new SSColumns(new SSColumn("modifiedCount", SSColumnType.Int32)));
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("UPDATE `{0}` SET ", realTableName);
            for (int i = 0; i < columnsSetCnt; i++)
            {
                // Set values are read by position, so index i pairs the i-th requested column with
                // its converted value.
                var val = SqliteSchemaConv.ConvertValueToRealValue(columnsSet[i].Type, input.Set[i]);
                // A separator follows every assignment except the last. For example, two columns
                // give "`ra` = 1, `rb` = 2".
                sb.AppendFormat("`{0}` = {1}{2}", columnsSet[i].RealName, val, i < columnsSetCnt - 1 ? ", " : String.Empty);
            }
            this.AddSqlFilter(sb, columnNameToRealDict, " WHERE ", String.Empty, input.Filter);
            SQLiteCommand cmd = this.CreateCommandInTransactionText(sb.ToString());
            if (this.m_DMLSyncNeeded)
            {
                this.m_CmdLocks.WaitAndBeginDML(
                    input.DatabaseName,
                    input.DatabaseToken,
                    this.m_CancellationToken,
                    this.m_LogScope);
            }
            try
            {
                this.m_KeyLocks.Lock(
                    true,
                    lockIdToUnlock,
                    input.DatabaseName,
                    input.DatabaseToken,
                    null,
                    input.ProjectId,
                    null,
                    new string[] { input.Table },
                    input.LockId,
                    this.m_CancellationToken,
                    this.m_LogScope);
                this.m_Logger?.ScopeLogTrace(this.m_LogScope, "DB Update - begin");
                try
                {
                    int numUpdated;
                    using (this.m_StatisticsService.Rate(m_HiKeyForStats, "update"))
                    {
                        // ExecuteNonQueryAsync returns the number of rows the UPDATE changed, and
                        // that count becomes modifiedCount.
                        numUpdated = await cmd.ExecuteNonQueryAsync(this.m_CancellationToken);
                    }
                    output.Row.Set("modifiedCount", numUpdated);
                }
                finally
                {
                    this.m_Logger?.ScopeLogTrace(this.m_LogScope, "DB Update - end");
                    this.m_KeyLocks.Unlock(lockIdToUnlock, this.m_LogScope);
                }
            }
            finally
            {
                if (this.m_DMLSyncNeeded)
                {
                    this.m_CmdLocks.DoneDML(
                        input.DatabaseName,
                        input.DatabaseToken,
                        this.m_LogScope);
                }
            }
            return output;
        }

        /// <summary>
        /// Deletes rows matching the filter within the current project scope and reports the count
        /// as "deletedCount". A null filter still limits deletion to rows matching the `_project`
        /// condition.
        /// </summary>
        internal async Task<DeleteOutput> DeleteAsync(DeleteInput input)
        {
            var tableDef = this.m_SchemaRecord.RealSchemaDef.GetTable(input.Table, true);
            this.CheckFilter(tableDef, input.Filter);
            var lockStatus = this.m_KeyLocks.GetKeyLockStatus(KeyLockType.ExclusiveLock, input.DatabaseName, input.DatabaseToken, input.ProjectId, input.Table, this.m_LockId);
            if (this.m_Transaction != null && lockStatus != KeyLockStatus.LockedByCurrentClient)
            {
                throw new StructuredStorageServerException(String.Format("For writing operation in transaction, table must be locked exclusivelly first."));
            }

            var realTableName = SqliteSchemaConv.ConvertTableNameToRealName(this.m_SchemaRecord.RealName, input.Table);
            var columnNameToRealDict = this.CreateColumnNameToRealDict(tableDef);

            // Same temporary-lock rule as the other operations: a fresh id only when the caller
            // does not already hold the exclusive lock.
            var lockIdToUnlock = lockStatus == KeyLockStatus.LockedByCurrentClient ? null : this.m_KeyLocks.GenerateNextIdStr();
            DeleteOutput output = new DeleteOutput();
            output.CheckSchemaVersion(this.m_SchemaRecord.GetMaxMainVersion(), input.DatabaseVersionKey.MainVersion);
            output.Row = new SSRow(new SSColumns(new SSColumn("deletedCount", SSColumnType.Int32)));
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DELETE FROM `{0}` ", realTableName);
            this.AddSqlFilter(sb, columnNameToRealDict, " WHERE ", String.Empty, input.Filter);
            SQLiteCommand cmd = this.CreateCommandInTransactionText(sb.ToString());
            if (this.m_DMLSyncNeeded)
            {
                this.m_CmdLocks.WaitAndBeginDML(
                    input.DatabaseName,
                    input.DatabaseToken,
                    this.m_CancellationToken,
                    this.m_LogScope);
            }
            try
            {
                this.m_KeyLocks.Lock(
                    true,
                    lockIdToUnlock,
                    input.DatabaseName,
                    input.DatabaseToken,
                    null,
                    input.ProjectId,
                    null,
                    new string[] { input.Table },
                    input.LockId,
                    this.m_CancellationToken,
                    this.m_LogScope);
                this.m_Logger?.ScopeLogTrace(this.m_LogScope, "DB Delete - begin");
                try
                {
                    int numDeleted;
                    using (this.m_StatisticsService.Rate(m_HiKeyForStats, "delete"))
                    {
                        numDeleted = await cmd.ExecuteNonQueryAsync(this.m_CancellationToken);
                    }
                    output.Row.Set("deletedCount", numDeleted);
                }
                finally
                {
                    this.m_Logger?.ScopeLogTrace(this.m_LogScope, "DB Delete - end");
                    this.m_KeyLocks.Unlock(lockIdToUnlock, this.m_LogScope);
                }
            }
            finally
            {
                if (this.m_DMLSyncNeeded)
                {
                    this.m_CmdLocks.DoneDML(
                        input.DatabaseName,
                        input.DatabaseToken,
                        this.m_LogScope);
                }
            }
            return output;
        }

        /// <summary>
        /// Closes the connection holder, then resets the key-lock inactive timeout for this
        /// instance's lock id, then invokes the optional disposal callback, in that order.
        /// </summary>
        public void Dispose()
        {
            this.m_DbAccessHolder.Close();
            this.m_KeyLocks.ResetInactiveTimeout(this.m_LockId);
            this.m_ActionOnDispose?.Invoke();
        }
    }
}
