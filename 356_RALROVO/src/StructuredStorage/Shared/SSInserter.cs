/*
 * Collects rows for one table and sends them in a single insert call through the table's client
 * facade. It then expands the server's reply into the auto-increment values assigned to the
 * inserted rows. Rows are added with the chainable Add methods before InsertAsync, which throws if
 * none were added. InsertResult gives access to the values by position.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace RALROVO.StructuredStorage.Shared
{
    public class SSInserter : IInserter
    {
        internal SSTable m_Table;

        internal SSRows m_Rows;

        internal ILogger m_Logger;

        internal ILoggerFactory m_LoggerFactory;

        /// <summary>
        /// All rows are built against the given column set. The logger is null when no factory is
        /// given.
        /// </summary>
        public SSInserter(SSTable table, SSColumns columns, ILoggerFactory loggerFactory)
        {
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<SSInserter>();
            m_Table = table;
            m_Rows = new SSRows(columns);
        }

        /// <summary>
        /// The new row uses the same column set as the collection, and the callback fills it before
        /// the row is added.
        /// </summary>
        public SSInserter AddRow(Action<SSRow> adder)
        {
            var row = new SSRow(m_Rows.Columns);
            adder(row);
            m_Rows.AddRow(row);
            return this;
        }

        public SSInserter AddRow(SSRow row)
        {
            m_Rows.AddRow(row);
            return this;
        }

        public SSInserter AddRows(SSRows rows)
        {
            foreach (var row in rows)
            {
                m_Rows.AddRow(row);
            }
            return this;
        }

        public SSInserter AddRowAllValues(params object[] values)
        {
            m_Rows.AddRowAllValues(values);
            return this;
        }

        public int GetRowsCount()
        {
            return m_Rows != null ? m_Rows.RowCount : 0;
        }

        /// <summary>
        /// Reads the context before the empty-rows check, so the context is read even when the call
        /// throws. The input takes its database token, name and version key from the table's
        /// schema, and the call goes through CallAPIMethodWithSchemaUploadAsync.
        /// </summary>
        public async Task<StructuredStorageMethodClientResult<InsertResult>> InsertAsync(ISSContext context)
        {
            var contextInfo = context.GetContextInfo();

            if (m_Rows.RowCount < 1)
            {
                throw new StructuredStorageException("Cannot insert empty rows.");
            }

            var input = new InsertInput()
            {
                DatabaseToken = m_Table.Schema.Token,
                DatabaseName = m_Table.Schema.Name,
                DatabaseVersionKey = m_Table.Schema.VersionKey,
                ProjectId = contextInfo.ProjectId,
                LockId = contextInfo.LockId,
                TransactionId = contextInfo.TransactionId,
                Table = m_Table.Name,
                Rows = m_Rows,
            };

            var facade = m_Table.m_ClientFacade;
            var result = await facade.CallAPIMethodWithSchemaUploadAsync(
                async (client) =>
                {
                    var r = await client.InsertAsync(input, contextInfo.CancellationToken);
                    return r;
                },
                contextInfo.ProjectId, contextInfo.CancellationToken);

            // Only in ThrowByFacade mode does a failed result become an exception; in other modes
            // the failed result is returned to the caller.
            if (facade.ErrorHandling == SSErrorHandling.ThrowByFacade)
            {
                StructuredStorageException.ThrowOnStructuredStorageFailedResult(result);
            }

            // The schema version check receives the reply data only when the call succeeded, and
            // null otherwise.
            facade.CheckServerSchemaVersion(input, result.IsOK ? result.Data : null);

            return result.TransformTo((o) =>
            {
                long[] autoincrementedRows;

                // Each reply row describes a run of ids through its "count" and "startingId"
                // values. A run expands into consecutive values; for example, runs (2, 10) and (1,
                // 50) give [10, 11, 50]. With no reply rows the result is an empty array.
                if (o.Rows == null || o.Rows.RowCount == 0)
                {
                    autoincrementedRows = new long[0];
                }
                else
                {
                    // The first pass sums the counts so the array can be sized before the second
                    // pass fills it.
                    long count = 0;
                    for (int i = 0; i < o.Rows.RowCount; i++)
                    {
                        count += o.Rows[i].GetInt32("count");
                    }
                    var pos = 0;
                    autoincrementedRows = new long[count];
                    for (int i = 0; i < o.Rows.RowCount; i++)
                    {
                        int c = o.Rows[i].GetInt32("count");
                        long startingId = o.Rows[i].GetInt64("startingId");
                        for (int j = 0; j < c; j++)
                        {
                            autoincrementedRows[pos] = startingId;
                            pos++;
                            startingId++;
                        }
                    }
                }

                return new InsertResult(autoincrementedRows);
            });
        }
    }

    public class InsertResult
    {
        long[] m_AutoincrementedRowValues;

        internal InsertResult(long[] autoincrementedRowValues)
        {
            m_AutoincrementedRowValues = autoincrementedRowValues;
        }

        public long AutoincrementedRowCount => (m_AutoincrementedRowValues == null) ? 0 : m_AutoincrementedRowValues.Length;

        /// <summary>
        /// The long index goes straight to the array, so an index outside 0 to
        /// AutoincrementedRowCount-1 throws.
        /// </summary>
        public int GetAutoincrementedRowValueAsInt32(long rowIndex)
        {
            return (int)m_AutoincrementedRowValues[rowIndex];
        }
    
        public long GetAutoincrementedRowValueAsInt64(long rowIndex)
        {
            return m_AutoincrementedRowValues[rowIndex];
        }
    }
}
