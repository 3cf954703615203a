/*
 * Outcome of an operation as a result code, message and optional exception, fixed at construction;
 * ResultCode exposes the code as its int value.
 */
using System;
namespace RALROVO.NotificationLibrary.Shared.Data {
    public class Result {
        #region public getters

        private ResultCodeType m_ResultCodeType;
        public int ResultCode { get { return (int)m_ResultCodeType; } }
        public ResultCodeType ResultCodeType { get { return m_ResultCodeType; } }
        public String ResultMessage { get; private set; }
        public System.Exception ResultException { get; private set; }
        #endregion

        public Result(ResultCodeType resultCodeType, String resultMessage, System.Exception resultException) {
            m_ResultCodeType = resultCodeType;
            ResultMessage = resultMessage;
            ResultException = resultException;
        }

        public Result(ResultCodeType resultCodeType, String resultMessage) : this(resultCodeType, resultMessage, null) { }

        /// <summary>
        /// Takes the exception's Message as ResultMessage, so a null exception throws
        /// NullReferenceException before anything is stored.
        /// </summary>
        public Result(ResultCodeType resultCodeType, System.Exception resultException) : this(resultCodeType, resultException.Message, resultException) { }

        /// <summary>
        /// The message is empty rather than null, and there is no exception.
        /// </summary>
        public Result(ResultCodeType resultCodeType) : this(resultCodeType, String.Empty, null) { }


        /// <summary>
        /// The int is cast without a check, so a number matching no ResultCodeType member is kept
        /// as it is.
        /// </summary>
        public Result(int resultCode, String resultMessage) : this((ResultCodeType)resultCode, resultMessage) { }

        public Result(int resultCode, System.Exception resultException) : this((ResultCodeType)resultCode, resultException) { }

        public Result(int resultCode) : this((ResultCodeType)resultCode) { }

        public override string ToString() {
            return string.Format("Code={0}; Message={1}", ResultCode, ResultMessage);
        }
    }
}
