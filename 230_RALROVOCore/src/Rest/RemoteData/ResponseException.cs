/*
 * An exception that carries a numeric result code and its text. It also turns any exception chain
 * into a GlobalResponse. BuildMessageTreeCore walks the chain into a flat list of (exception,
 * short text) entries. ToGlobalResponse takes the code of the first entry and joins every entry's
 * text into the description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.Core.Rest.RemoteData
{
    public class ResponseException : Exception
    {
        public readonly int ErrorCode;
        public readonly string ErrorCodeText;

        /// <summary>
        /// Always throws, using the InputError code and its name.
        /// </summary>
        public static void ThrowInputError(string messageFormat, params object[] args)
        {
            throw new ResponseException((int)GlobalResultCode.InputError, GlobalResultCode.InputError.ToString(), messageFormat, args);
        }

        /// <summary>
        /// The message is formatted only when arguments are given, so a text containing braces
        /// passed without arguments is kept as is. For example, ("id {0}", 5) gives "id 5", while
        /// ("{x}") stays "{x}".
        /// </summary>
        public ResponseException(int errorCode, string errorCodeText, Exception innerException, string messageFormat, params object[] args) : base(args == null || args.Length == 0 ? messageFormat : string.Format(messageFormat, args), innerException)
        {
            this.ErrorCode = errorCode;
            this.ErrorCodeText = errorCodeText;
        }

        public ResponseException(string messageFormat, params object[] args) : this((int)GlobalResultCode.InternalError, GlobalResultCode.InternalError.ToString(), null, messageFormat, args)
        {
        }

        public ResponseException(Exception innerException, string messageFormat, params object[] args) : this((int)GlobalResultCode.InternalError, GlobalResultCode.InternalError.ToString(), innerException, messageFormat, args)
        {
        }

        public ResponseException(int errorCode, string errorCodeText, string messageFormat, params object[] args) : this(errorCode, errorCodeText, null, messageFormat, args)
        {
        }

        /// <summary>
        /// AggregateException adds a MultipleErrors entry with empty text, then recurses into each
        /// inner exception one level deeper. It returns early, so its InnerException, which is its
        /// first inner exception, is not visited twice. A ResponseException adds itself with a
        /// one-line message, and an OperationCanceledException (including derived ones) adds a
        /// Cancelled entry with empty text. Any other exception adds nothing, but its
        /// InnerException is still followed. So a plain exception wrapping a ResponseException
        /// yields that ResponseException as the first entry.
        /// </summary>
        private static void BuildMessageTreeCore(List<Tuple<ResponseException, string>> tree, int level, Exception exception)
        {
            if (exception is AggregateException)
            {
                tree.Add(
                    Tuple.Create<ResponseException, string>(
                        new ResponseException(
                            (int)GlobalResultCode.MultipleErrors, 
                            GlobalResultCode.MultipleErrors.ToString(),
                            messageFormat: null),
                        string.Empty));

                foreach (var innerEx in ((AggregateException)exception).InnerExceptions)
                {
                    BuildMessageTreeCore(tree, level + 1, innerEx);
                }

                return;
            }
            else if (exception is ResponseException)
            {
                StringBuilder text = new StringBuilder();

                ResponseException rex = exception as ResponseException;

                if (level > 0)
                {
                    text.Append(' ', 2 * level);
                    text.Append("- ");
                }

                text.Append("[");
                text.Append(rex.ErrorCodeText);
                text.Append(" (");
                text.Append(rex.ErrorCode);
                text.Append(")]");

                // Trims the message and replaces line breaks with "; ", for example "a\r\nb"
                // becomes "a; b". "\r\n" is replaced first so a Windows line break becomes one
                // separator, not two.
                string shortenedMessage = rex.Message?.Trim()?.Replace("\r\n", "; ")?.Replace("\r", "; ")?.Replace("\n", "; ");
                if (!string.IsNullOrEmpty(shortenedMessage))
                {
                    text.Append(" ");
                    text.Append(shortenedMessage);
                }

                tree.Add(Tuple.Create<ResponseException, string>(rex, shortenedMessage));
            }
            else if (exception is OperationCanceledException)
            {
                tree.Add(
                        Tuple.Create<ResponseException, string>(
                            new ResponseException(
                                (int)GlobalResultCode.Cancelled,
                                GlobalResultCode.Cancelled.ToString(),
                                messageFormat: null),
                            string.Empty));
            }

            // Reached for ResponseException, OperationCanceledException and unrecognized
            // exceptions, so wrapped causes are also collected.
            if (exception.InnerException != null)
            {
                BuildMessageTreeCore(tree, level + 1, exception.InnerException);
            }
        }

        /// <summary>
        /// A null argument throws. A chain with no recognized exception gives InternalError with
        /// "Internal error.". Otherwise the code comes from the first entry, and the description
        /// joins every entry's text with CRLF, where placeholder entries add empty lines. For
        /// example, an AggregateException of ResponseExceptions A and B gives the code
        /// MultipleErrors and the description "\r\nmsg A\r\nmsg B".
        /// </summary>
        public static GlobalResponse<TResp> ToGlobalResponse<TResp>(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("exception");
            }

            List<Tuple<ResponseException, string>> tree = new List<Tuple<ResponseException, string>>();

            BuildMessageTreeCore(tree, 0, ex);

            if(tree.Count == 0)
            {
                return new GlobalResponse<TResp>(new Result(GlobalResultCode.InternalError, "Internal error."));
            }
            else
            {
                var mainException = tree[0].Item1;

                string shortMessage = string.Join("\r\n", tree.Select(line => line.Item2));

                return new GlobalResponse<TResp>(new Result(mainException.ErrorCode, mainException.ErrorCodeText, shortMessage));
            }
        }
    }
}
