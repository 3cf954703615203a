/*
 * Builds and sends an update of one table. Callers collect column values through chained
 * SetColumnValue calls, optionally attach a filter with SetFilter, then call UpdateAsync.
 * UpdateAsync converts each collected value to its column's type, packs the values into a row,
 * drops filters that do not apply, and sends an UpdateInput through the table's client facade. The
 * server's reply is reduced to the number of modified rows. The wrapper returned by SetFilter
 * forwards UpdateAsync to the same updater, so both share the collected values and the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace RALROVO.StructuredStorage.Shared
{
    /// <summary>
    /// Accumulates column assignments and a filter for one table, then sends them as a single
    /// update.
    /// </summary>
    public class SSUpdater : IUpdater
    {
        internal SSTable m_Table;
        SSRow m_Row;
        SSFilter m_Filter;
        /// <summary>
        /// Column values to assign, keyed by column name.
        /// </summary>
        Dictionary<String, Object> m_ColumnsToSet;
        internal ILogger m_Logger;
        internal ILoggerFactory m_LoggerFactory;
        public SSUpdater(SSTable table, ILoggerFactory loggerFactory)
        {
            // A null table is rejected at construction; the logger factory may be null, in which
            // case no logger is created.
            if (table == null)
                throw new StructuredStorageException("Argument table cannot be null.");
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory == null ? null : loggerFactory.CreateLogger<SSUpdater>();
            m_Table = table;
            m_Row = new SSRow(table.Columns);
            // Names are compared ignoring case, and Dictionary.Add throws ArgumentException on a
            // duplicate, so setting "Name" and then "name" fails on the second call.
            m_ColumnsToSet = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Each overload stores the value boxed and unchecked; the column name and the value's type
        /// are validated only later, in UpdateAsync, against the column definition.
        /// </summary>
        public SSUpdater SetColumnValue(String columnName, int value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }
        public SSUpdater SetColumnValue(String columnName, long value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }
        public SSUpdater SetColumnValue(String columnName, String value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }
        public SSUpdater SetColumnValue(String columnName, bool value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }
        public SSUpdater SetColumnValue(String columnName, double value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }
        public SSUpdater SetColumnValue(String columnName, Guid value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }
        public SSUpdater SetColumnValue(String columnName, DateTime value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }
        public SSUpdater SetColumnValue(String columnName, TimeSpan value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }
        public SSUpdater SetColumnValue(String columnName, byte[] value)
        {
            m_ColumnsToSet.Add(columnName, value);
            return this;
        }

        /// <summary>
        /// Stores the filter on this updater, where UpdateAsync reads it, and returns a wrapper
        /// around the same updater; a second call replaces the earlier filter.
        /// </summary>
        public SSUpdaterFiltered SetFilter(SSFilter filter)
        {
            m_Filter = filter;
            return new SSUpdaterFiltered(this, filter);
        }
        
        public async Task<StructuredStorageMethodClientResult<UpdateResult>> UpdateAsync(ISSContext context)
        {
            // The context supplies the project, lock and transaction ids and the cancellation
            // token used for the call.
            SSContextInfo ci = context.GetContextInfo();

            // Only the columns that were actually set take part in the update row, in the order
            // given by the subset.
            SSColumns columns = m_Table.Columns.GetSubset(m_ColumnsToSet.Keys.ToArray());
            SSRow row = new SSRow(columns);
            foreach (SSColumn column in columns)
            {
                Object inputValue = m_ColumnsToSet[column.Name];
                // FixValue adapts the input to the column type, and the switch then casts it to
                // the matching CLR type, so an Int64 column is set with an (Int64) value.
                Object value = SSColumn.FixValue("Update", column.GetFullName(), column.Type, inputValue);
                switch (column.Type)
                {
                    // Auto-incremented key columns are handled as plain Int32 or Int64 values.
                    case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                    case SSColumnType.Int32:
                        {
                            row.Set(column.Name, (Int32)value);
                            break;
                        }
                    case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                    case SSColumnType.Int64:
                        {
                            row.Set(column.Name, (Int64)value);
                            break;
                        }
                    case SSColumnType.ShortString:
                    case SSColumnType.LongString:
                        {
                            row.Set(column.Name, (String)value);
                            break;
                        }
                    case SSColumnType.Boolean:
                        {
                            row.Set(column.Name, (Boolean)value);
                            break;
                        }
                    case SSColumnType.Double:
                        {
                            row.Set(column.Name, (Double)value);
                            break;
                        }
                    case SSColumnType.DateTime:
                        {
                            row.Set(column.Name, (DateTime)value);
                            break;
                        }
                    case SSColumnType.TimeSpan:
                        {
                            row.Set(column.Name, (TimeSpan)value);
                            break;
                        }
                    case SSColumnType.Guid:
                        {
                            row.Set(column.Name, (Guid)value);
                            break;
                        }
                    case SSColumnType.Binary:
                        {
                            row.Set(column.Name, (byte[])value);
                            break;
                        }
                    default:
                        {
                            // Any column type not listed above aborts the update before a request
                            // is sent.
                            throw new StructuredStorageException("Unknown SSValueType value: {0}.", column.Type);
                        }
                }
            }
            
            // Passed by ref, so the updater's own filter field may be replaced or set to null, and
            // that change persists for later calls on this updater.
            SSFilter.RemoveUnappliedFilters(ref m_Filter);
            if (m_Filter != null)
            {
                // Any filter that remains is checked against the full column set of the table, not
                // only the updated columns.
                m_Filter.CheckColumns(m_Table.Columns);
            }

            // Database token, name and version key come from the table's schema, while project,
            // lock and transaction ids come from the context.
            UpdateInput input = new UpdateInput()
            {
                DatabaseToken = m_Table.Schema.Token,
                DatabaseName = m_Table.Schema.Name,
                DatabaseVersionKey = m_Table.Schema.VersionKey,
                ProjectId = ci.ProjectId,
                LockId = ci.LockId,
                TransactionId = ci.TransactionId,
                Table = m_Table.Name,
                Set = row,
                Filter = m_Filter
            };
            var c = m_Table.m_ClientFacade;
            // The facade supplies the client; the lambda only forwards the prepared input and the
            // cancellation token.
            var result = await c.CallAPIMethodWithSchemaUploadAsync(async (client) =>
            {
                return await client.UpdateAsync(input, ci.CancellationToken);
            }, ci.ProjectId, ci.CancellationToken);
            // With exception-based error handling a failed result throws here; otherwise the
            // failed result is passed on to the caller.
            if (c.ErrorHandling == StructuredStorageErrorHandling.EnableException)
                StructuredStorageException.ThrowOnStructuredStorageFailedResult<UpdateOutput>(result);
            // On failure the schema version check receives null instead of output data.
            c.CheckServerSchemaVersion(input, result.IsOK ? result.Data : null);
            // The server's "modifiedCount" column becomes UpdatedRowCount.
            return result.TransformTo(o => new UpdateResult()
                                              {
                                                  UpdatedRowCount = result.Data.Row.GetInt32("modifiedCount")
                                              });
        }
    }
    /// <summary>
    /// Filtered class of SSuopdater in order to guarantee update is executed with filter.
    /// </summary>
    public class SSUpdaterFiltered : IUpdater
    {
        internal SSUpdater m_Updater;
        internal SSFilter m_Filter;

        public SSUpdaterFiltered(SSUpdater updater, SSFilter filter)
        {
            m_Updater = updater;
            m_Filter = filter;
        }
        /// <summary>
        /// User-friendly mirror method for SSUpdater.UpdateAsync.
        /// </summary>
        /// <param name="context">Structured storage context responsible for asynchronous methods.</param>
        /// <returns>Returns StructuredStorageMethodClientResult which carries detailed info about success or failure of http request
        /// to Structured Storage Server.</returns>
        public async Task<StructuredStorageMethodClientResult<UpdateResult>> UpdateAsync(ISSContext context)
        {
            // Delegates to the wrapped updater, which uses the filter stored by SetFilter.
            return await m_Updater.UpdateAsync(context);
        }
    }
    /// <summary>
    /// Result of an update, carrying only the number of modified rows.
    /// </summary>
    public class UpdateResult
    {
        public Int32 UpdatedRowCount;
    }
}
