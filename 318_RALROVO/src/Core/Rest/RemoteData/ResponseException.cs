namespace RALROVO.Core.Rest.RemoteData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// An exception which could be passed outside of Service method scope and be translated to the service result.
    /// </summary>
    public class ResponseException : Exception
    {
        public readonly int ErrorCode;
        public readonly string ErrorCodeText;

        /// <summary>
        /// Helper function to throw an Input Error exception, which will be catched by Response Exception Builder.
        /// </summary>
        public static void ThrowInputError(string messageFormat, params object[] args)
        {
            // Always throws; the message is formatted from messageFormat and args.
            throw new ResponseException((int)GlobalResultCode.InputError, GlobalResultCode.InputError.ToString(), messageFormat, args);
        }


        /// <summary>
        /// The format is applied only when args are given, so a message containing braces without
        /// args is kept as written instead of throwing.
        /// </summary>
        public ResponseException(int errorCode, string errorCodeText, Exception innerException, string messageFormat, params object[] args)
            : base(args == null || args.Length == 0 ? messageFormat : string.Format(messageFormat, args), innerException)
        {
            ErrorCode = errorCode;
            ErrorCodeText = errorCodeText;
        }

        /// <summary>
        /// An exception which could be passed outside of Service method scope and be translated to the service result.
        /// Uses default values for error code and message.
        /// </summary>
        /// <param name="messageFormat">Main content of an error description.</param>
        /// <param name="args">Args to be added to an error description (to enrich a context).</param>
        public ResponseException(string messageFormat, params object[] args)
            : this((int)GlobalResultCode.InternalError, GlobalResultCode.InternalError.ToString(), null, messageFormat, args)
        { }

        /// <summary>
        /// An exception which could be passed outside of Service method scope and be translated to the service result.
        /// Uses default values for error code and message.
        /// </summary>
        /// <param name="innerException">Nested exception.</param>
        /// <param name="messageFormat">Main content of an error description.</param>
        /// <param name="args">Args to be added to an error description (to enrich a context).</param>
        public ResponseException(Exception innerException, string messageFormat, params object[] args)
            : this((int)GlobalResultCode.InternalError, GlobalResultCode.InternalError.ToString(), innerException, messageFormat, args)
        { }

        /// <summary>
        /// An exception which could be passed outside of Service method scope and be translated to the service result.
        /// </summary>
        /// <param name="errorCode">Error code value from {GlobalResultCode}.</param>
        /// <param name="errorCodeText">Error code text from {GlobalResultCode}.</param>
        /// <param name="messageFormat">Main content of an error description.</param>
        /// <param name="args">Args to be added to an error description (to enrich a context).</param>
        public ResponseException(int errorCode, string errorCodeText, string messageFormat, params object[] args)
            : this(errorCode, errorCodeText, null, messageFormat, args)
        { }

        /// <summary>
        /// Flattens an exception chain into a list in depth-first order. Only AggregateException,
        /// ResponseException and OperationCanceledException add entries; other exceptions add
        /// nothing but their inner exceptions are still visited. The level value is passed down but
        /// never read.
        /// </summary>
        private static void BuildMessageTreeCore(List<Tuple<ResponseException, string>> tree, int level, Exception exception)
        {
            if (exception is AggregateException)
            {
                // An aggregate adds a MultipleErrors entry with an empty line, then its inner
                // exceptions, and returns without following InnerException, which would only
                // repeat the first inner one.
                tree.Add(
                    Tuple.Create(
                        new ResponseException(
                            (int)GlobalResultCode.MultipleErrors, GlobalResultCode.MultipleErrors.ToString(), (string)null),
                        string.Empty));

                foreach (Exception innerException in (exception as AggregateException).InnerExceptions)
                {
                    BuildMessageTreeCore(tree, level + 1, innerException);
                }

                return;
            }
            else if (exception is ResponseException)
            {
                ResponseException repoEx = exception as ResponseException;

                // The message is joined onto one line so each entry fills a single line of the
                // combined description.
                string descLine =
                    repoEx.Message?
                    .Trim()?
                    .Replace("\r\n", "; ")?.Replace("\r", "; ")?.Replace("\n", "; ");

                tree.Add(Tuple.Create(repoEx, descLine));
            }
            else if (exception is OperationCanceledException)
            {
                tree.Add(
                    Tuple.Create(
                        new ResponseException(
                            (int)GlobalResultCode.Cancelled, GlobalResultCode.Cancelled.ToString(), (string)null),
                        string.Empty));
            }

            if (exception.InnerException != null)
            {
                BuildMessageTreeCore(tree, level + 1, exception.InnerException);
            }
        }

        /// <summary>
        /// Converts an exception to the Global Result value (which is used in service result).
        /// </summary>
        /// <param name="ex">Exception to be converted.</param>
        public static GlobalResponse<TResp> ToGlobalResponse<TResp>(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("exception");
            }

            List<Tuple<ResponseException, string>> lines = new List<Tuple<ResponseException, string>>();
            BuildMessageTreeCore(lines, 0, ex);

            // An exception chain with no recognised types gives a generic InternalError.
            if (lines.Count == 0)
            {
                return new GlobalResponse<TResp>(new Result(GlobalResultCode.InternalError, "Internal error."));
            }
            else
            {
                // The code comes from the first entry, so the outermost recognised exception
                // decides it. Example: an AggregateException holding two ResponseExceptions gives
                // MultipleErrors with an empty first line followed by the two messages.
                var mainException = lines[0].Item1;
                var messageSum = string.Join("\r\n", lines.Select(line => line.Item2));

                return new GlobalResponse<TResp>(new Result(mainException.ErrorCode, mainException.ErrorCodeText, messageSum));
            }
        }
    }
}
