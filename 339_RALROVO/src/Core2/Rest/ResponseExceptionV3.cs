using System;
using System.Text;
using System.Collections.Generic;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Exception with API error code.
    /// </summary>
    public class ResponseExceptionV3 : Exception
    {
        /// <summary>
        /// Numeric code taken from V3BaseResultCode by the shorter constructors, or given by the
        /// caller.
        /// </summary>
        public readonly int ErrorCode;
        /// <summary>
        /// The enum name for the code, used in message trees as "[Name (code)]".
        /// </summary>
        public readonly string ErrorCodeText;

        /// <summary>
        /// Constructor for basically all errors.
        /// </summary>
        /// <param name="errorCode">Custom code.</param>
        /// <param name="errorCodeText">Custom code (text).</param>
        /// <param name="innerException">Other exception.</param>
        /// <param name="messageFormat">Message format.</param>
        /// <param name="args">Message format arguments.</param>
        public ResponseExceptionV3(int errorCode, string errorCodeText, Exception innerException, string messageFormat, params object[] args) 
            : base((args == null || args.Length == 0) ? messageFormat : string.Format(messageFormat, args), innerException)
        {
          ErrorCode = errorCode;
          ErrorCodeText = errorCodeText;
        }

        /// <summary>
        /// Constructor for all errors.
        /// </summary>
        /// <param name="errorCode">Custom code.</param>
        /// <param name="errorCodeText">Custom code (text).</param>
        /// <param name="messageFormat">Message format.</param>
        /// <param name="args">Message format arguments.</param>
        public ResponseExceptionV3(int errorCode, string errorCodeText, string messageFormat, params object[] args) : this(errorCode, errorCodeText, null, messageFormat, args) { }

        /// <summary>
        /// Constructor for input errors.
        /// </summary>
        /// <param name="messageFormat">Message format.</param>
        /// <param name="args">Message format arguments.</param>
        public ResponseExceptionV3(string messageFormat, params object[] args) : this((int)V3BaseResultCode.InternalError, V3BaseResultCode.InternalError.ToString(), null, messageFormat, args) { }

        /// <summary>
        /// Constructor for internal errors.
        /// </summary>
        /// <param name="innerException">Possible exception that cases this error.</param>
        /// <param name="messageFormat">Message format.</param>
        /// <param name="args">Message format arguments.</param>
        public ResponseExceptionV3(Exception innerException, string messageFormat, params object[] args) : this((int)V3BaseResultCode.InternalError, V3BaseResultCode.InternalError.ToString(), innerException, messageFormat, args) { }

        /// <summary>
        /// Specifies input error and throws the exception.
        /// </summary>
        /// <param name="messageFormat">Message format.</param>
        /// <param name="args">Message format arguments.</param>
        public static void ThrowInputError(string messageFormat, params object[] args)
        {
            // Input errors use the InputError code, unlike the string-only constructor, which uses
            // InternalError.
            throw new ResponseExceptionV3((int)V3BaseResultCode.InputError, V3BaseResultCode.InputError.ToString(), messageFormat, args);
        }

        /// <summary>
        /// Flattens an exception and its inner chain into pairs of exception and one-line message;
        /// the level sets the indent depth.
        /// </summary>
        private static void BuildMessageTreeCore(List<Tuple<ResponseExceptionV3, string>> tree, int level, Exception exception)
        {
            // An aggregate adds a MultipleErrors placeholder and then returns, so its own
            // InnerException is not followed twice.
            if (exception is AggregateException aggregate)
            {
                // Multiple exceptions.
                tree.Add(new Tuple<ResponseExceptionV3, string>(new ResponseExceptionV3((int)V3BaseResultCode.MultipleErrors, V3BaseResultCode.MultipleErrors.ToString(), null), string.Empty));
                foreach (Exception e in aggregate.InnerExceptions)
                {
                    BuildMessageTreeCore(tree, level + 1, e);
                }
                return;
            }
            else if (exception is ResponseExceptionV3 serverException)
            {
                StringBuilder sb = new StringBuilder();
                if (level > 0)
                {
                    // Level 2 gives four spaces then "- ".
                    sb.Append(' ', 2 * level);
                    sb.Append("- ");
                }

                sb.Append('[');
                sb.Append(serverException.ErrorCodeText);
                sb.Append(" (");
                sb.Append(serverException.ErrorCode);
                sb.Append(")]");

                // Remove all new lines from message 
                string message = serverException.Message?.Trim()?.Replace("\r\n", "; ")?.Replace("\r", "; ")?.Replace("\n", "; ");

                if (!string.IsNullOrEmpty(message))
                {
                    sb.Append(' ');
                    sb.Append(message);
                }

                // The tuple stores the message without the code prefix; the prefix text built
                // above is not stored.
                tree.Add(new Tuple<ResponseExceptionV3, string>(serverException, message));
            }
            else if (exception is OperationCanceledException)
            {
                // Cancellation is reported as a Timeout code; other exception types add no entry,
                // but their inner exceptions are still followed.
                tree.Add(new Tuple<ResponseExceptionV3, string>(new ResponseExceptionV3((int)V3BaseResultCode.Timeout, V3BaseResultCode.Timeout.ToString(), null), string.Empty));
            }

            if (exception.InnerException != null)
            {
                BuildMessageTreeCore(tree, level + 1, exception.InnerException);
            }
        }
    }

}
