/*
 * Walks an exception's InnerException chain and turns it into either multi-line log text or a
 * single result code plus message. Both walks stop at the first cancellation, which becomes the
 * text Cancelled. An AggregateException is unwrapped only when it holds exactly one inner
 * exception. Server exceptions contribute their message, and in the log form the code is prefixed
 * unless the message was already derived from that code.
 */
using RALROVO.Core.Extensions;
using System;
using RALROVO.StructuredStorage.Shared;
using RALROVO.Core.Logging;

namespace RALROVO.StructuredStorage.Engine
{
    public static class StructuredStorageExceptionHelper
    {
        public static string BuildLogMessage(Exception ex)
        {
            var currEx = ex;
            var logMessage = new System.Text.StringBuilder();

            while (currEx != null)
            {
                if (currEx.IsCanceledException())
                {
                    if (logMessage.Length > 0)
                        logMessage.AppendLine();
                    logMessage.Append("Cancelled.");
                    break;
                }
                else if (currEx is AggregateException ae)
                {
                    // An aggregate with zero or several inner exceptions is not unwrapped; in
                    // BuildLogMessage it then reaches the else branch below and is written out in
                    // full.
                    if (ae.InnerExceptions.Count == 1)
                        currEx = ae.InnerExceptions[0];
                }

                if (currEx is StructuredStorageServerException sse)
                {
                    if (logMessage.Length > 0)
                        logMessage.AppendLine();
                    if (sse.ErrorCodeWasConvertedToMessage || sse.ErrorCode == StructuredStorageResultCode.UnexpectedException)
                        logMessage.Append(sse.Message);
                    else
                        logMessage.AppendFormat("{0}: {1}", sse.ErrorCode, sse.Message);
                }
                else
                {
                    // Any other exception type ends the walk with its full ToString text;
                    // AppendLine runs even when the builder is empty, so that text starts on a new
                    // line.
                    logMessage.AppendLine();
                    logMessage.Append(currEx.ToString());
                    break;
                }

                currEx = currEx.InnerException;
            }

            return logMessage.ToString();
        }

        public static void BuildResponseError(Exception ex, out StructuredStorageResultCode errorCode, out string errorMessage)
        {
            var currEx = ex;
            errorMessage = string.Empty;
            // Error acts as the not-yet-set marker: only the first exception whose code is not
            // UnexpectedException replaces it, so the outermost specific code wins, while messages
            // from every level are joined with spaces.
            errorCode = StructuredStorageResultCode.Error;

            while (currEx != null)
            {
                if (currEx.IsCanceledException())
                {
                    // A code already taken from an outer exception is kept; cancellation sets
                    // Cancelled only when nothing more specific has been found.
                    if (errorCode == StructuredStorageResultCode.Error)
                        errorCode = StructuredStorageResultCode.Cancelled;

                    errorMessage = $"{errorMessage}{(string.IsNullOrWhiteSpace(errorMessage) ? string.Empty : " ")}Cancelled.";
                    break;
                }
                else if (currEx is AggregateException ae)
                {
                    if (ae.InnerExceptions.Count == 1)
                        currEx = ae.InnerExceptions[0];
                }

                if (currEx is StructuredStorageServerException sse)
                {
                    if (errorCode == StructuredStorageResultCode.Error && sse.ErrorCode != StructuredStorageResultCode.UnexpectedException)
                        errorCode = sse.ErrorCode;

                    errorMessage = $"{errorMessage}{(string.IsNullOrWhiteSpace(errorMessage) ? string.Empty : " ")}{sse.Message}";
                }
                else if (currEx is StructuredStorageException sseClient)
                {
                    if (errorCode == StructuredStorageResultCode.Error && sseClient.StructuredStorageResult.StructuredStorageCode != StructuredStorageResultCode.UnexpectedException)
                        errorCode = sseClient.StructuredStorageResult.StructuredStorageCode;

                    errorMessage = $"{errorMessage}{(string.IsNullOrWhiteSpace(errorMessage) ? string.Empty : " ")}{sseClient.Message}";
                }

                // Guarantees a non-empty message when this level is neither a server nor a client
                // structured storage exception; a later level then appends after this placeholder,
                // as in Unexpected error plus a space and its message.
                if (string.IsNullOrWhiteSpace(errorMessage))
                    errorMessage = "Unexpected error";
                currEx = currEx.InnerException;
            }
        }
    }
}
