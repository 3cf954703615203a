/*
 * Turns exception chains into log text and into a result code with a message for responses, and
 * defines the server exception that carries a result code. Both helpers follow InnerException
 * links, unwrap an AggregateException that holds exactly one inner exception, and stop at a
 * cancellation.
 */
using System;
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.StructuredStorage.Shared;

namespace RALROVO.StructuredStorage.Engine
{
    public static class StructuredStorageExceptionHelper
    {
        /// <summary>
        /// Writes one line per server exception in the chain, prefixed with its code unless the
        /// message was derived from that code or the code is GeneralFailure. The first exception of
        /// any other type is written with its full ToString, which includes its inner exceptions,
        /// and ends the walk.
        /// </summary>
        public static string BuildLogMessage(Exception ex)
        {
            Exception curEx = ex;
            StringBuilder messages = new StringBuilder();
            while(curEx != null)
            {
                if (curEx.IsCanceledException())
                {
                    if (messages.Length > 0)
                        messages.AppendLine();
                    messages.Append("Cancelled.");
                    break;
                }

                // Only a single-inner AggregateException is unwrapped; one with several inner
                // exceptions goes to the full ToString branch.
                AggregateException aggEx = curEx as AggregateException;
                if (aggEx != null && aggEx.InnerExceptions.Count == 1)
                    curEx = aggEx.InnerExceptions[0];

                if (curEx is StructuredStorageServerException)
                {
                    StructuredStorageServerException ssEx = curEx as StructuredStorageServerException;
                    if (messages.Length > 0)
                        messages.AppendLine();
                    if (ssEx.ErrorCodeWasConvertedToMessage || ssEx.ErrorCode == StructuredStorageResultCode.GeneralFailure)
                        messages.Append(ssEx.Message);
                    else
                        messages.AppendFormat("{0}: {1}", ssEx.ErrorCode, ssEx.Message);
                }
                else
                {
                    messages.AppendLine();
                    messages.Append(curEx.ToString());
                    break; // this is unforseen exception -> write to log all inner messages
                }

                curEx = curEx.InnerException;
            }
            return messages.ToString();
        }

        /// <summary>
        /// Starts from UnforseenError and keeps the first code in the chain that is not
        /// GeneralFailure, joining the messages of server and core exceptions with spaces. E.g. a
        /// server exception "Save failed" with GeneralFailure wrapping a core exception "Disk full"
        /// with code X gives code X and "Save failed Disk full". Other exception types add no text,
        /// and a blank result becomes "Unexpected error". A null ex leaves UnforseenError and an
        /// empty message.
        /// </summary>
        public static void BuildResponseError(Exception ex, out StructuredStorageResultCode errorCode, out string errorMessage)
        {
            Exception curEx = ex;
            errorMessage = string.Empty;
            errorCode = StructuredStorageResultCode.UnforseenError;
            while (curEx != null)
            {
                // A cancellation sets OperationCancelled only if no code was taken earlier, then
                // appends "Cancelled." and stops.
                if (curEx.IsCanceledException())
                {
                    if (errorCode == StructuredStorageResultCode.UnforseenError)
                        errorCode = StructuredStorageResultCode.OperationCancelled;
                    errorMessage = string.Format("{0}{1}{2}", errorMessage, string.IsNullOrWhiteSpace(errorMessage) ? string.Empty : " ", "Cancelled.");
                    break;
                }

                AggregateException aggEx = curEx as AggregateException;
                if (aggEx != null && aggEx.InnerExceptions.Count == 1)
                    curEx = aggEx.InnerExceptions[0];

                if (curEx is StructuredStorageServerException)
                {
                    StructuredStorageServerException ssEx = curEx as StructuredStorageServerException;
                    if (errorCode == StructuredStorageResultCode.UnforseenError
                        && ssEx.ErrorCode != StructuredStorageResultCode.GeneralFailure)
                    {
                        errorCode = ssEx.ErrorCode;
                    }
                    errorMessage = string.Format("{0}{1}{2}", errorMessage, string.IsNullOrWhiteSpace(errorMessage) ? string.Empty : " ", ssEx.Message);
                }
                else if (curEx is StructuredStorageException)
                {
                    StructuredStorageException ssCoreEx = curEx as StructuredStorageException;
                    if (errorCode == StructuredStorageResultCode.UnforseenError
                        && ssCoreEx.StructuredStorageResult.StructuredStorageCode != StructuredStorageResultCode.GeneralFailure)
                    {
                        errorCode = ssCoreEx.StructuredStorageResult.StructuredStorageCode;
                    }
                    errorMessage = string.Format("{0}{1}{2}", errorMessage, string.IsNullOrWhiteSpace(errorMessage) ? string.Empty : " ", ssCoreEx.Message);
                }
                if (string.IsNullOrWhiteSpace(errorMessage))
                    errorMessage = "Unexpected error";

                curEx = curEx.InnerException;
            }
        }
    }

    public class StructuredStorageServerException : Exception
    {
        public readonly StructuredStorageResultCode ErrorCode;
        public readonly bool ErrorCodeWasConvertedToMessage;

        internal StructuredStorageServerException(string message) : this(null, StructuredStorageResultCode.UnforseenError, message: message) { }

        internal StructuredStorageServerException(StructuredStorageResultCode errorCode, string message = null) : this(null, errorCode, message) { }

        /// <summary>
        /// A blank message is replaced by the text for the code, and ErrorCodeWasConvertedToMessage
        /// records this so BuildLogMessage does not print the code twice.
        /// </summary>
        internal StructuredStorageServerException(Exception innerException, StructuredStorageResultCode errorCode, string message = null) : base(string.IsNullOrWhiteSpace(message) ? StructuredStorageResultCodeHelper.CodeToMessage(errorCode) : message, innerException)
        {
            this.ErrorCode = errorCode;
            this.ErrorCodeWasConvertedToMessage = string.IsNullOrWhiteSpace(message);
        }

        /// <summary>
        /// Prefixes the message with higher-level context and keeps the code and inner exception;
        /// e.g. "Open failed:" on "Lock 'A' not found" gives "Open failed: Lock 'A' not found". The
        /// new message is not blank, so its flag is false. A blank prefix returns this instance.
        /// </summary>
        internal StructuredStorageServerException Forward(string higherLevelMessage)
        {
            if (string.IsNullOrWhiteSpace(higherLevelMessage))
                return this;
            return new StructuredStorageServerException(this.InnerException, this.ErrorCode, string.Format("{0} {1}", higherLevelMessage, this.Message));
        }
    }
}
