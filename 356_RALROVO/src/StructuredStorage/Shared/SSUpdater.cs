/*
 * Fluent builder for an update on one table. SetColumnValue calls collect column names and values,
 * SetFilter records an optional filter, and UpdateAsync turns them into an UpdateInput sent
 * through the table's client facade. SSUpdaterFiltered, returned by SetFilter, only forwards
 * UpdateAsync to the updater that made it, which already holds the same filter. UpdateAsync reads
 * whatever state the earlier calls left, so values and filter must be set before it runs.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
    public class SSUpdater: IUpdater
    {
        internal SSTable m_Table;
        private SSRow m_Row;
        private SSFilter m_Filter;
        private Dictionary<string, object> m_ColumnsToSet;
        internal ILogger m_Logger;
        internal ILoggerFactory m_LoggerFactory;

        public SSUpdater(SSTable table, ILoggerFactory loggerFactory)
        {
            if (table == null)
                throw new StructuredStorageException("Argument table cannot be null.");

            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<SSUpdater>();
            m_Table = table;
            m_Row = new SSRow(table.Columns);
            // Keys ignore case (invariant culture), so setting "Name" and then "NAME" makes
            // Dictionary.Add throw; each column can be set only once per updater.
            m_ColumnsToSet = new Dictionary<string, object>(System.StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The overloads store the value as given; conversion and type checks happen later in
        /// UpdateAsync.
        /// </summary>
        public SSUpdater SetColumnValue(string columnName, int value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }

        public SSUpdater SetColumnValue(string columnName, long value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }

        public SSUpdater SetColumnValue(string columnName, string value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }

        public SSUpdater SetColumnValue(string columnName, bool value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }

        public SSUpdater SetColumnValue(string columnName, double value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }

        public SSUpdater SetColumnValue(string columnName, System.Guid value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }

        public SSUpdater SetColumnValue(string columnName, System.DateTime value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }

        public SSUpdater SetColumnValue(string columnName, System.TimeSpan value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }

        public SSUpdater SetColumnValue(string columnName, byte[] value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }

        public SSUpdaterFiltered SetFilter(SSFilter filter)
        {
            // The filter is kept on this updater too, so UpdateAsync here or on the returned
            // object sends it. A later SetFilter call replaces it.
            this.m_Filter = filter;
            return new SSUpdaterFiltered(this, filter);
        }

        public async Task<StructuredStorageMethodClientResult<UpdateResult>> UpdateAsync(ISSContext context)
        {
            var contextInfo = context.GetContextInfo();
            // Only columns passed to SetColumnValue end up in the set row, resolved through the
            // table's column set.
            var setColumns = m_Table.Columns.GetSubset(m_ColumnsToSet.Keys.ToArray());
            SSRow setRow = new SSRow(setColumns);
            foreach (var column in setColumns)
            {
                var originalValue = m_ColumnsToSet[column.Name];
                // Each value passes through SSColumn.FixValue and is then cast to the column's CLR
                // type. For example, a value for an Int64 column must come back from FixValue as a
                // long, or the (Int64) unboxing cast throws InvalidCastException.
                var fixedValue = SSColumn.FixValue("Update", column.GetFullName, column.Type, originalValue);
                switch (column.Type)
                {
                    // Auto-increment key columns are set like plain integers of the same width.
                    case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                    case SSColumnType.Int32:
                        setRow.Set(column.Name, (Int32)fixedValue);
                        break;
                    case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                    case SSColumnType.Int64:
                        setRow.Set(column.Name, (Int64)fixedValue);
                        break;
                    case SSColumnType.ShortString:
                    case SSColumnType.LongString:
                        setRow.Set(column.Name, (string)fixedValue);
                        break;
                    case SSColumnType.Boolean:
                        setRow.Set(column.Name, (bool)fixedValue);
                        break;
                    case SSColumnType.Double:
                        setRow.Set(column.Name, (double)fixedValue);
                        break;
                    case SSColumnType.DateTime:
                        setRow.Set(column.Name, (System.DateTime)fixedValue);
                        break;
                    case SSColumnType.TimeSpan:
                        setRow.Set(column.Name, (System.TimeSpan)fixedValue);
                        break;
                    case SSColumnType.Guid:
                        setRow.Set(column.Name, (System.Guid)fixedValue);
                        break;
                    case SSColumnType.Binary:
                        setRow.Set(column.Name, (byte[])fixedValue);
                        break;
                    // A column type with no case here stops the update before anything is sent.
                    default:
                        throw new StructuredStorageException("Unknown SSValueType value: {0}.", column.Type);
                }
            }

            // The field is passed by ref so RemoveUnappliedFilters can replace it. The null check
            // then skips column checking when no filter remains, and a null filter is sent as is.
            SSFilter.RemoveUnappliedFilters(ref m_Filter);
            if (m_Filter != null)
                m_Filter.CheckColumns(this.m_Table.Columns);

            // Database identity comes from the table's schema; the project, lock and transaction
            // come from the caller's context.
            var input = new UpdateInput()
            {
                DatabaseToken = m_Table.Schema.Token,
                DatabaseName = m_Table.Schema.Name,
                DatabaseVersionKey = m_Table.Schema.VersionKey,
                ProjectId = contextInfo.ProjectId,
                LockId = contextInfo.LockId,
                TransactionId = contextInfo.TransactionId,
                Table = m_Table.Name,
                Set = setRow,
                Filter = this.m_Filter
            };

            // The call goes through CallAPIMethodWithSchemaUploadAsync with the context's
            // cancellation token. Under ThrowByFacade a failed result becomes an exception;
            // otherwise the failure stays in the returned result.
            var output = await m_Table.m_ClientFacade.CallAPIMethodWithSchemaUploadAsync((client) => client.UpdateAsync(input, contextInfo.CancellationToken), contextInfo.ProjectId, contextInfo.CancellationToken);
            if (m_Table.m_ClientFacade.ErrorHandling == SSErrorHandling.ThrowByFacade)
                StructuredStorageException.ThrowOnStructuredStorageFailedResult(output);
            // Data is passed only when IsOK, so the schema check receives null on failure.
            m_Table.m_ClientFacade.CheckServerSchemaVersion(input, output.IsOK ? output.Data : null);

            // The count is read from the modifiedCount column of the returned row, e.g. 3 changed
            // rows give UpdatedRowCount 3.
            return output.TransformTo<UpdateResult>(o =>
            new UpdateResult()
            {
                UpdatedRowCount = output.Data.Row.GetInt32("modifiedCount")
            });
        }
    }

    public class SSUpdaterFiltered: IUpdater
    {
        internal SSUpdater m_Updater;
        internal SSFilter m_Filter;

        public SSUpdaterFiltered(SSUpdater updater, SSFilter filter)
        {
            m_Updater = updater;
            m_Filter = filter;
        }

        public async Task<StructuredStorageMethodClientResult<UpdateResult>> UpdateAsync(ISSContext context)
        {
            return await m_Updater.UpdateAsync(context);
        }
    }

    public class UpdateResult
    {
        public int UpdatedRowCount;
    }
}
