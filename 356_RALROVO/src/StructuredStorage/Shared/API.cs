/*
 * Wraps the outcome of structured-storage API calls in a result object that holds either data or
 * an error with its code, text, source and message, and turns failed results into
 * StructuredStorageException. Remote results enter through the GlobalResponse constructor, and
 * client-side failures use the other constructors with the source the caller picks. TransformTo
 * and ConvertError move a result to another data type while keeping its error. DataOrThrow and
 * ThrowIfNotOK end a call chain by throwing on failure. GetContextInfo flattens an operation or
 * transaction context into the lock, transaction, project and cancellation values that requests
 * need.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Persistence.Fingerprint;
using RALROVO.Core.Rest;
using RALROVO.Core.Rest.RemoteData;



namespace RALROVO.StructuredStorage.Shared
{
    #region StructuredStorageMethodClientResult

    public class StructuredStorageMethodClientResult<TResp>
    {
        public readonly StructuredStorageResult Result;
        public readonly TResp Data;
        /// <summary>
        /// Success means numeric code 0, whatever the Source or the enum code is.
        /// </summary>
        public bool IsOK => Result != null && Result.Code == 0;

        public StructuredStorageMethodClientResult(GlobalResponse<TResp> remoteResult)
        {
            // The server's numeric code is cast straight to the enum, so server codes and
            // StructuredStorageResultCode values share one numbering; the server's Desc becomes
            // ErrorMessage.
            Result = new StructuredStorageResult(remoteResult.Result.Code, remoteResult.Result.CodeTxt, StructuredStorageResultSource.Server, (StructuredStorageResultCode)remoteResult.Result.Code, remoteResult.Result.Desc);
            Data = remoteResult.Data;
        }
        public StructuredStorageMethodClientResult(TResp data)
        {
            // Success shortcut: code 0, CodeText taken from the OK enum name, and no message.
            Result = new StructuredStorageResult(0, StructuredStorageResultCode.OK.ToString(), StructuredStorageResultSource.Server, StructuredStorageResultCode.OK, null);
            Data = data;
        }
        public StructuredStorageMethodClientResult(StructuredStorageResultSource resultSource, int resultCode, string errorMessage)
        {
            // Failures built from a raw integer set the enum code to None, so ConvertError and
            // TransformTo later carry the integer rather than an enum value.
            Result = new StructuredStorageResult(resultCode, StructuredStorageResultCode.None.ToString(), resultSource, StructuredStorageResultCode.None, errorMessage);
            Data = default(TResp);
        }
        public StructuredStorageMethodClientResult(StructuredStorageResultSource resultSource, int resultCode, string resultCodeText, string errorMessage)
        {
            Result = new StructuredStorageResult(resultCode, resultCodeText, resultSource, StructuredStorageResultCode.None, errorMessage);
            Data = default(TResp);
        }
        public StructuredStorageMethodClientResult(StructuredStorageResultSource resultSource, int resultCode, string resultCodeText, string errorMessage, TResp data)
        {
            Result = new StructuredStorageResult(resultCode, resultCodeText, resultSource, StructuredStorageResultCode.None, errorMessage);
            Data = data;
        }
        public StructuredStorageMethodClientResult(StructuredStorageResultSource resultSource, StructuredStorageResultCode structuredStorageResultCode, string errorMessage)
        {
            // Enum-based failure: Code is the enum's integer and CodeText is its name, so
            // InternalError gives CodeText "InternalError".
            Result = new StructuredStorageResult((int)structuredStorageResultCode, structuredStorageResultCode.ToString(), resultSource, structuredStorageResultCode, errorMessage);
            Data = default(TResp);
        }


        /// <summary>
        /// Moves an error to another data type and leaves Data at its default. Server results are
        /// rebuilt from the enum, so Code becomes (int)StructuredStorageCode. Other sources keep
        /// the raw Code, but CodeText becomes "None".
        /// </summary>
        public StructuredStorageMethodClientResult<TResp2> ConvertError<TResp2>()
        {
            if (Result.Source == StructuredStorageResultSource.Server)
                return new StructuredStorageMethodClientResult<TResp2>(Result.Source, Result.StructuredStorageCode, Result.ErrorMessage);
            else
                return new StructuredStorageMethodClientResult<TResp2>(Result.Source, Result.Code, Result.ErrorMessage);
        }

        public override string ToString() { return Result.ToString(); }

        public TResp DataOrThrow(string contextMessage = null)
        {
            // Data is returned only after the check passes, so callers never receive the default
            // Data of a failed result.
            ThrowIfNotOK(contextMessage);
            return Data;
        }

        public void ThrowIfNotOK(string contextMessage = null)
        {
            if (!IsOK)
            {
                var exc = new StructuredStorageException(Result);
                if (string.IsNullOrEmpty(contextMessage))
                    throw exc;
                else
                    throw new StructuredStorageException(exc, contextMessage);
            }
        }
        /// <summary>
        /// Lets the caller map a failure to its own exception type: the factory receives a
        /// StructuredStorageException built from Result, and whatever it returns is thrown.
        /// </summary>
        public void ThrowIfNotOK(Func<StructuredStorageException, Exception> createCustomExceptionWithInnerStructuredStorageException)
        {
            if (!IsOK && createCustomExceptionWithInnerStructuredStorageException != null)
            {
                var exc = new StructuredStorageException(Result);
                throw createCustomExceptionWithInnerStructuredStorageException(exc);
            }
        }

        public StructuredStorageMethodClientResult<TTransformedResp> TransformTo<TTransformedResp>(Func<TResp, TTransformedResp> transform)
        {
            // On success the transform runs on Data, and the code and message are rewrapped in a
            // GlobalResponse so the server-result constructor builds the new result. On failure
            // the transform is never called. A None enum code copies the integer code and text as
            // they are; any other enum code rebuilds the result from the enum.
            if (IsOK)
                return new StructuredStorageMethodClientResult<TTransformedResp>(new GlobalResponse<TTransformedResp>(new Result(Result.Code, Result.ErrorMessage), transform(Data)));
            else if (Result.StructuredStorageCode == StructuredStorageResultCode.None)
                return new StructuredStorageMethodClientResult<TTransformedResp>(Result.Source, Result.Code, Result.CodeText, Result.ErrorMessage);
            else
                return new StructuredStorageMethodClientResult<TTransformedResp>(Result.Source, Result.StructuredStorageCode, Result.ErrorMessage);
        }
    }
    #endregion

    #region StructuredStorageResult
    /// <summary>
    /// Immutable error description shared by results and exceptions. Code is the raw integer and
    /// StructuredStorageCode is the enum view, and the two can differ: results built from raw codes
    /// carry None as the enum.
    /// </summary>
    public class StructuredStorageResult
    {
        public readonly int Code;
        public readonly string CodeText;
        public readonly StructuredStorageResultSource Source;
        public readonly StructuredStorageResultCode StructuredStorageCode;
        public readonly string ErrorMessage;
        public StructuredStorageResult(int resultCode, string resultCodeText, StructuredStorageResultSource resultSource, StructuredStorageResultCode structuredStorageResultCode, string errorMessage)
        {
            Code = resultCode; CodeText = resultCodeText; Source = resultSource; StructuredStorageCode = structuredStorageResultCode; ErrorMessage = errorMessage;
        }
        public override string ToString()
        {
            if (Code == 0)
                return "OK";
            // Example: Source Client with Code 7 prints "Result: Error-7 (Source: Client, Message:
            // ...)"; a server result prints the enum name instead of the number.
            string resCodeTxt = (Source == StructuredStorageResultSource.Server) ? StructuredStorageCode.ToString() : $"Error-{Code}";
            return $"Result: {resCodeTxt} (Source: {Source}, Message: {ErrorMessage})";
        }
        public StructuredStorageResult Clone(string contextMessage)
        {
            // The context is joined to the message with ". " unless it already ends with that, so
            // "Load failed" and "timeout" give "Load failed. timeout".
            var completeMessage = string.IsNullOrEmpty(contextMessage) ?
                        ErrorMessage :
                        $"{contextMessage}{(contextMessage.EndsWith(". ") ? string.Empty : ". ")}{ErrorMessage}";
            return new StructuredStorageResult(Code, CodeText, Source, StructuredStorageCode, completeMessage);
        }
    }
    #endregion

    #region Exception

    public class StructuredStorageException : Exception
    {
        public readonly StructuredStorageResult StructuredStorageResult;

        /// <summary>
        /// The exception message is the result's ToString text, and the result itself is kept so
        /// catchers can read its code and source.
        /// </summary>
        public StructuredStorageException(StructuredStorageResult result) : base(result.ToString())
        {
            StructuredStorageResult = result;
        }
        /// <summary>
        /// Formats only when arguments are given, so a message containing braces and passed with no
        /// arguments is used verbatim and does not fail in string.Format. Exceptions made this way
        /// carry a client-sourced InternalError result whose message is the final Message.
        /// </summary>
        public StructuredStorageException(Exception innerException, string messageFormat, params object[] args) : base((args == null || args.Length == 0) ?
                                    messageFormat : string.Format(messageFormat, args), innerException)
        {
            var resCode = StructuredStorageResultCode.InternalError;
            StructuredStorageResult = new StructuredStorageResult((int)resCode, resCode.ToString(), StructuredStorageResultSource.Client, resCode, Message);
        }

        /// <summary>
        /// Passes an empty argument array so the message is never treated as a format string.
        /// </summary>
        public StructuredStorageException(Exception innerException, string message) : this(innerException, message, new object[] { }) { }
        public StructuredStorageException(string messageFormat, params object[] args) : this(null, messageFormat, args) { }


        public static void ThrowOnStructuredStorageFailedResult<T>(StructuredStorageMethodClientResult<T> result)
        {
            // Successful results pass through; a failed one is thrown through ThrowResult.
            if (!result.IsOK)
            {
                ThrowResult(string.Empty, result);
            }
        }
        static void ThrowResult<T>(string ctxError, StructuredStorageMethodClientResult<T> result)
        {
            StructuredStorageResult res = result.Result;
            if (!string.IsNullOrEmpty(ctxError))
                res = new StructuredStorageResult(res.Code, res.CodeText, res.Source, res.StructuredStorageCode, ctxError + res.ErrorMessage);
            throw new StructuredStorageException(result.Result);
        }
    }
    #endregion

    #region SSContextInfo

    /// <summary>
    /// Plain holder of the request-scoped values that API methods need; TransactionId is null for
    /// an operation context.
    /// </summary>
    class SSContextInfo
    {
        public readonly string LockId;
        public readonly string TransactionId;
        public readonly Guid? ProjectId;
        public readonly CancellationToken CancellationToken;
        internal SSContextInfo(string lockId, string transactionId, Guid? projectId, CancellationToken cancellationToken)
        {
            LockId = lockId; TransactionId = transactionId; ProjectId = projectId; CancellationToken = cancellationToken;
        }
    }
    static class ISSContextExtension
    {
        internal static SSContextInfo GetContextInfo(this ISSContext context)
        {
            if (context == null)
                throw new StructuredStorageException("ISSContext cannot be null.");

            // The ISSOperation test comes first, so an object that implements both interfaces is
            // treated as an operation with no transaction id. A transaction takes its lock,
            // project and cancellation token from its owning Operation. Any other context type is
            // rejected.
            if (context is ISSOperation)
                return new SSContextInfo((context as ISSOperation).LockId, null, (context as ISSOperation).ProjectId, (context as ISSOperation).CancellationToken);
            else if (context is ISSTransaction)
                return new SSContextInfo((context as ISSTransaction).Operation.LockId, (context as ISSTransaction).TransactionId, (context as ISSTransaction).Operation.ProjectId, (context as ISSTransaction).Operation.CancellationToken);
            else
                throw new StructuredStorageException("Unsupported ISSContext type '{0}'.", context.GetType().Name);
        }
    }

    #endregion
}
