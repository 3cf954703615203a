/*
 * Wraps the outcome of structured-storage client calls and the schema and delete objects that use
 * it. StructuredStorageMethodClientResult pairs a StructuredStorageResult (numeric code, code
 * text, source, enum code, message) with the payload, and StructuredStorageException carries that
 * same result when a caller turns a failure into a throw. SSColumn validates a column definition
 * and converts values between CLR objects and invariant strings. SSColumns indexes columns by
 * position and case-insensitive name. SSDeleter and SSDeleterFiltered turn a table, an optional
 * filter and an operation or transaction context into a delete request sent through the table's
 * client facade.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Fingerprint;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace RALROVO.StructuredStorage.Shared
{
    /// <summary>
    /// Result class for all client methods.
    /// ThrowIfNotOK method should be applied for all client operations when explicit fail handling is expected.
    /// </summary>
    public class StructuredStorageMethodClientResult<TResp>
    {
        /// <summary>
        /// Status of the call; IsOK and every conversion below read it, so it is set by every
        /// constructor.
        /// </summary>
        public readonly StructuredStorageResult Result;
        /// <summary>
        /// Payload; holds default(TResp) for the error-only constructors.
        /// </summary>
        public readonly TResp Data;
        public bool IsOK
        {
            // Success means a non-null result with numeric code 0, whatever the source or enum
            // code says.
            get { return this.Result != null && this.Result.Code == 0; }
        }

        public StructuredStorageMethodClientResult(GlobalResponse<TResp> remoteResult)
        {
            // Copies the server's numeric code and also casts it straight to the enum, so a server
            // code of 0 becomes StructuredStorageResultCode's 0 value and IsOK is true.
            this.Result = new StructuredStorageResult(remoteResult.Result.Code, remoteResult.Result.CodeTxt,
                StructuredStorageResultSource.Server, (StructuredStorageResultCode) remoteResult.Result.Code, remoteResult.Result.Desc);
            this.Data = remoteResult.Data;
        }

        public StructuredStorageMethodClientResult(TResp data)
        {
            // Wraps locally available data as a successful server result: code 0 with the OK enum
            // name as its text.
            this.Result = new StructuredStorageResult(0, StructuredStorageResultCode.OK.ToString(),
                StructuredStorageResultSource.Server, StructuredStorageResultCode.OK, null);
            this.Data = data;
        }

        public StructuredStorageMethodClientResult(StructuredStorageResultSource resultSource, int resultCode, string errorMessage)
        {
            // Error built from a raw numeric code only: the enum code is None and the code text is
            // the literal "None".
            this.Result = new StructuredStorageResult(resultCode, "None", resultSource, StructuredStorageResultCode.None, errorMessage);
            this.Data = default(TResp);
        }

        public StructuredStorageMethodClientResult(StructuredStorageResultSource resultSource, int resultCode, string resultCodeText, string errorMessage)
        {
            // Same as the previous constructor but keeps the caller's code text.
            this.Result = new StructuredStorageResult(resultCode, resultCodeText, resultSource, StructuredStorageResultCode.None, errorMessage);
            this.Data = default(TResp);
        }
        
        public StructuredStorageMethodClientResult(StructuredStorageResultSource resultSource, int resultCode, string resultCodeText, string errorMessage, TResp data)
        {
            // Error that still carries a payload, for callers that want partial data next to the
            // failure.
            this.Result = new StructuredStorageResult(resultCode, resultCodeText, resultSource, StructuredStorageResultCode.None, errorMessage);
            this.Data = data;
        }

        public StructuredStorageMethodClientResult(StructuredStorageResultSource resultSource, StructuredStorageResultCode structuredStorageResultCode, string errorMessage)
        {
            // The numeric code, code text and enum code all come from the single enum value, so
            // all three stay consistent.
            this.Result = new StructuredStorageResult((int)structuredStorageResultCode, structuredStorageResultCode.ToString(), resultSource, structuredStorageResultCode, errorMessage);
            this.Data = default(TResp);
        }

        /// <summary>
        /// Re-types a result to another payload type while keeping its failure details; the payload
        /// is dropped.
        /// </summary>
        public StructuredStorageMethodClientResult<TResp2> ConvertError<TResp2>()
        {
            // Server results keep their enum code; other sources keep only the raw numeric code,
            // and their code text becomes "None".
            if (this.Result.Source == StructuredStorageResultSource.Server)
            {
                // For Server error use StructuredStorageResultCode for keep correct enum.
                return new StructuredStorageMethodClientResult<TResp2>(this.Result.Source, this.Result.StructuredStorageCode, this.Result.ErrorMessage);
            }

            return new StructuredStorageMethodClientResult<TResp2>(this.Result.Source, this.Result.Code, this.Result.ErrorMessage);
        }

        public override string ToString()
        {
            return this.Result.ToString();
        }
               
        /// <summary>
        /// Throws when the result is not OK. Without a context message the exception carries this
        /// result directly; with one, that exception becomes the inner exception of a new
        /// client-side InternalError whose message is the context text.
        /// </summary>
        public void ThrowIfNotOK(string contextMessage = null)
        {
            if (!this.IsOK)
            {
                StructuredStorageException exp = new StructuredStorageException(this.Result);
                if (String.IsNullOrEmpty(contextMessage))
                {
                    throw exp;
                }
                throw new StructuredStorageException(exp, contextMessage);
            }
        }

        /// <summary>
        /// Lets the caller choose the exception type, receiving the StructuredStorageException to
        /// use as its inner exception. When the factory is null, nothing is thrown even for a
        /// failed result.
        /// </summary>
        public void ThrowIfNotOK(Func<StructuredStorageException, Exception> createCustomExceptionWithInnerStructuredStorageException)
        {
            if (!this.IsOK && createCustomExceptionWithInnerStructuredStorageException != null)
            {
                StructuredStorageException exp = new StructuredStorageException(this.Result);
                throw createCustomExceptionWithInnerStructuredStorageException(exp);
            }
        }
        
        /// <summary>
        /// Maps the payload of a successful result through transform; the transform runs only when
        /// IsOK, so it may assume Data is valid.
        /// </summary>
        public StructuredStorageMethodClientResult<TTransformedResp> TransformTo<TTransformedResp>(Func<TResp, TTransformedResp> transform)
        {
            if (this.IsOK)
            {
                // Rebuilds through the GlobalResponse constructor, which keeps code 0 and sets the
                // source to Server.
                return new StructuredStorageMethodClientResult<TTransformedResp>(new GlobalResponse<TTransformedResp>(new Result(this.Result.Code, this.Result.ErrorMessage), transform(this.Data)));
            }
            // Failures with enum code None go through the raw-code constructor so the original
            // numeric code and code text survive.
            if (this.Result.StructuredStorageCode == StructuredStorageResultCode.None)
            {
                return new StructuredStorageMethodClientResult<TTransformedResp>(this.Result.Source, this.Result.Code, this.Result.CodeText, this.Result.ErrorMessage);
            }
            // Failures with a known enum code are rebuilt from it, which also regenerates code and
            // text from the enum.
            return new StructuredStorageMethodClientResult<TTransformedResp>(this.Result.Source, this.Result.StructuredStorageCode, this.Result.ErrorMessage);
        }
    }

    /// <summary>
    /// Result class for StructuredStorage operation from ClienAPI.
    /// </summary>
    public class StructuredStorageResult
    {
        /// <summary>
        /// Raw numeric code; 0 means success for IsOK and ToString.
        /// </summary>
        public readonly int Code;
        public readonly string CodeText;
        public readonly StructuredStorageResultSource Source;
        /// <summary>
        /// Enum form of the code; None when only a raw number is known.
        /// </summary>
        public readonly StructuredStorageResultCode StructuredStorageCode;
        public readonly string ErrorMessage;

        public StructuredStorageResult(int resultCode, string resultCodeText, StructuredStorageResultSource resultSource, StructuredStorageResultCode structuredStorageResultCode, string errorMessage)
        {
            this.Code = resultCode;
            this.CodeText = resultCodeText;
            this.Source = resultSource;
            this.StructuredStorageCode = structuredStorageResultCode;
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Builds a short text for logs and exception messages.
        /// </summary>
        public override string ToString()
        {
            // Code 0 prints "OK" even if a message is present.
            if (Code == 0)
            {
                return "OK";
            }
            // Server results print the enum name, others print the number, e.g. a client result
            // with code 5 prints "Result: Error-5 (Source: Client, Message: ...)".
            string resultCode = Source == StructuredStorageResultSource.Server ? StructuredStorageCode.ToString() : string.Format("Error-{0}", Code);
            return string.Format("Result: {0} (Source: {1}, Message: {2})", resultCode, Source, ErrorMessage);
        }

        /// <summary>
        /// Returns a copy with a context prefix on the message, e.g. "Saving" and "Timeout" give
        /// "Saving. Timeout", while "Saving. " is joined without adding a second separator.
        /// </summary>
        public StructuredStorageResult Clone(string contextMessage)
        {
            string message = String.IsNullOrEmpty(contextMessage) ? ErrorMessage : string.Format("{0}{1}{2}", contextMessage, contextMessage.EndsWith(". ") ? string.Empty : ". ", ErrorMessage);
            return new StructuredStorageResult(this.Code, this.CodeText, this.Source, this.StructuredStorageCode, message);
        }
    }
    
    /// <summary>
    /// Exception class for client methods.
    /// </summary>
    public class StructuredStorageException : Exception
    
    {
        /// <summary>
        /// The result behind the exception, so handlers can read code and source instead of parsing
        /// the message.
        /// </summary>
        public readonly StructuredStorageResult StructuredStorageResult;

        /// <summary>
        /// Uses the result's ToString output as the exception message.
        /// </summary>
        public StructuredStorageException(StructuredStorageResult result)
            : base(result.ToString())
        {
            this.StructuredStorageResult = result;
        }

        /// <summary>
        /// Formats the message with string.Format and always records a client-side InternalError
        /// whose message is the finished exception message.
        /// </summary>
        public StructuredStorageException(Exception innerException, string messageFormat, params object[] args)
            : base( string.Format(messageFormat, args), innerException)
        {
            var err = StructuredStorageResultCode.InternalError;
            this.StructuredStorageResult = new StructuredStorageResult((int) err, err.ToString(), StructuredStorageResultSource.Client, err, this.Message);
        }

        /// <summary>
        /// Passes the message as an argument to "{0}" so braces inside it are not read as format
        /// placeholders, which would make string.Format throw.
        /// </summary>
        public StructuredStorageException(Exception innerException, string message)
            : this(innerException, "{0}", message)
        {
        }

        public StructuredStorageException(string messageFormat, params object[] args)
            : this(null, messageFormat, args)
        {
        }

        /// <summary>
        /// Static helper that throws only when the result is not OK.
        /// </summary>
        public static void ThrowOnStructuredStorageFailedResult<T>(StructuredStorageMethodClientResult<T> result)
        {
            if (!result.IsOK)
            {
                ThrowResult(string.Empty, result);
            }
        }
        
        /// <summary>
        /// Builds an optional context-prefixed copy of the result, then throws a
        /// StructuredStorageException.
        /// </summary>
        private static void ThrowResult<T>(string ctxError, StructuredStorageMethodClientResult<T> result)
        {
            StructuredStorageResult resultToThrow;
            if (String.IsNullOrEmpty(ctxError))
            {
                resultToThrow = result.Result;
            }
            else
            {
                resultToThrow = new StructuredStorageResult(result.Result.Code, result.Result.CodeText, result.Result.Source, result.Result.StructuredStorageCode, ctxError + result.Result.ErrorMessage);
            }
            throw new StructuredStorageException(result.Result);
        }
    }

    /// <summary>
    /// Info class for writing more info about client contexts (operation or transaction).
    /// </summary>
    class SSContextInfo
    {
        public readonly string LockId;
        public readonly string TransactionId;
        public readonly Guid? ProjectId;
        public readonly System.Threading.CancellationToken CancellationToken;
        
        internal SSContextInfo(string lockId, string transactionId, Guid? projectId, System.Threading.CancellationToken cancellationToken)
        {
            this.LockId = lockId;
            this.TransactionId = transactionId;
            this.ProjectId = projectId;
            this.CancellationToken = cancellationToken;
        }
    }

    /// <summary>
    /// Extensions to ISSContext, target on usefull info about client contexts (operation or transaction).
    /// </summary>
    static class ISSContextExtension
    {
        /// <summary>
        /// Resolves an operation or transaction into an SSContextInfo; null or any other context
        /// type throws.
        /// </summary>
        internal static SSContextInfo GetContextInfo(this ISSContext context)
        {
            if (context == null)
            {
                throw new StructuredStorageException("ISSContext cannot be null.");
            }
            // The operation test runs first, so an object implementing both interfaces is treated
            // as an operation.
            if (context is ISSOperation)
            {
                var operation = context as ISSOperation;
                // A plain operation has no transaction id.
                return new SSContextInfo(operation.LockId, null, operation.ProjectId, operation.CancellationToken);
            }
            if (context is ISSTransaction)
            {
                var trans = context as ISSTransaction;
                // A transaction supplies its own id and takes lock, project and token from its
                // owning operation.
                return new SSContextInfo(trans.Operation.LockId, trans.TransactionId, trans.Operation.ProjectId, trans.Operation.CancellationToken);
            }
            throw new StructuredStorageException("Unsupported ISSContext type '{0}'.", context.GetType().Name);
        }
    }
    /// <summary>
    /// Column definition whose default value is kept as an invariant string so it can be
    /// serialized, fingerprinted and compared exactly.
    /// </summary>
    public class SSColumn
    {
        public readonly string Name;
        public readonly SSColumnType Type;
        public readonly string DefaultValue;
        /// <summary>
        /// Length limit carried with the definition and included in fingerprints and equality
        /// checks.
        /// </summary>
        public readonly int MaxLengthForShortString;
        /// <summary>
        /// Owning table; set only by CloneForParent and excluded from JSON.
        /// </summary>
        SSTableDef m_Table;

        [JsonIgnore]
        public SSTableDef Table
        {
            get { return this.m_Table; }
        }

        /// <summary>
        /// Position in an SSColumns collection; set only by CloneAndSetIndex and excluded from
        /// JSON.
        /// </summary>
        int? m_Index;

        [JsonIgnore]
        public int? Index
        {
            get { return this.m_Index; }
        }

        /// <summary>
        /// Deserialization path: name and type are validated, but the default string is stored
        /// without parsing.
        /// </summary>
        [JsonConstructor]
        SSColumn(string name, SSColumnType type, string defaultValue, int maxLengthForShortString)
        {
            this.Name = SSVerification.ValidateColumnName(name);
            this.Type = SSVerification.ValidateColumnType(type);
            this.DefaultValue = defaultValue;
            this.MaxLengthForShortString = maxLengthForShortString;
        }

        /// <summary>
        /// Normalizes the default before storing it: null becomes the type default, compatible
        /// values are converted, the exact CLR type is checked, then the value is written as a
        /// string. For example, an Int64 column with default 5 (an int) is converted to 5L and
        /// stored as "5".
        /// </summary>
        public SSColumn(string name, SSColumnType type, object defaultValue, int maxLengthForShortString)
        {
            this.Name = SSVerification.ValidateColumnName(name);
            this.Type = SSVerification.ValidateColumnType(type);
            this.MaxLengthForShortString = maxLengthForShortString;
            defaultValue = GetValueOrDefault(type, defaultValue);
            defaultValue = FixValue("Default", name, type, defaultValue);
            CheckType(type, defaultValue);

            this.DefaultValue = ConvertDefaultValueToString(type, defaultValue);
        }

        /// <summary>
        /// Gets default value for column type.
        /// </summary>
        internal static object GetDefaultValue(SSColumnType columnType)
        {
            // Value types yield their zero value (0, false, Guid.Empty, DateTime.MinValue,
            // TimeSpan.Zero); string and byte[] columns yield null.
            var itemType = ConvertType(columnType);
            if (!itemType.IsValueType)
            {
                return null;
            }
            return Activator.CreateInstance(itemType);
        }

        /// <summary>
        /// Get input value or default value if input value is null. Default value for type is returned when input value is null and type is not nullable.
        /// </summary>
        internal static object GetValueOrDefault(SSColumnType type, object value)
        {
            // Nullable column types, including auto-increment keys, keep a null value as null.
            if ((value == null) && !type.IsNullable())
            {
                return GetDefaultValue(type);
            }
            return value;
        }

        /// <summary>
        /// Convert default value to string.
        /// </summary>
        public static string ConvertDefaultValueToString(SSColumnType type, object defaultValue)
        {
            // Each case uses an invariant or fixed format so the string parses back with
            // ConvertStringToDefaultValue.
            switch (type)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                    // Auto-increment keys have no stored default.
                    return null;

                case SSColumnType.Int32:
                    return ((int)defaultValue).ToString(System.Globalization.CultureInfo.InvariantCulture);

                case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                    return null;

                case SSColumnType.Int64:
                    return ((Int64)defaultValue).ToString(System.Globalization.CultureInfo.InvariantCulture);

                case SSColumnType.ShortString:
                    return (string)defaultValue;

                case SSColumnType.Boolean:
                    // Writes lowercase "true"/"false", which is the only form the parser below
                    // accepts as true.
                    return ((bool)defaultValue) == false ? "false" : "true";

                case SSColumnType.Double:
                    return ((double)defaultValue).ToString(System.Globalization.CultureInfo.InvariantCulture);

                case SSColumnType.Guid:
                    // "D" is the hyphenated 36-character form.
                    return ((Guid)defaultValue).ToString("D");

                case SSColumnType.DateTime:
                    // "o" is the round-trip format, keeping ticks and kind.
                    return ((DateTime)defaultValue).ToString("o", System.Globalization.CultureInfo.InvariantCulture);

                case SSColumnType.TimeSpan:
                    // "c" is the constant invariant format, e.g. 01:30:00.
                    return ((TimeSpan)defaultValue).ToString("c", System.Globalization.CultureInfo.InvariantCulture);

                case SSColumnType.LongString:
                    return (string)defaultValue;

                case SSColumnType.Binary:
                    // A null binary default is stored as an empty string, which parses back as an
                    // empty array rather than null.
                    return defaultValue == null ? string.Empty : Convert.ToBase64String((byte[])defaultValue);

                default:
                    throw new StructuredStorageException("Unknown SSValueType value: {0}.", type);
            }
        }

        /// <summary>
        /// Convert value to string, accepting BaseDataType converions.
        /// </summary>
        public static string ConvertValueToString(SSColumnType type, object value)
        {
            // Maps auto-increment types to Int32/Int64 first, so key values are written as numbers
            // instead of the null that the default path gives.
            return ConvertDefaultValueToString(type.GetBaseColumnType(), value);
        }

        /// <summary>
        /// Convert default value from string.
        /// </summary>
        public static object ConvertStringToDefaultValue(SSColumnType type, string defaultValue)
        {
            // Inverse of ConvertDefaultValueToString; malformed text throws from the parse method
            // of the matching type.
            switch (type)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                    return null;

                case SSColumnType.Int32:
                    return int.Parse(defaultValue, System.Globalization.CultureInfo.InvariantCulture);

                case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                    return null;

                case SSColumnType.Int64:
                    return long.Parse(defaultValue, System.Globalization.CultureInfo.InvariantCulture);

                case SSColumnType.ShortString:
                    return defaultValue;

                case SSColumnType.Boolean:
                    // Comparison is exact and case-sensitive, so "True" or "1" become false.
                    return defaultValue == "true";

                case SSColumnType.Double:
                    return double.Parse(defaultValue, System.Globalization.CultureInfo.InvariantCulture);

                case SSColumnType.Guid:
                    return Guid.ParseExact(defaultValue, "D");

                case SSColumnType.DateTime:
                    const System.Globalization.DateTimeStyles dateStyle = System.Globalization.DateTimeStyles.AdjustToUniversal;
                    // Values parse back as UTC because of AdjustToUniversal.
                    return DateTime.ParseExact(defaultValue, "o", System.Globalization.CultureInfo.InvariantCulture, dateStyle);

                case SSColumnType.TimeSpan:
                    return System.TimeSpan.ParseExact(defaultValue, "c", System.Globalization.CultureInfo.InvariantCulture);

                case SSColumnType.LongString:
                    return defaultValue;

                case SSColumnType.Binary:
                    // An empty string gives an empty array; only null gives null.
                    return defaultValue == null ? null : Convert.FromBase64String(defaultValue);

                default:
                    throw new StructuredStorageException("Unknown SSValueType value: {0}.", type);
            }
        }

        /// <summary>
        /// Convert value from string, accepting BaseDataType converions.
        /// </summary>
        public static object ConvertStringToValue(SSColumnType type, string value)
        {
            // Uses the base type so auto-increment key values parse as numbers.
            return ConvertStringToDefaultValue(type.GetBaseColumnType(), value);
        }

        /// <summary>
        /// Qualifies the name with the table's full name, e.g. "Orders.Id", or returns the bare
        /// name when no table is set.
        /// </summary>
        public string GetFullName()
        {
            if (m_Table == null)
            {
                return this.Name;
            }
            return string.Format("{0}.{1}", m_Table.GetFullName(), this.Name);
        }

        /// <summary>
        /// Clonedm, add column  index.
        /// </summary>
        public SSColumn CloneAndSetIndex(int index)
        {
            // The copy carries only the new index; its table reference is not copied.
            return new SSColumn(this.Name, this.Type, this.DefaultValue, this.MaxLengthForShortString) { m_Index = index };
        }

        /// <summary>
        /// Clonedm, add column for parent table.
        /// </summary>
        internal SSColumn CloneForParent(SSTableDef parentTable)
        {
            // The copy carries only the parent table; its index is not copied.
            return new SSColumn(this.Name, this.Type, this.DefaultValue, this.MaxLengthForShortString) { m_Table = parentTable };
        }

        /// <summary>
        /// Fix type of value: compatible numeric values are converted, DateTime with unspecified kind is changed to Utc.
        /// </summary>
        public static object FixValue(string origin, string columnName, SSColumnType wantedType, object value)
        {
            // Matching is done on the base type, so auto-increment columns accept the same values
            // as Int32/Int64.
            var wantedBaseDataType = wantedType.GetBaseColumnType();
            if (value == null)
            {
                if (wantedType.IsNullable())
                {
                    return value;
                }
            }

            Type valueType = value.GetType();
            // An exact CLR type match is returned unchanged, apart from the DateTime kind handling
            // below.
            if (valueType == ConvertType(wantedBaseDataType))
            {
                if (valueType == typeof(DateTime))
                {
                    DateTime dateTime = (DateTime)value;
                    if (dateTime.Kind != DateTimeKind.Utc)
                    {
                        if (dateTime.Kind == DateTimeKind.Unspecified)
                        {
                            // Unspecified kind is relabeled as UTC with the same ticks, with no
                            // time-zone shift.
                            value = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                        }
                        else
                        {
                            // Local times are rejected rather than converted.
                            throw new StructuredStorageException("{0} value for column '{1}' (DateTime) must have set Utc kind (Unspecified kind will be changed to Utc).", origin, columnName);
                        }
                    }
                }

                return value;
            }

            // Int64 columns accept any smaller integer type, including UInt32; UInt64 and Int64
            // sources are not widened here.
            if (wantedBaseDataType == SSColumnType.Int64)
            {
                if (valueType == typeof(Int32) || valueType == typeof(UInt32) || valueType == typeof(byte) || valueType == typeof(sbyte) || valueType == typeof(Int16) ||
                    valueType == typeof(UInt16))
                {
                    return Convert.ChangeType(value, typeof(Int64));
                }
            }
            // Int32 columns accept only integer types narrower than 32 bits; Int32 itself took the
            // exact-match path above.
            if (wantedBaseDataType == SSColumnType.Int32)
            {
                if (valueType == typeof(byte) || valueType == typeof(sbyte) || valueType == typeof(Int16) ||
                    valueType == typeof(UInt16))
                {
                    return Convert.ChangeType(value, typeof(Int32));
                }
            }

            // Double columns accept float and every integer type up to 64 bits; decimal is not
            // accepted.
            if (wantedBaseDataType == SSColumnType.Double)
            {
                if (valueType == typeof(float) || valueType == typeof(Int32) || valueType == typeof(UInt32) || valueType == typeof(UInt64) || valueType == typeof(Int64) ||
                    valueType == typeof(byte) || valueType == typeof(sbyte) || valueType == typeof(Int16) || valueType == typeof(UInt16))
                {
                    return Convert.ChangeType(value, typeof(double));
                }
            }

            // Any other pairing throws, naming the origin (such as "Default") and the column so
            // the message points at the bad input.
            throw new StructuredStorageException("{0} value for column '{1}' (wanted type: {2}) must be compatible with type '{3}'.", origin, columnName, wantedType, valueType.Name);
        }

        /// <summary>
        /// Convert SSValueType to System.Type type.
        /// </summary>
        public static Type ConvertType(SSColumnType type)
        {
            // The type is validated before the switch, so only valid enum values reach it.
            type = SSVerification.ValidateColumnType(type);
            switch (type)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                    return typeof(int);
                case SSColumnType.Int32:
                    return typeof(int);
                case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                    return typeof(Int64);
                case SSColumnType.Int64:
                    return typeof(Int64);
                case SSColumnType.ShortString:
                    return typeof(string);
                case SSColumnType.Boolean:
                    return typeof(bool);
                case SSColumnType.Double:
                    return typeof(double);
                case SSColumnType.Guid:
                    return typeof(Guid);
                case SSColumnType.DateTime:
                    return typeof(DateTime);
                case SSColumnType.TimeSpan:
                    return typeof(TimeSpan);
                case SSColumnType.LongString:
                    return typeof(string);
                case SSColumnType.Binary:
                    return typeof(byte[]);
                default:
                    throw new StructuredStorageException("Unknown SSValueType value: {0}.", type);
            }
        }

        /// <summary>
        /// Check type of value. Null value is allowed for nullable types.
        /// </summary>
        public static void CheckType(SSColumnType type, object value)
        {
            // Null is accepted only for nullable column types.
            if (value == null
            )
            {
                if (type.IsNullable())
                {
                    return;
                }
                throw new StructuredStorageException("Value cannot be null.");
            }
            var valueType = value.GetType();
            var expectedValueType = ConvertType(type);

            // Requires the exact CLR type, with no conversion; FixValue runs before this in the
            // constructor.
            if (valueType != expectedValueType)
            {
                throw new StructuredStorageException("Value must be type of {0} (not {1}).", expectedValueType, valueType);
            }
        }

        /// <summary>
        /// Throws for columns that did not come from an SSColumns collection.
        /// </summary>
        public int GetIndex()
        {
            if (!this.Index.HasValue)
            {
                throw new StructuredStorageException("Column '{0}' has no index in Columns.", this.GetFullName());
            }
            return this.Index.Value;
        }

        /// <summary>
        /// Adds name, type code, default string and length limit in a fixed order; changing any of
        /// them or the order changes the fingerprint.
        /// </summary>
        internal void AddDataToFingeprint(FingerprintGenerator fingerprint)
        {
            fingerprint.AddData(this.Name);
            fingerprint.AddData((int)this.Type);
            fingerprint.AddData(this.DefaultValue);
            fingerprint.AddData(this.MaxLengthForShortString);
        }

        /// <summary>
        /// Compare to another column, throw on mismatch.
        /// </summary>
        public void CheckEqualityTo(SSColumn prevColumn)
        {
            // Names compare case-insensitively, matching SSColumns lookup; the default strings
            // compare exactly.
            if (!String.Equals(this.Name, prevColumn.Name, StringComparison.OrdinalIgnoreCase))
            {
                throw new StructuredStorageException("Mismatch column name.");
            }
            if (this.Type != prevColumn.Type)
            {
                throw new StructuredStorageException("Mismatch column type.");
            }
            if (this.DefaultValue != prevColumn.DefaultValue)
            {
                throw new StructuredStorageException("Mismatch column default value.");
            }
	        if (this.MaxLengthForShortString != prevColumn.MaxLengthForShortString)
	        {
		        throw new StructuredStorageException("Mismatch column value of MaxLengthForShortString.");
	        }
        }
    }

    /// <summary>
    /// Column collection with positional access and case-insensitive name lookup; each stored
    /// column is a copy carrying its position.
    /// </summary>
    public class SSColumns : IReadOnlyList<SSColumn>
    {
        /// <summary>
        /// Name lookup; duplicate names, including names differing only in case, make the
        /// constructor throw from Dictionary.Add.
        /// </summary>
        Dictionary<string, SSColumn> m_Columns;
        /// <summary>
        /// Positional order, used by the int indexer.
        /// </summary>
        List<SSColumn> m_ColumnsList;

        public SSColumns(IEnumerable<SSColumn> columns)
        {
            int index = 0;
            m_Columns = new Dictionary<string, SSColumn>(StringComparer.OrdinalIgnoreCase);
            m_ColumnsList = new List<SSColumn>();
            foreach (var col in columns)
            {
                // Columns are stored as copies with their position, so the input objects are left
                // unchanged.
                var columnWithIndex = col.CloneAndSetIndex(index);
                m_Columns.Add(col.Name, columnWithIndex);
                m_ColumnsList.Add(columnWithIndex);
                index++;
            }
        }

        public int Count
        {
            get
            {
                // An empty input gives 0 through the dictionary count, which matches the list.
                if (m_Columns == null)
                {
                    return 0;
                }
                return m_Columns.Count;
            }
        }

        public SSColumn this[int index]
        {
            // An out-of-range index throws the list's ArgumentOutOfRangeException.
            get { return m_ColumnsList[index]; }
        }

        public SSColumn this[string columnName]
        {
            get
            {
                SSColumn column;
                if (!TryGetValue(columnName, out column))
                {
                    throw new StructuredStorageException("Columns does not contain wanted column '{0}'.", columnName);
                }
                return column;
            }
        }

        /// <summary>
        /// Lookup ignores case, so "id" finds a column named "Id".
        /// </summary>
        public bool TryGetValue(string columnName, out SSColumn column)
        {
            return m_Columns.TryGetValue(columnName, out column);
        }

        public string[] GetColumnNames(string addTableAlias = null)
        {
            if (String.IsNullOrWhiteSpace(addTableAlias))
            {
                // Returns the names as stored from the input columns.
                return m_Columns.Keys.ToArray();
            }
            // With an alias each name is prefixed, e.g. alias "t" gives "t.Id".
            return m_Columns.Keys.Select(o => string.Format("{0}.{1}", addTableAlias, o)).ToArray();
        }

        /// <summary>
        /// Builds a new collection in the requested order with fresh positions, e.g. subset("C",
        /// "A") of A,B,C gives C at 0 and A at 1.
        /// </summary>
        public SSColumns GetSubset(params string[] columnNames)
        {
            SSColumn[] columns = new SSColumn[columnNames.Length];
            for (int index = 0; index < columnNames.Length; index++)
            {
                // The lookup writes straight into the array slot; any unknown name stops the whole
                // call.
                if (!m_Columns.TryGetValue(columnNames[index], out columns[index]))
                {
                    throw new StructuredStorageException("Columns does not contain column '{0}'.", columnNames[index]);
                }
            }
            return new SSColumns(columns);
        }

        /// <summary>
        /// Enumerates through the name dictionary, not the positional list.
        /// </summary>
        public IEnumerator<SSColumn> GetEnumerator()
        {
            foreach (KeyValuePair<string, SSColumn> column in m_Columns)
            {
                yield return column.Value;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (KeyValuePair<string, SSColumn> column in m_Columns)
            {
                yield return column.Value;
            }
        }
    }

    /// <summary>
    /// SSDeleter with table/schema setting.
    /// </summary>
    public class SSDeleter : IDeleter
    {
        /// <summary>
        /// Target table; it also supplies the schema and the client facade used by the filtered
        /// deleter.
        /// </summary>
        internal SSTable m_Table;

        internal ILogger m_Logger;
        internal ILoggerFactory m_LoggerFactory;
        
        /// <summary>
        /// A missing table is rejected at once; the logger factory may be null, leaving no logger.
        /// </summary>
        public SSDeleter(SSTable table, ILoggerFactory loggerFactory)
        {
            if (table == null)
            {
                throw new StructuredStorageException("Argument tablecannot be null.");
            }
            this.m_LoggerFactory = loggerFactory;
            this.m_Logger = loggerFactory?.CreateLogger<SSDeleter>();

            this.m_Table = table;
        }

        /// <summary>
        /// Returns a new filtered deleter each call; this deleter is not changed.
        /// </summary>
        public SSDeleterFiltered SetFilter(SSFilter filter)
        {
            return new SSDeleterFiltered(this, filter);
        }

        /// <summary>
        /// Deletes without a filter by delegating to a null-filter SSDeleterFiltered.
        /// </summary>
        public async Task<StructuredStorageMethodClientResult<DeleteResult>> DeleteAsync(ISSContext context)
        {
            return await this.SetFilter(null).DeleteAsync(context);
        }
    }

    /// <summary>
    /// SSDeleter with table/schema and filter setting.
    /// </summary>
    public class SSDeleterFiltered : IDeleter
    {
        /// <summary>
        /// Parent deleter, read for its table and facade.
        /// </summary>
        internal SSDeleter m_Deleter;
        internal SSFilter m_Filter;

        public SSDeleterFiltered(SSDeleter deleter, SSFilter filter)
        {
            this.m_Deleter = deleter;
            this.m_Filter = filter;
        }

        /// <summary>
        /// Builds a DeleteInput from the table's schema and the context, sends it through the
        /// facade, checks the server schema version, and maps the response to DeletedRowCount.
        /// </summary>
        public async Task<StructuredStorageMethodClientResult<DeleteResult>> DeleteAsync(ISSContext context)
        {
            // Runs before any other work, so a null or unsupported context throws before the
            // request is built.
            var contextInfo = context.GetContextInfo();
            SSTable table = this.m_Deleter.m_Table;
            // Passed by ref so the helper can replace the stored filter; the change persists on
            // this object for later calls.
            SSFilter.RemoveUnappliedFilters(ref this.m_Filter);
            if (this.m_Filter != null)
            {
                // Columns named by the filter are checked against the table before anything is
                // sent.
                this.m_Filter.CheckColumns(table.Columns);
            }
            var input = new DeleteInput()
            {
                DatabaseToken = table.Schema.Token,
                DatabaseName = table.Schema.Name,
                DatabaseVersionKey = table.Schema.VersionKey,
                ProjectId = contextInfo.ProjectId,
                LockId = contextInfo.LockId,
                TransactionId = contextInfo.TransactionId,
                Table = table.Name,
                Filter = this.m_Filter,
            };
            IStructuredStorageClientFacadeInternal clientFacade = this.m_Deleter.m_Table.m_ClientFacade;
            // The facade wraps the delete call; it receives the project and token, so it can
            // cancel and handle schema upload for that project.
            StructuredStorageMethodClientResult<DeleteOutput> output = await clientFacade.CallAPIMethodWithSchemaUploadAsync(c => c.DeleteAsync(input, contextInfo.CancellationToken), contextInfo.ProjectId, contextInfo.CancellationToken);
            // In ThrowOnConnectionError mode any failed result is thrown here; in other modes the
            // failure is returned to the caller.
            if (clientFacade.ErrorHandling == RALROVO.StructuredStorage.Shared.StructuredStorageClientErrorHandling.ThrowOnConnectionError)
            {
                StructuredStorageException.ThrowOnStructuredStorageFailedResult(output);
            }
            // The version check runs even for failures, receiving null data in that case.
            clientFacade.CheckServerSchemaVersion(input, output.IsOK ? output.Data : null);
            // The row count is read only for successful results, because TransformTo skips the
            // lambda otherwise.
            return output.TransformTo(o => new DeleteResult() { DeletedRowCount = output.Data.Row.GetInt32("deletedCount") });
        }
    }

    public class DeleteResult
    {
        /// <summary>
        /// Number of deleted rows.
        /// </summary>
        public int DeletedRowCount;
    }

    public static class SSColumnTypeExtensions
    {
        public static bool IsAutoIncrementedPrimaryKey(this SSColumnType value)
        {
            // True only for the two auto-increment primary key types.
            return (value == SSColumnType.AutoIncrementedPrimaryKeyInt32) ||
                   (value == SSColumnType.AutoIncrementedPrimaryKeyInt64);
        }

        /// <summary>
        /// Reduces auto-increment keys to their plain integer types; all other types are validated
        /// and returned as they are.
        /// </summary>
        public static SSColumnType GetBaseColumnType(this SSColumnType value)
        {
            switch (value)
            {
                case SSColumnType.AutoIncrementedPrimaryKeyInt32:
                    return SSColumnType.Int32;
                case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                    return SSColumnType.Int64;
            }

            return SSVerification.ValidateColumnType(value);
        }

        public static bool IsNullable(this SSColumnType value)
        {
            value = SSVerification.ValidateColumnType(value);
            // Auto-increment keys count as nullable so they may be left empty and filled by
            // storage; string and binary columns accept null values.
            return IsAutoIncrementedPrimaryKey(value) ||
                   (value == SSColumnType.ShortString) ||
                   (value == SSColumnType.LongString) ||
                   (value == SSColumnType.Binary);
        }
    }
}
