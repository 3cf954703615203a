/*
 * Carries an outcome code with an optional message and exception. The int constructors cast to
 * ResultCodeType and ResultCode casts back, so an integer round-trips unchanged even when it
 * matches no named enum member.
 */
using System;

namespace RALROVO.NotificationLibrary.Shared.Data
{
    public class Result
    {
        ResultCodeType m_ResultCodeType;
        public int ResultCode { get { return (int)this.m_ResultCodeType; } }

        public ResultCodeType ResultCodeType { get { return this.m_ResultCodeType; } }

        public String ResultMessage { get; private set; }
        public Exception ResultException { get; private set; }

        #region ctor

        public Result(ResultCodeType resultCodeType, String resultMessage, Exception resultException)
        {
            this.m_ResultCodeType = resultCodeType;
            this.ResultMessage = resultMessage;
            this.ResultException = resultException;
        }

        public Result(ResultCodeType resultCodeType, String resultMessage):this(resultCodeType,resultMessage, null)
        {

        }
        /// <summary>
        /// resultException must not be null, since its Message becomes the result message.
        /// </summary>
        public Result(ResultCodeType resultCodeType, System.Exception resultException) : this(resultCodeType, resultException.Message, resultException)
        {

        }
        /// <summary>
        /// Uses an empty string, not null, as the message.
        /// </summary>
        public Result(ResultCodeType resultCodeType) : this(resultCodeType,String.Empty,null)
        {

        }
        public Result(int resultCode, String resultMessage):this((ResultCodeType)resultCode,resultMessage)
        {

        }
        public Result(int resultCode, System.Exception resultException) : this((ResultCodeType)resultCode, resultException)
        {

        }
        public Result(int resultCode) : this((ResultCodeType)resultCode)
        {

        }


        #endregion

        /// <summary>
        /// Prints the numeric code, not the enum name, followed by the message.
        /// </summary>
        public override String ToString()
        {
            return String.Format("Code={0}; Message={1}", this.ResultCode, this.ResultMessage);
        }
    }
}
