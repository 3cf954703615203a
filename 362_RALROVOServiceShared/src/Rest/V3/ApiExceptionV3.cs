/*
 * Attaches a numeric result code and its text to an exception, and turns any exception chain into
 * a tree of ResultV3 nodes for a response. Constructors given no code use InternalError, and the
 * static helpers use InputError. BuildMessageTree walks the exception recursively. An aggregate
 * exception fans out into one child for each inner exception. Any other exception follows its
 * single InnerException. Each deeper level indents the text of an ApiExceptionV3 node further.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace RALROVO.Service.Shared.Rest.V3
{
    public class ApiExceptionV3 : Exception
    {
        /// <summary>
        /// Copied into ResultV3.Code when the message tree is built.
        /// </summary>
        public readonly int ErrorCode;
        /// <summary>
        /// Shown in brackets before the numeric code in the tree message, as in '[InputError (n)]'.
        /// </summary>
        public readonly string ErrorCodeText;
        public RalrovoValidationProblems? Problems;


        [Obsolete("Use throw ApiExceptionV3.CreateInputErrorException instead.")]
        public static void ThrowInputError (string messageFormat, params object[] args)
        {
            throw CreateInputErrorException(messageFormat, args);
        }

        [Obsolete("Use throw ApiExceptionV3.CreateInputErrorException instead.")]
        public static void ThrowInputError (Exception innerException, string messageFormat, params object[] args)
        {
            throw CreateInputErrorException(innerException, messageFormat, args);
        }

        public static ApiExceptionV3 CreateInputErrorException (string messageFormat, params object[] args)
        {
            throw new ApiExceptionV3((int)V3BaseResultCode.InputError, V3BaseResultCode.InputError.ToString(), messageFormat, args);
        }

        public static ApiExceptionV3 CreateInputErrorException (Exception innerException, string messageFormat, params object[] args)
        {
            throw new ApiExceptionV3((int)V3BaseResultCode.InputError, V3BaseResultCode.InputError.ToString(), innerException, messageFormat, args);
        }



        /// <summary>
        /// The message goes through string.Format only when args has at least one item, so a text
        /// such as 'bad {x}' given with no args stays as written instead of raising a
        /// FormatException; null args are treated the same way.
        /// </summary>
        public ApiExceptionV3 (int errorCode, string errorCodeText, Exception? innerException, string messageFormat, params object[] args)
                            : base(args == null || args.Length == 0 ? messageFormat : string.Format(messageFormat, args), innerException)
        {
            ErrorCode = errorCode;
            ErrorCodeText = errorCodeText;
        }

        /// <summary>
        /// With no code given, the exception counts as an internal error.
        /// </summary>
        public ApiExceptionV3 (string messageFormat, params object[] args)
                            : this((int)V3BaseResultCode.InternalError, V3BaseResultCode.InternalError.ToString(), null, messageFormat, args)
        {
        }

        public ApiExceptionV3 (Exception innerException, string messageFormat, params object[] args)
                            : this((int)V3BaseResultCode.InternalError, V3BaseResultCode.InternalError.ToString(), innerException, messageFormat, args)
        {
        }

        public ApiExceptionV3 (int errorCode, string errorCodeText, string messageFormat, params object[] args)
                            : this(errorCode, errorCodeText, null, messageFormat, args)
        {
        }


        /// <summary>
        /// Starts the recursion at level 0, so the top node gets neither an indent nor a leading
        /// dash.
        /// </summary>
        public static ResultV3 BuildMessageTree (Exception exception)
        {
            return BuildMessageTreeCore(0, exception);
        }


        private static ResultV3 BuildMessageTreeCore (int level, Exception exception)
        {
            var result = new ResultV3();

            if (exception is AggregateException)
            {
                result.Code = (int)V3BaseResultCode.MultipleErrors;
                result.Message = string.Empty;

                var innerResults = new List<ResultV3>();

                foreach (var ie in ((AggregateException)exception).InnerExceptions)
                {
                    innerResults.Add(BuildMessageTreeCore(level + 1, ie));
                }

                // An aggregate with no inner exceptions gets null InnerResults rather than an
                // empty list.
                result.InnerResults = innerResults.Count > 0 ? innerResults : null;

                // AggregateException.InnerException is the first entry of InnerExceptions, so
                // following it below would add that child a second time.
                return (result);    // there is no more inner exception in this case -> exit
            }
            else if (exception is ApiExceptionV3)
            {
                var sbMessage = new StringBuilder();
                var apiException = exception as ApiExceptionV3;

                // Nested nodes get two spaces per level and then a dash, so at level 2 the text
                // starts with four spaces and '- '.
                if (level > 0)
                {
                    sbMessage.Append(' ', 2 * level);
                    sbMessage.Append("- ");
                }

                sbMessage.Append("[");
                sbMessage.Append(apiException!.ErrorCodeText);
                sbMessage.Append(" (");
                sbMessage.Append(apiException.ErrorCode);
                sbMessage.Append(")]");

                // The CR LF pair is replaced before lone CR and LF, so one line break becomes one
                // '; ' separator, and 'a', CR LF, 'b' reads 'a; b'.
                var messageWithoutNewlines = apiException.Message?.Trim()?.Replace("\r\n", "; ")?.Replace("\r", "; ")?.Replace("\n", "; ");

                if (!string.IsNullOrEmpty(messageWithoutNewlines))
                {
                    sbMessage.Append(" ");
                    sbMessage.Append(messageWithoutNewlines);
                }

                result.Code = apiException.ErrorCode;
                result.Message = sbMessage.ToString();
            }
            else if (exception is OperationCanceledException)
            {
                // TaskCanceledException derives from OperationCanceledException and lands here
                // too; any other exception type keeps the Code and Message that a new ResultV3
                // starts with.
                result.Code = (int)V3BaseResultCode.Cancelled;
                result.Message = string.Empty;
            }

            // Every non-aggregate exception continues down its InnerException chain, adding one
            // child per level.
            if (exception.InnerException != null)
            {
                result.InnerResults = new List<ResultV3> { BuildMessageTreeCore(level + 1, exception.InnerException) };
            }

            return (result);
        }
    }
}
