/*
 * Defines the API exception that carries a numeric error code and a result-code name next to its
 * message, plus optional validation problems. The factory helpers produce input errors with code
 * 1, and the short constructors default to internal error code 2. BuildMessageTree walks an
 * exception and its inner exceptions recursively. It turns them into a tree of ResultV3 nodes
 * whose messages are one-line, indented strings, with AggregateException children becoming sibling
 * nodes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.Core2.Rest.RemoteData
{
    public class ApiExceptionV3 : System.Exception
    {
        [Obsolete("Use throw ApiExceptionV3.CreateInputErrorException instead.")]
        public static void ThrowInputError(string messageFormat, params object[] args)
        {
            throw CreateInputErrorException(messageFormat, args);
        }

        [Obsolete("Use throw ApiExceptionV3.CreateInputErrorException instead.")]
        public static void ThrowInputError(Exception innerException, string messageFormat, params object[] args)
        {
            throw CreateInputErrorException(innerException, messageFormat, args);
        }

        /// <summary>
        /// Input errors always use code 1 with the InputError name as the code text, and the
        /// obsolete Throw helpers route through here.
        /// </summary>
        public static ApiExceptionV3 CreateInputErrorException(string messageFormat, params object[] args)
        {
            throw new ApiExceptionV3(1, V3BaseResultCode.InputError.ToString(), messageFormat, args);
        }

        public static ApiExceptionV3 CreateInputErrorException(Exception innerException, string messageFormat, params object[] args)
        {
            throw new ApiExceptionV3(1, V3BaseResultCode.InputError.ToString(), innerException, messageFormat, args);
        }

        public readonly int ErrorCode;
        public readonly string ErrorCodeText;
        /// <summary>
        /// Every constructor here leaves this null; the validation-problems constructor of
        /// ResponseExceptionV3 fills it.
        /// </summary>
        public RalrovoValidationProblems Problems;

        /// <summary>
        /// Format arguments are applied only when at least one is given, so a message with literal
        /// braces and no args passes through unchanged; "Id {0}" with args [5] becomes "Id 5".
        /// </summary>
        public ApiExceptionV3(int errorCode, string errorCodeText, Exception innerException, string messageFormat, params object[] args)
            : base((args == null || args.Length == 0) ? messageFormat : String.Format(messageFormat, args), innerException)
        {
            this.ErrorCode = errorCode;
            this.ErrorCodeText = errorCodeText;
        }

        /// <summary>
        /// Without an explicit code, errors are internal: code 2 with the InternalError name.
        /// </summary>
        public ApiExceptionV3(string messageFormat, params object[] args) : this(2, V3BaseResultCode.InternalError.ToString(), null, messageFormat, args)
        {
        }

        public ApiExceptionV3(Exception innerException, string messageFormat, params object[] args)
            : this(2, V3BaseResultCode.InternalError.ToString(), innerException, messageFormat, args)
        {
        }

        public ApiExceptionV3(int errorCode, string errorCodeText, string messageFormat, params object[] args) : this(errorCode, errorCodeText, null, messageFormat, args)
        {
        }

        /// <summary>
        /// Create a human readable string from all messages inside exception. It is good especially for AggregationExceptions thrown from task WhenAll/WhenAny.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static RemoteData.ResultV3 BuildMessageTree(System.Exception exception)
        {
            return BuildMessageTreeCore(0, exception);
        }

        /// <summary>
        /// Level is the recursion depth and only controls the indentation of ApiExceptionV3
        /// messages; each call returns a fresh node that the caller attaches as a child.
        /// </summary>
        private static RemoteData.ResultV3 BuildMessageTreeCore(int level, System.Exception exception)
        {
            // Get the next result we are going to update upwards in recursion.
            RemoteData.ResultV3 result = new RemoteData.ResultV3();

            // Aggregates get code 5, an empty message and one child per inner exception. The early
            // return skips the InnerException step below, which for an AggregateException is just
            // its first inner exception and would otherwise appear twice.
            if (exception is System.AggregateException)
            {
                result.Code = 5;
                result.Message = String.Empty;
                List<RemoteData.ResultV3> innerResults = new List<RemoteData.ResultV3>();
                foreach (var innerException in ((System.AggregateException)exception).InnerExceptions)
                    innerResults.Add(BuildMessageTreeCore(level + 1, innerException));

                result.InnerResults = (innerResults.Count > 0) ? innerResults : null;

                return result;
            }
            else if (exception is ApiExceptionV3)
            {
                StringBuilder sb = new StringBuilder();

                var apiException = (exception as ApiExceptionV3);

                // Nested entries are indented two spaces per level and bulleted, so an input error
                // at level 2 renders as "    - [InputError (1)] message".
                if (level > 0)
                {
                    sb.Append(' ', 2 * level);
                    sb.Append("- ");
                }

                sb.Append("[");
                sb.Append(apiException.ErrorCodeText);
                sb.Append(" (");
                sb.Append(apiException.ErrorCode);
                sb.Append(")]");

                // NOTE: remove any line brakes by replacing them with something
                var msg = apiException.Message?.Trim()?.Replace("\r\n", "; ")?.Replace("\r", "; ")?.Replace("\n", "; ");

                // Line breaks were replaced with "; " above so each node stays on a single line; a
                // blank message leaves only the bracketed code part.
                if (!String.IsNullOrEmpty(msg))
                {
                    sb.Append(" ");
                    sb.Append(msg);
                }

                // NOTE: get only first code of exception, subtree have their own codes
                result.Code = apiException.ErrorCode;
                result.Message = sb.ToString();
            }
            else if (exception is System.OperationCanceledException)
            {
                // Cancellations get code 3 and an empty message. Any other exception type falls
                // through with its node left as constructed, contributing only its inner-exception
                // child.
                result.Code = 3;
                result.Message = string.Empty;
                //NOTE: cancelled operation does not have to be combined with inner exceptions - process them gracefully if needed
            }

            // NOTE: we want to include all inner exceptions since they might be hidden...
            if (exception.InnerException != null)
            {
                // Only non-aggregate exceptions reach this step, and the chain is followed one
                // InnerException per level, so a three-deep chain yields three nested single-child
                // nodes.
                result.InnerResults = new List<RemoteData.ResultV3>();
                result.InnerResults.Add(BuildMessageTreeCore(level + 1, exception.InnerException));
            }

            return result;
        }
    }
}
