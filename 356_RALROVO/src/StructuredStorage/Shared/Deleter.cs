/*
 * Deletes rows from one table through the remote API. SSDeleter binds a table and a logger
 * factory; SetFilter returns an SSDeleterFiltered, and SSDeleter.DeleteAsync makes the same call
 * with a null filter. The filtered delete resolves the context, prunes the filter and checks its
 * columns, builds a DeleteInput from schema and context values, calls the API through the table's
 * client facade, and turns the returned row's deletedCount into a DeleteResult.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.StructuredStorage.Shared
{
    // --------------------------------------------------------------------------------------------------

    // Deleter

    public class SSDeleter : IDeleter
    {
        internal SSTable m_Table;
        internal ILogger m_Logger;
        internal ILoggerFactory m_LoggerFactory;

        // CREATE
        public SSDeleter(SSTable table, ILoggerFactory loggerFactory)
        {
            if (table == null)
                throw new StructuredStorageException("Argument tablecannot be null.");

            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<SSDeleter>();
            m_Table = table;
        }

        // ---

        // SetFilter
        public SSDeleterFiltered SetFilter(SSFilter filter)
        {
            return new SSDeleterFiltered(this, filter);
        }

        // DeleteAsync
        public async Task<StructuredStorageMethodClientResult<DeleteResult>> DeleteAsync(
                        ISSContext context)
        {
            // No filter is passed, so the request is sent with Filter set to null.
            var res = await SetFilter(null).DeleteAsync(context);
            return res;
        }
    }

    // --------------------------------------------------------------------------------------------------

    // DeleterFiltered

    public class SSDeleterFiltered : IDeleter
    {
        internal SSDeleter m_Deleter;
        internal SSFilter m_Filter;

        // CREATE
        public SSDeleterFiltered(SSDeleter deleter, SSFilter filter)
        {
            m_Deleter = deleter;
            m_Filter = filter;
        }

        // ---

        // DeleteAsync
        public async Task<StructuredStorageMethodClientResult<DeleteResult>> DeleteAsync(ISSContext context)
        {
            // Throws before any request when the context is null or of an unsupported type.
            var ctxInfo = context.GetContextInfo();

            var table = m_Deleter.m_Table;

            // Kontrola a ukončení připojených filtrů které neovlivní výsledek dotazu
            SSFilter.RemoveUnappliedFilters(ref m_Filter);

            // Pruning takes the field by ref, so it can replace this instance's stored filter for
            // later calls; the column check runs only when a filter remains.
            if (m_Filter != null)
                m_Filter.CheckColumns(table.Columns);


            // Vstup pro Delete API
            var input = new DeleteInput
            {
                DatabaseToken = table.Schema.Token,
                DatabaseName = table.Schema.Name,
                DatabaseVersionKey = table.Schema.VersionKey,
                ProjectId = ctxInfo.ProjectId,
                LockId = ctxInfo.LockId,
                TransactionId = ctxInfo.TransactionId,

                Table = table.Name,
                Filter = m_Filter
            };

            // Volání Delete API
            var clientFacade = m_Deleter.m_Table.m_ClientFacade;
            var output = await clientFacade.CallAPIMethodWithSchemaUploadAsync(async (client) =>
            {
                var res = await client.DeleteAsync(input, ctxInfo.CancellationToken);
                return res;
            }, ctxInfo.ProjectId, ctxInfo.CancellationToken);
            // In ThrowByFacade mode a failed call throws here; in any other mode the failure goes
            // back to the caller inside the returned result.
            if (clientFacade.ErrorHandling == SSErrorHandling.ThrowByFacade)
                StructuredStorageException.ThrowOnStructuredStorageFailedResult(output);



            // The schema version check receives null data when the call failed.
            clientFacade.CheckServerSchemaVersion(input, output.IsOK ? output.Data : null);

            // Vrácení & transformace výsledku
            return output.TransformTo((o) => new DeleteResult
                {
                    DeletedRowCount = output.Data.Row.GetInt32("deletedCount")
                }
            );
        }
    }

    public class DeleteResult
    {
        /// <summary>
        /// Filled from the server row's deletedCount integer; TransformTo builds it only for
        /// successful calls.
        /// </summary>
        public int DeletedRowCount;
    }

    // --------------------------------------------------------------------------------------------------
}
