/*
 * Defines the version 3 response envelope with its result, an exception type that carries a result
 * code, and collections that combine per-item results into one overall result. An item counts as a
 * success only when its result code equals the Ok code. A collection's BuildResponse derives the
 * overall code from these counts and wraps itself as the response data. The exception can flatten
 * nested and aggregate exceptions into a list of code-bearing entries, one indent level deeper per
 * nesting depth.
 */
using RALROVO.Core.Rest.Validation;
using RALROVO.Core2.Rest;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace RALROVO.Core2.Rest
{
    public class ResponseExceptionV3 : Exception
    {
        public readonly int ErrorCode;
        public readonly string ErrorCodeText;

        public static void ThrowInputError(string messageFormat, params object[] args)
        {
            // Formats the message from args and throws with the InputError code and its enum name
            // as the code text. For example, ("Bad id {0}", 7) gives "Bad id 7".
            throw new ResponseExceptionV3(((int)V3BaseResultCode.InputError), V3BaseResultCode.InputError.ToString(), messageFormat, args);
        }

        /// <summary>
        /// The message goes through string.Format only when arguments are given, so a message with
        /// literal braces and no args is kept as written.
        /// </summary>
        public ResponseExceptionV3(int errorCode, string errorCodeText, Exception innerException, string messageFormat, params object[] args)
            : base(((args == null) || (args.Length == 0)) ? messageFormat : string.Format(messageFormat, args), innerException)
        {
            ErrorCode = errorCode;
            ErrorCodeText = errorCodeText;
        }

        public ResponseExceptionV3(string messageFormat, params object[] args)
            : this((int)V3BaseResultCode.InternalError, V3BaseResultCode.InternalError.ToString(), null, messageFormat, args)
        {
        }

        public ResponseExceptionV3(Exception innerException, string messageFormat, params object[] args)
            : this((int)V3BaseResultCode.InternalError, V3BaseResultCode.InternalError.ToString(), innerException, messageFormat, args)
        {
        }

        public ResponseExceptionV3(int errorCode, string errorCodeText, string messageFormat, params object[] args)
            : this(errorCode, errorCodeText, null, messageFormat, args)
        {
        }

        /// <summary>
        /// Walks an exception and its inner exceptions depth first. It adds one entry per
        /// ResponseExceptionV3 and a synthetic entry for each aggregate or cancellation. Other
        /// exception types add no entry, but their inner exception is still followed.
        /// </summary>
        private static void BuildMessageTreeCore(System.Collections.Generic.List<Tuple<ResponseExceptionV3, string>> tree, int level, Exception exception)
        {
            // aggregate exception is processed just by its inner exceptions

            if (exception is AggregateException)
            {
                // An aggregate adds one MultipleErrors marker, then its inner exceptions one level
                // deeper, and returns, so its InnerException is not walked a second time.
                tree.Add(Tuple.Create(new ResponseExceptionV3((int)V3BaseResultCode.MultipleErrors, V3BaseResultCode.MultipleErrors.ToString(), (string)null), string.Empty));
                foreach (var ex in ((AggregateException)exception).InnerExceptions)
                    ResponseExceptionV3.BuildMessageTreeCore(tree, level + 1, ex);
                return;
            }
            else if (exception is ResponseExceptionV3)
            {
                StringBuilder sb = new StringBuilder();
                var respEx = exception as ResponseExceptionV3;
                if (level > 0)
                {
                    sb.Append(' ', (2 * level));
                    sb.Append("- ");
                }
                sb.Append("[");
                sb.Append(respEx.ErrorCodeText);
                sb.Append(" (");
                sb.Append(respEx.ErrorCode);
                sb.Append(")]");
                // Trims the message and turns line breaks into "; ". "\r\n" is replaced first so a
                // Windows line break becomes one separator; for example, "a\r\nb\nc" gives "a; b;
                // c".
                var msg = respEx.Message?.Trim()?.Replace("\r\n", "; ")?.Replace("\r", "; ")?.Replace("\n", "; ");
                if (!string.IsNullOrEmpty(msg))
                {
                    sb.Append(" ");
                    sb.Append(msg);
                }

                tree.Add(Tuple.Create(respEx, msg));
            }
            else if (exception is OperationCanceledException)
            {
                tree.Add(Tuple.Create(new ResponseExceptionV3((int)V3BaseResultCode.Timeout, V3BaseResultCode.Timeout.ToString(), (string)null), string.Empty));
            }

            // Each inner exception is placed one level deeper than its outer one.
            if (exception.InnerException != null)
            {
                BuildMessageTreeCore(tree, level + 1, exception.InnerException);
            }
        }
    }

    public sealed class ResponseV3<T> where T : BaseResponseDataV3, new()
    {
        /// <summary>
        /// A response built without arguments starts with an Ok result and no data.
        /// </summary>
        public ResponseV3()
        {
            Result = new ResultV3(V3BaseResultCode.Ok);
        }

        public ResultV3 Result { get; set; }
        public T Data { get; set; }
        
        public RequestResponseSegmentation Segmentation { get; set; } // if response data cannot be returned in one response

        /// <summary>
        /// Trace is left out of the JSON when it is null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public object Trace { get; set; }

        /// <summary>
        /// Unlike the parameterless constructor, these set Result only from the argument, which may
        /// be null.
        /// </summary>
        public ResponseV3(ResultV3 result)
        {
            Result = result;
        }

        public ResponseV3(ResultV3 result, T data)
            : this(result)
        {
            Data = data;
        }
    }


    public sealed class ResultV3
    {
        public int Code { get; set; }
        public int? SubCode { get; set; }
        public string Message { get; set; }

        public ResultV3[] InnerResults { get; set; }
        public string ResultSource { get; set; }

        public ResultV3()
        {
        }

        public ResultV3(int code, int? subCode, string message)
        {
            Code = code;
            SubCode = subCode;
            Message = message;
        }

        public ResultV3(int code, string message)
            : this(code, null, message)
        {
        }

        public ResultV3(V3BaseResultCode code)
            : this((int)code, null, string.Empty)
        {
        }

        public ResultV3(V3BaseResultCode code, string desc)
            : this((int)code, null, desc)
        {
        }

        public ResultV3(V3BaseResultCode code, int subCode, string desc)
            : this((int)code, subCode, desc)
        {
        }



        /// <summary>
        /// For example, Code 5, no SubCode and Message "x" give "5()x".
        /// </summary>
        public override string ToString()
        {
            return $"{Code}({SubCode}){Message}";
        }
    }

    public class BaseResponseDataV3
    {
    }

    public class ScalarResponseDataV3<T> : BaseResponseDataV3
    {
        public T Value { get; set; }
        public ScalarResponseDataV3()
        {
        }

        public ScalarResponseDataV3(T value)
        {
            Value = value;
        }
    }

    public abstract class BaseResponseDataCompletionV3 : BaseResponseDataV3
    {
        public abstract void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult)  where TRespDataV3 : BaseResponseDataCompletionV3, new();

        public int? Count { get; set; }
    }

    public class ResultCollection<TData> : BaseResponseDataV3
    {
        /// <summary>
        /// Serialized under the name "results". The setter is private, so only this class replaces
        /// the list.
        /// </summary>
        [JsonProperty(PropertyName = "results")]
        public System.Collections.Generic.List<ContextedResult<TData>> m_ContextedResults { get; private set; }
        public ResultCollection()
        {
            m_ContextedResults = new System.Collections.Generic.List<ContextedResult<TData>>();
        }
        /// <summary>
        /// Stores the identifier returned by the context rather than the context itself.
        /// </summary>
        public void AddItem(TData data, IItemContext context, ResultV3 result)
        {
            m_ContextedResults.Add(new ContextedResult<TData> { Context = context.GetIdentificator(), Data = data, Result = result});
        }
        /// <summary>
        /// Every item, successful or not, stays in the returned data.
        /// </summary>
        public ResponseV3<ResultCollection<TData>> BuildResponse()
        {
            return new ResponseV3<ResultCollection<TData>>(ResultCollectionHelper.CreateMainResult(m_ContextedResults), this);
        }
    }

    public class ResultCollection : BaseResponseDataV3
    {
        [JsonProperty(PropertyName = "results")]
        public System.Collections.Generic.List<ContextedResult> m_ContextedResults { get; private set; }
        public ResultCollection()
        {
            m_ContextedResults = new System.Collections.Generic.List<ContextedResult>();
        }
        public void AddItem(IItemContext context, ResultV3 result)
        {
            m_ContextedResults.Add(new ContextedResult { Context = context.GetIdentificator(), Result = result });
        }
        public ResponseV3<ResultCollection> BuildResponse()
        {
            // The overall result is computed before successful items are filtered out, so its
            // counts include them. Items with a null Result are kept, because their code is not
            // Ok.
            var resultCollection = ResultCollectionHelper.CreateMainResult(m_ContextedResults);

            //ESGB-336: We will write only non successful results in the result collection.
            m_ContextedResults = m_ContextedResults.Where(w => w.Result?.Code != (int) V3BaseResultCode.Ok).ToList();

            return new ResponseV3<ResultCollection>(resultCollection, this);
        }
    }

    static class ResultCollectionHelper
    {
        /// <summary>
        /// A null item or a null Result counts as a failure, and a null or empty list gives Ok with
        /// count 0. No failures gives Ok, failures mixed with successes give PartialErrors, and
        /// only failures give MultipleErrors. For example, 3 successes and 1 failure give
        /// "PartialErrors - 3 items succeeded. 1 items failed.".
        /// </summary>
        public static ResultV3 CreateMainResult<T>(System.Collections.Generic.List<T> contextedResults)
            where T: ContextedResult
        {
            int nSuccess = 0;
            int nFails = 0;

            if (contextedResults != null)
            {
                foreach (var m_ContextedResult in contextedResults)
                {
                    ContextedResult item = m_ContextedResult;
                    if (item != null && item.Result != null && item.Result.Code == (int)V3BaseResultCode.Ok)
                        ++nSuccess;
                    else
                        ++nFails;
                }
            }

            var retCode = nFails == 0 ?  V3BaseResultCode.Ok : (nSuccess > 0 ? V3BaseResultCode.PartialErrors : V3BaseResultCode.MultipleErrors);
            string msg = null;
            switch (retCode)
            {
            case V3BaseResultCode.Ok:            msg = msg = $"All items (count: {nSuccess}) succeeded."; break;
            case V3BaseResultCode.MultipleErrors: msg = $"All items (count: {nFails}) failed."; break;
            case V3BaseResultCode.PartialErrors: msg = $"{nSuccess} items succeeded. {nFails} items failed."; break;
            }

            return new ResultV3(retCode, $"{retCode} - {msg}");
        }
    }

    /// <summary>
    /// Adds the item's data next to its context identifier and result.
    /// </summary>
    public class ContextedResult<TData> : ContextedResult
    {
        public TData Data { get; set; }
    }

    public class ContextedResult
    {
        public object Context { get; set; }
        public ResultV3 Result { get; set; }
    }
}
