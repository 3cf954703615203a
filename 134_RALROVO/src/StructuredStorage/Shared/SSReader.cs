/*
 * Reads a select result page by page. Each ReadAsync sends the current SelectInput through the
 * supplied delegate, keeps the result, moves Offset to the server's NextOffset and exposes that
 * page's rows. An Offset of -1 marks the end, so no further request is made. ThrowIfNotOK reports
 * on the last result, so it is meant to follow a ReadAsync.
 */
using System;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Shared
{
    public class SSReader
    {
        private SelectInput m_Input;
        private Func<SelectInput, Task<StructuredStorageMethodClientResult<SelectOutput>>> m_ReadAsync;
        private StructuredStorageMethodClientResult<SelectOutput> m_LastClientResult;
        private IStructuredStorageClientFacadeInternal m_ClientFacade;
        private SSRows m_Rows;

        public SSRows Rows
        {
            get
            {
                return m_Rows;
            }
        }

        public StructuredStorageMethodClientResult<SelectOutput> LastResult => m_LastClientResult;

        public SSReader(IStructuredStorageClientFacadeInternal clientFacade, SelectInput initialInput, Func<SelectInput, Task<StructuredStorageMethodClientResult<SelectOutput>>> readAsync)
        {
            m_ClientFacade = clientFacade;
            m_Input = initialInput;
            m_ReadAsync = readAsync;
        }

        /// <summary>
        /// A given count is written into the shared input and so stays in force for later pages.
        /// Returns false at the end, on a failed result, or on an empty page. Example: a page with
        /// rows and NextOffset -1 returns true, and the next call returns false without a request.
        /// </summary>
        public async Task<bool> ReadAsync(int? count = null)
        {
            if (m_Input.Offset == -1)
                return false;

            if (count != null)
                m_Input.Count = count.Value;

            var result = await m_ReadAsync(m_Input);
            if (m_ClientFacade.ErrorHandling == StructuredStorageErrorHandling.ThrowOnError)
                StructuredStorageException.ThrowOnStructuredStorageFailedResult(result);

            m_LastClientResult = result;
            if (!result.IsOK)
                return false;

            // Rows and offset change only on success, so a failed read keeps the previous page's
            // rows.
            m_Input.Offset = result.Data.NextOffset;
            m_Rows = result.Data.Rows;
            return m_Rows.RowCount > 0;
        }

        public void ThrowIfNotOK(string contextMessage = null)
        {
            m_LastClientResult.ThrowIfNotOK(contextMessage);
        }

        /// <summary>
        /// Throws only when the last result failed and a factory is given; the
        /// StructuredStorageException built from the result is passed in so it can become the
        /// custom exception's inner exception.
        /// </summary>
        public void ThrowIfNotOK(Func<StructuredStorageException, Exception> createCustomExceptionWithInnerStructuredStorageException)
        {
            if (!m_LastClientResult.IsOK && createCustomExceptionWithInnerStructuredStorageException != null)
            {
                var ssEx = new StructuredStorageException(m_LastClientResult.Result);
                var customEx = createCustomExceptionWithInnerStructuredStorageException(ssEx);
                throw customEx;
            }
        }
    }
}
