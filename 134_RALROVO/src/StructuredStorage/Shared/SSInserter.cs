/*
 * Gathers rows for one table and sends them to the server in a single insert call. The rows are
 * built on the column set given to the constructor, and every Add method returns the inserter for
 * chaining. InsertAsync builds an InsertInput from the table's schema and the caller's context,
 * and sends it through the table's client facade wrapped in CallAPIMethodWithSchemaUploadAsync. It
 * then turns the server's reply rows into a flat list of auto-increment values. Rows are not
 * cleared after an insert.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
    public class SSInserter : IInserter
    {
        internal SSTable m_Table;
        internal SSRows m_Rows;
        internal ILogger m_Logger;
        internal ILoggerFactory m_LoggerFactory;

        public SSInserter(SSTable table, SSColumns columns, ILoggerFactory loggerFactory)
        {
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<SSInserter>();

            m_Table = table;
            m_Rows = new SSRows(columns);
        }

        public SSInserter AddRow(Action<SSRow> adder)
        {
            // The adder fills a fresh row bound to the same columns; if it throws, nothing is
            // added.
            SSRow row = new SSRow(m_Rows.Columns);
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
            foreach (var item in rows)
            {
                m_Rows.AddRow(item);
            }
            return this;
        }

        public SSInserter AddRowAllValues(params object[] values)
        {
            m_Rows.AddRowAllValues(values);
            return this;
        }

        public int GetRowsCount() => m_Rows != null ? m_Rows.RowCount : 0;

        /// <summary>
        /// Throws before any server call when no rows were added.
        /// </summary>
        public async Task<StructuredStorageMethodClientResult<InsertResult>> InsertAsync(ISSContext context)
        {
            SSContextInfo ctx = context.GetContextInfo();

            if (m_Rows.RowCount == 0)
                throw new StructuredStorageException("Cannot insert empty rows.");

            InsertInput input = new InsertInput
            {
                DatabaseToken = m_Table.Schema.Token,
                DatabaseName = m_Table.Schema.Name,
                DatabaseVersionKey = m_Table.Schema.VersionKey,
                //---
                ProjectId = ctx.ProjectId,
                LockId = ctx.LockId,
                TransactionId = ctx.TransactionId,
                Table = m_Table.Name,
                Rows = m_Rows
            };

            IStructuredStorageClientFacadeInternal clientFacade = m_Table.m_ClientFacade;

            var result = await clientFacade.CallAPIMethodWithSchemaUploadAsync(
                async (client) => await client.InsertAsync(input, ctx.CancellationToken),
                ctx.ProjectId, ctx.CancellationToken);
            // With ThrowOnError a failed result throws here; otherwise the failed result goes on
            // to the schema check and is returned.
            if (clientFacade.ErrorHandling == StructuredStorageErrorHandling.ThrowOnError)
                StructuredStorageException.ThrowOnStructuredStorageFailedResult<InsertOutput>(result);
            // A failed result passes null data to the schema version check.
            clientFacade.CheckServerSchemaVersion(input, result.IsOK ? result.Data : null);

            // Each reply row holds a "count" and a "startingId", and each becomes that many
            // consecutive ids. Example: rows (count 2, startingId 10) and (count 1, startingId 50)
            // give [10, 11, 50]. A first pass sums the counts to size the array.
            return result.TransformTo(o =>
            {
                long[] autoincrementedValues;
                if (o.Rows == null || o.Rows.RowCount == 0)
                    autoincrementedValues = new long[0];
                else
                {
                    long autoincrementedRowCount = 0;
                    for (int i = 0; i < o.Rows.RowCount; i++)
                    {
                        autoincrementedRowCount += o.Rows[i].GetInt32("count");
                    }

                    int valueIndex = 0;
                    autoincrementedValues = new long[autoincrementedRowCount];
                    for (int rowIndex = 0; rowIndex < o.Rows.RowCount; rowIndex++)
                    {
                        int autoincrementedRows = o.Rows[rowIndex].GetInt32("count");
                        long autoincrementedFirstInsertedRowIndex = o.Rows[rowIndex].GetInt64("startingId");
                        for (int autoincrementedRowIndex = 0; autoincrementedRowIndex < autoincrementedRows; autoincrementedRowIndex++)
                        {
                            autoincrementedValues[valueIndex] = autoincrementedFirstInsertedRowIndex;
                            valueIndex++;
                            autoincrementedFirstInsertedRowIndex++; // next row index
                        }
                    }
                }
                return new InsertResult(autoincrementedValues);
            });
        }
    }

    public class InsertResult
    {
        private long[] m_AutoincrementedRowValues;

        internal InsertResult(long[] autoincrementedRowValues)
        {
            m_AutoincrementedRowValues = autoincrementedRowValues;
        }

        public long AutoincrementedRowCount => m_AutoincrementedRowValues == null ? 0 : m_AutoincrementedRowValues.Length;

        /// <summary>
        /// Narrows the stored long with a cast; rowIndex must be below AutoincrementedRowCount.
        /// </summary>
        public int GetAutoincrementedRowValueAsInt32(long rowIndex) => (int)m_AutoincrementedRowValues[rowIndex];

        public long GetAutoincrementedRowValueAsInt64(long rowIndex) => m_AutoincrementedRowValues[rowIndex];
    }
}
