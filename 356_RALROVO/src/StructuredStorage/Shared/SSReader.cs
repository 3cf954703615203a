/*
 * Pages through a select query. Each ReadAsync call sends the shared input through the supplied
 * delegate, keeps the returned rows and moves the offset to the one in the reply. An offset of -1
 * ends paging, and from then on ReadAsync returns false without calling out. LastResult and
 * ThrowIfNotOK expose the most recent reply.
 */
using System;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
    public class SSReader
    {
        /// <summary>
        /// The same input object is changed between calls, as Offset advances and Count may be
        /// overwritten.
        /// </summary>
        SelectInput m_Input;

        Func<SelectInput, Task<StructuredStorageMethodClientResult<SelectOutput>>> m_ReadAsync;

        StructuredStorageMethodClientResult<SelectOutput> m_LastClientResult;

        IStructuredStorageClientFacadeInternal m_ClientFacade;

        SSRows m_Rows;

        public SSRows Rows => m_Rows;

        public StructuredStorageMethodClientResult<SelectOutput> LastResult => m_LastClientResult;

        public SSReader(IStructuredStorageClientFacadeInternal clientFacade, SelectInput initialInput, Func<SelectInput, Task<StructuredStorageMethodClientResult<SelectOutput>>> readAsync)
        {
            m_ClientFacade = clientFacade;
            m_Input = initialInput;
            m_ReadAsync = readAsync;
        }

        public async Task<bool> ReadAsync(int? count = null)
        {
            // -1 is the end marker; it arrives through NextOffset.
            if (m_Input.Offset == -1)
            {
                return false;
            }

            if (count.HasValue)
            {
                // The count is written into the shared input, so it stays in effect for later
                // calls that pass no count.
                m_Input.Count = count.Value;
            }
            var result = await m_ReadAsync(m_Input);

            if (m_ClientFacade.ErrorHandling == SSErrorHandling.ThrowByFacade)
            {
                StructuredStorageException.ThrowOnStructuredStorageFailedResult(result);
            }

            m_LastClientResult = result;

            // On failure Rows and Offset keep the previous page's values, so a retry asks for the
            // same page again.
            if (!result.IsOK)
            {
                return false;
            }

            m_Input.Offset = result.Data.NextOffset;
            m_Rows = result.Data.Rows;
            // Returns true only for a page that has rows; callers loop while it returns true.
            return m_Rows.RowCount > 0;
        }

        /// <summary>
        /// Works only if client wasn't configured with 'ClientErrorHandling' value 'ThrowStructuredStorageExceptionOnFailure'.
        /// </summary>
        public void ThrowIfNotOK(string contextMessage = null)
        {
            // m_LastClientResult is null until the first ReadAsync has finished.
            m_LastClientResult.ThrowIfNotOK(contextMessage);
        }

        /// <summary>
        /// Works only if client wasn't configured with 'ClientErrorHandling' value 'ThrowStructuredStorageExceptionOnFailure'.
        /// </summary>
        public void ThrowIfNotOK(Func<StructuredStorageException, Exception> createCustomExceptionWithInnerStructuredStorageException)
        {
            // Does nothing if the last result is OK or no factory is given. Otherwise it wraps the
            // failed result in a StructuredStorageException and throws the caller's exception
            // built around it.
            if (!m_LastClientResult.IsOK && createCustomExceptionWithInnerStructuredStorageException != null)
            {
                var innerSSException = new StructuredStorageException(m_LastClientResult.Result);
                throw createCustomExceptionWithInnerStructuredStorageException(innerSSException);
            }
        }
    }
}
