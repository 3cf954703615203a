namespace RALROVO.Core2.Rest.RemoteData
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Model Item Validation problem represents problem describing model item which fails specified validation.
    /// As model item is consider single property of the model instance. It could be property of atomic type,
    /// a property of temporal type or a property of composite type.
    /// </summary>
    public class ModelItemValidationProblem
    {
        #region Public fields

        /// <summary>
        /// A property of the model.
        /// </summary>
        public string Item;

        /// <summary>
        /// Kind of validation problem.
        /// </summary>
        public ValidationProblem Problem;

        /// <summary>
        /// A Human-readable description of a problem which a model item faces.
        /// </summary>
        public string Message;

        /// <summary>
        /// Logically lower limit of validated range of value of the model item.
        /// </summary>
        public string LoLimit;

        /// <summary>
        /// Logically upper limit of validated range of value of the model item.
        /// </summary>
        public string HiLimit;

        #endregion

        #region ToString / ToLog implementation & helpers 

        /// <summary>
        /// Method returns description of particular model item validation problem.
        /// </summary>
        /// <returns>Problem description.</returns>
        public string MessageOrProblem()
        {
            // With no Message set, a fixed text for the Problem kind is returned instead; a
            // Message that is set, even an empty one, always wins.
            if (null == Message)
            {
                // Problem kinds not listed here fall through and return the null Message, so
                // callers can get null back.
                switch (Problem)
                {
                    case ValidationProblem.Missing: return "Must not be missing.";
                    case ValidationProblem.Empty: return "Must not be empty.";

                    case ValidationProblem.TooShort: return "It is too short.";
                    case ValidationProblem.TooLong: return "It is too long.";

                    case ValidationProblem.TooLow: return "It is too low.";
                    case ValidationProblem.TooHigh: return "It is too high.";

                    case ValidationProblem.UnallowedChars: return "Must not contains unallowed characters.";

                    case ValidationProblem.UnknownEnum: return "Unknown enum value.";

                    case ValidationProblem.BadFormat: return "Bad format.";
                }
            }

            return Message;
        }

        /// <summary>
        /// Method returns string representation of the particular validation problem for a response message purpose.
        /// </summary>
        /// <returns>Validation problem as a text.</returns>
        public string ToResponseMessage()
        {
            // Uses the same Message-or-default rule as above, so the response text is never just
            // "Item 'x' - " while Problem is a listed kind.
            var messageOrProblem = MessageOrProblem();

            // Example: Item "Name", Problem Empty, no Message gives "Item 'Name' - Must not be
            // empty.".
            return $"Item '{Item}' - {messageOrProblem}";
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // ToString gives the log form, which shows the enum name and limits, not the
            // client-facing text.
            return ToLogMessage();
        }

        /// <summary>
        /// Method returns string representation of the particular validation problem for a logging purpose.
        /// </summary>
        /// <returns>Validation problem as a text.</returns>
        public string ToLogMessage()
        {
            var result = new StringBuilder();

            result.Append("Item '");
            result.Append(Item);
            result.Append("' - ");
            // The enum name is written here, not the default text from MessageOrProblem.
            result.Append(Problem);

            // The bracket block is only opened when at least one part will be written, so the trim
            // below always has a trailing ", " to remove.
            if (!string.IsNullOrEmpty(Message) || !string.IsNullOrEmpty(LoLimit) || !string.IsNullOrEmpty(HiLimit))
            {
                result.Append(" (");

                if (!string.IsNullOrEmpty(Message))
                {
                    result.Append("Message: '");
                    result.Append(Message);
                    result.Append("', ");
                }
                if (!string.IsNullOrEmpty(LoLimit))
                {
                    result.Append("LoLimit: ");
                    result.Append(LoLimit);
                    result.Append(", ");
                }
                if (!string.IsNullOrEmpty(HiLimit))
                {
                    result.Append("HiLimit: ");
                    result.Append(HiLimit);
                    result.Append(", ");
                }

                // Each appended part ends with ", ", so dropping two characters leaves a clean
                // list. Example: only LoLimit "1" gives "Item 'A' - TooLow (LoLimit: 1).".
                result.Length -= 2; // Remove last 2 chars - ", ".
                result.Append(")");
            }

            result.Append(".");

            return result.ToString();
        }

        /// <summary>
        /// Method returns string representation of a collection of validation problems for a logging purpose.
        /// </summary>
        /// <param name="problems">Validation problems to be converted to the text.</param>
        /// <returns>If problems are not empty then set of problems presented in human readable format with new line separator else empty string.</returns>
        public static string ToLog(IEnumerable<ModelItemValidationProblem> problems)
        {
            // A null collection is treated like an empty one.
            if (null == problems)
            {
                return string.Empty;
            }

            var problemString = new StringBuilder();
            bool isFirstProblem = true;

            foreach (var problem in problems)
            {
                // A single leading line break is written before the first problem so the list
                // starts on its own line when embedded in a longer log message.
                if (isFirstProblem)
                {
                    problemString.AppendLine();
                    isFirstProblem = false;
                }

                problemString.AppendLine(problem.ToLogMessage());
            }

            // With no problems the builder stays empty, so the result is the empty string;
            // otherwise every problem, including the last, ends with a line break.
            string result = problemString.ToString();

            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            return string.Empty;
        }

        #endregion
        /// <summary>
        /// The hash uses Item, Problem and Message only; the limits are left out. A null Item or
        /// Message counts as 1.
        /// </summary>
        public override int GetHashCode()
        {
            return RALROVO.Core.Collections.HashUtils.CombineHashCodes(Item?.GetHashCode() ?? 1, Problem.GetHashCode(), Message?.GetHashCode() ?? 1);
        }
    }

    /// <summary>
    /// Restriction of V3 API to define common result codes and common response.
    /// It uses the same result model and includes the same inner result inside a success response as in an error response.
    /// It allows client to always parse the same attributes of a JSON object and takes the same actions.
    /// </summary>
    public sealed class ResultV3
    {
        /// <summary>
        /// Main result integer code.
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// Main result string code (for debug purpose).
        /// </summary>
        public string CodeTxt { get; set; }
        /// <summary>
        /// Main result integer sub-code.
        /// </summary>
        public int? SubCode { get; set; }
        /// <summary>
        /// Result description.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Collection of result item based problems (with own results).
        /// </summary>
        public ModelItemValidationProblem[] ValidationProblems { get; set; }
        /// <summary>
        /// Collection of results from multiple executors processing a work item (used in Result controller).
        /// </summary>
        public List<ResultV3> InnerResults { get; set; }
        /// <summary>
        /// Contents of a dump compatible with InnerResults (used in Result controller).
        /// </summary>
        public string InnerResultContext { get; set; }
        /// <summary>
        /// Name of an executor which produced the Result object / or not set, if produced generically (used in Result controller).
        /// </summary>
        public string ResultSource { get; set; }

        /// <summary>
        /// Parameterless constructor kept for serializers that need to create an empty instance.
        /// </summary>
        public ResultV3() { }

        /// <summary>
        /// Basic ctor.
        /// </summary>
        public ResultV3(int code, int? subCode, string message)
        {
            Code = code;
            SubCode = subCode;
            Message = message;
        }

        /// <summary>
        /// Basic ctor with the CodeTxt included.
        /// </summary>
        public ResultV3(string codeTxt, int code, int? subCode, string message)
        {
            CodeTxt = codeTxt;
            Code = code;
            SubCode = subCode;
            Message = message;
        }

        /// <summary>
        /// Reduced ctor.
        /// </summary>
        public ResultV3(int code, string message)
            : this(code, null, message)
        { }

        /// <summary>
        /// Reduced ctor with the CodeTxt included.
        /// </summary>
        /// <param name="codeTxt"></param>
        /// <param name="code"></param>
        /// <param name="message"></param>
        public ResultV3(string codeTxt, int code, string message)
            : this(codeTxt, code, null, message)
        { }

        /// <summary>
        /// Ctor which uses existing enumeration to produce the Result values.
        /// </summary>
        public ResultV3(V3BaseResultCode code)
            : this(code.ToString(), (int)code, null, String.Empty)
        { }

        /// <summary>
        /// Ctor which uses existing enumeration to produce the Result values.
        /// </summary>
        /// <param name="code">The result code object</param>
        /// <param name="desc">Description of a result (might be changed).</param>
        public ResultV3(V3BaseResultCode code, string desc)
            : this(code.ToString(), (int)code, null, desc)
        { }

        /// <summary>
        /// Ctor which uses existing enumeration to produce the Result values.
        /// </summary>
        /// <param name="code">The result code object</param>
        /// <param name="subCode">Value of a result detail (depends on a context).</param>
        /// <param name="desc">Description of a result (might be changed).</param>
        public ResultV3(V3BaseResultCode code, int subCode, string desc)
            : this(code.ToString(), (int)code, subCode, desc)
        { }

        public override string ToString()
        {
            // Example: Code 0, CodeTxt "Ok", SubCode null, Message "done" gives "0[Ok]()done"; a
            // null CodeTxt drops the brackets.
            return string.Format("{0}{1}({2}){3}", Code, CodeTxt == null ? "" : string.Format("[{0}]", CodeTxt), SubCode, Message);
        }

        /// <summary>
        /// Both of these always return null.
        /// </summary>
        public string GetAlias()
        {
            return null;
        }

        public ReadOnlyDictionary<string, int> GetDefinition()
        {
            return null;
        }
    }

    /// <summary>
    /// Common base type for the "Data" part of V3 responses; it has no members of its own.
    /// </summary>
    public class BaseResponseDataV3
    {

    }

    /// <summary>
    /// Wraps a single value so it can be sent as response data.
    /// </summary>
    public class ScalarResponseDataV3<T> : BaseResponseDataV3
    {
        public T Value { get; set; }

        // Default constructor required for vewer instantiation (clients side).
        public ScalarResponseDataV3()
        { }

        public ScalarResponseDataV3(T value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Restriction of V3 API to define common set of response "Data" property (inner of result).
    /// It ensures that each V3 API method returns enough filled part of "Data" property to complete.
    /// Without this the client code would need to run on other V3 methods (mainly extended results) to complete each task.
    /// </summary>
    public abstract class BaseResponseDataCompletionV3 : BaseResponseDataV3
    {
        public int? Count { get; set; }

        /// <summary>
        /// Derived types merge a partial result of the same family into themselves.
        /// </summary>
        public abstract void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult) where TRespDataV3 : BaseResponseDataCompletionV3, new();
    }

    public class ResponseDataSpecification
    {
        public string DataVersion { get; set; }
        public string Documentation { get; set; }
    }
}
