using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ServiceModel;

namespace RALROVO.Db.Server.Shared
{
    // State of a PowerDB HistoryValue
    //
    public enum HistoryValueType
    {
        /// <summary>
        /// Explicit numbers fix each member's integer value.
        /// </summary>
        Double = 0,
        Blob = 1,
        String = 2,
        Int64 = 3,
        NotDefined = 4,
        ISODateTime = 5,
        Boolean = 6,
        // 289 InfrastructureCache reads ISODateTime by this name.
        DateTime = ISODateTime
    };


    // This contains return codes of the server and convenience methods. The reason to use strings (or some other self-documented data representing bunched
    // information here instead of numbers is twofolded: Probably in future devs might extend the return codes for more granular information. Since these
    // are strings, we can barely make backwards-compatible changes, whereas simple number-based return codes in future should we want to introduce new
    // return codes would probably would break backwards-compatiblity with older bindings returning ambiguous return codes there. Also, 
    // For usage, IMHO string comparisions may appear to be slower, but we only have to tecnhically compare one pair or characters, because we we can introspect
    // the first valid character (a number) to see if we have and ok code (is '0') or an error code (else). This allows us to have both.
    public static class ReturnCodes
    {
        /// <summary>
        /// Each code has the form number;text; and the helpers compare the whole string for
        /// equality.
        /// </summary>
        public const string OK = "0;OK;";
        /// <summary>
        /// NoData is not OK, so GetAllData and GetAllParticularData throw on it like any other
        /// error.
        /// </summary>
        public const string NoData = "10;No data;";
        public const string UnknownError = "100;Unknown error;";
        public const string RepHubError = "101;Replication hub encountered error;";

        public const string NoKeys = "110;No keys;";
        public const string BadTimeSpec = "111;Bad time specification;";

        public const string InvalidCredentials = "112;Invalid credentials;";
        public const string ReadOnlyMode = "113;Read only mode;";
        public const string UnauthorizedUser = "114;Unauthorized user;";
        public const string DataOwnerMismatch = "115;Data owner mismatch;";
        public const string UserAccountExpired = "116;User account expired;";
        public const string InvalidDurationPattern = "117;Invalid duration pattern;";
        public const string InvalidTimeZone = "118;Invalid time-zone;";
        public const string TimeRangeMismatch = "119;Time range mismatch;";
        public const string UserWithoutVariables = "120;User without variables;";

        /// <summary>
        /// Of all the codes, only this one makes GetAllData stop quietly and return its partial
        /// results; every other non-OK code throws.
        /// </summary>
        public const string BadParam = "300;Bad parameter;";
        public const string NullParam = "301;NULL parameter;";
        public const string NegativeParam = "302;Negative parameter;";
        public const string ZeroParam = "303;Zero parameter;";
        public const string KeysAlreadyUsed = "304;Keys already used;";
    }

    /// <summary>
    /// Async form of the GetData out parameters. The offsets have the same meaning and -1
    /// sentinels.
    /// </summary>
    public struct GetDataAsyncResult
    {
        public List<MultipleValueRecord> Data;
        /// <summary>
        /// DataReader goes on requesting chunks while this is zero or more.
        /// </summary>
        public int NextVariableOffset; // -1: all variables determined by variableOffset and variableCount have been read completely
        /// <summary>
        /// When this is -1 and more variables remain, callers restart the value offset at 0 for the
        /// next variable.
        /// </summary>
        public int NextValueOffset; // -1 all values for variable in question have been read completely
        public string ReturnCode;
    }

    /// <summary>
    /// Async form of GetParticularData. It has no value offset, so each variable's values come back
    /// in one chunk.
    /// </summary>
    public struct GetParticularDataAsyncResult
    {
        public List<MultipleValueRecord> Data;
        public int NextVariableOffset; // -1: all variables determined by variableOffset and variableCount have been read completely
        public string ReturnCode;
    }

    /// <summary>
    /// Async form of GetVariableStats. NextOffset takes the place of the out nextOffset parameter.
    /// </summary>
    public struct GetVariableStatsAsyncResult
    {
        public List<VariableStatistics> Data;
        public int NextOffset; // -1 all data of requested variables has been returned
        public string ReturnCode;
    }

    /// <summary>
    /// Only a return code is carried; the caller compares it with ReturnCodes.
    /// </summary>
    public struct EnsureVariablesResult
    {
        public string ReturnCode;
    }

    /// <summary>
    /// Async form of GetTransformedData. Interval offsets play the role that value offsets play in
    /// GetData.
    /// </summary>
    public struct GetTransformedDataAsyncResult
    {
        public List<VariableAggregate> Data;
        public int NextVariableOffset; // -1: all variables determined by variableOffset and variableCount have been read completely
        public int NextIntervalOffset; // -1 all values for variable in question have been read completely
        public string ReturnCode;
    }


    /// This is the interface that is exported by the web service.
    /// The methods exposed by this interface can take a long time to complete,
    /// so you can call them asynchronously. 
    /// This is the service description which can be converted to other languages (like Python or Matlab)
    [ServiceContract(Namespace = "http://dev.vendor.example/esgdb", Name = "HistoryDbAccess")]
    public interface IHistoryAccess
    {

        /// Saves the data into the database
        /// The credentials the function works with
        ///  The records to be stored into the database
        /// Returns the number of records saved; less than zero if an error occurred.
        [OperationContract(Name = "SaveData")]
        int SaveData(Credentials credentials, List<ValueRecord> records);

        /// Makes sure at least the supplied variables are known
        /// Credentials the function works with
        /// The variables to be ensured
        /// A struct that holds the output data (null on error)
        [OperationContract(Name = "EnsureVariables")]
        EnsureVariablesResult EnsureVariables(Credentials credentials, List<VariableDescription> variables);

        /// Retrieves the data of the specified variables for the specified interval
        /// Credentials
        /// Offset of the first variable for which to read data (0: begin with first variable)
        ///  Number of variables for which data is requested (-1: begin with first variable untill no further variables with data on database side)
        ///  Offset of the first value of the first variable to retrieve 
        ///  Number of values to read (-1: all values)
        ///  Begin timestamp to read from
        ///  End timestamp to read until
        /// Offset of the variable from which to continue with the next query (or -1 if all variables have been loaded completely) 
        /// if variable, and only part of the values have been retrieved finally.
        /// Offset of the next value to retrieve in a continued call (or -1 if there no more values of the same variable hat to be retrieved)
        /// A collection of multi-value-records requested
        [OperationContract(Name = "GetData")]
        List<MultipleValueRecord> GetData(Credentials credentials, List<KeyValuePair[]> variablesKey, DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, out int nextVariableOffset, int valueOffset, int valueCount, out int nextValueOffset, out string returnCode);

        /// Retrieves the data of the specified variables for the specified interval
        /// Credentials
        ///  The keys of the variables for which data is requested
        ///  Begin timestamp to read from
        ///  End timestamp to read until
        /// Offset of the first variable for which to read data (0: begin with first variable)
        ///  Number of variables for which data is requested (-1: begin with first variable untill no further variables with data on database side)
        ///  Offset of the first value of the first variable to retrieve 
        ///  Number of values to read (-1: all values)
        /// A struct returning the result and following variable and value offset
        [OperationContract(Name = "GetDataAsync")]
        Task<GetDataAsyncResult> GetDataAsync(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount);


        /// Retrieves the "particular data" of the specified variables for the specified {Pattern / Specification}; for a given reference timestamp retrieves the corresponding "nearest" values.
        /// the nearest value contains also a value that has its validity in the past, up to the specified tolerance (note, the tolerance also applies for very first and last values available in the database
        /// Credentials
        ///  Variables (keys) as given in Variable.key1, [Variable.key2, [Variable.key3]] for which to retrieve data
        ///  The reference timestamp for which to perform a time-nearest operation. Only applies for some specification.
        ///  The pattern / specification to apply.
        ///  Offset of the first variable for which to read data (0: begin with first variable)
        ///  Number of variables for which data is requested (-1: begin with first variable untill no further variables with data on database side)
        /// Offset of the variable from which to continue with the next query (or -1 if all variables have been loaded completely) 
        /// Newly allocated list of multi-value-records that stores the data of the requested variable(s).
        [OperationContract(Name = "GetParticularData")]
        List<MultipleValueRecord> GetParticularData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime? referenceTime, ParticularDataSpecification dataSpecification, int variableOffset, int variableCount, out int nextVariableOffset, out string returnCode);


        /// See GetParticularData, however is carried out asynchronously
        ///  Credentials
        ///  Variables (keys) as given in Variable.key1, [Variable.key2, [Variable.key3]] for which to retrieve data
        ///  The reference timestamp for which to perform a time-nearest operation. Only applies for some specification.
        ///   The pattern / specification to apply.
        ///  Offset of the first variable for which to read data (0: begin with first variable)
        ///  Number of variables for which data is requested (-1: begin with first variable untill no further variables with data on database side)
        /// A struct that holds data and output offsets
        [OperationContract(Name = "GetParticularDataAsync")]
        Task<GetParticularDataAsyncResult> GetParticularDataAsync(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime? referenceTime, ParticularDataSpecification dataSpecification, int variableOffset, int variableCount);


        /// Retrieves transformed data such as minimum, maximum or time-integral of the specified variables.
        /// Credentials
        ///  Specifies the aggregation request parameters, e.g. time and aggregation type to be applied
        ///  Offset of the first variable for which to read data (0: begin with first variable)
        ///  Number of variables for which data is requested (-1: begin with first variable untill no further variables with data on database side)
        /// Variables (keys) as given in Variable.key1, [Variable.key2, [Variable.key3]] for which to retrieve data
        ///  A collection of multi-value-records requested
        [OperationContract(Name = "GetTransformedData")]
        List<VariableAggregate> GetTransformedData(Credentials credentials, AggregationRequest request, List<KeyValuePair[]> variableKeys, int variableOffset, int variableCount, out int nextVariableOffset, int intervalOffset, int intervalCount, out int nextIntervalOffset, out string returnCode);

        /// See GetData
        ///  Credentials
        ///  See GetData
        ///  See GetData
        ///  See GetData
        ///  See GetData
        /// A struct that holds data and output offsets
        [OperationContract(Name = "GetTransformedDataAsync")]
        Task<GetTransformedDataAsyncResult> GetTransformedDataAsync(Credentials credentials, AggregationRequest request, List<KeyValuePair[]> variableKeys, int variableOffset, int variableCount, int intervalOffset, int intervalCount);

        /// Check if the credentials passed in are valid for database access
        /// The credentials to check
        /// Returns true if the specified credentials are valid, false otherwise.
        [OperationContract(Name = "CheckCredentials")]
        bool CheckCredentials(Credentials credentials);

        /// Attempts to access the server. So the response serves as indicator if the server is alive or not at the moment.
        [OperationContract(Name = "ServerAlive")]
        bool ServerAlive();

        /// Retrieves all variable descriptions 
        /// Credentials
        /// Offset of the first variable for which to read data (0: begin with first variable)
        ///  Number of variables for which data is requested (-1: begin with first variable untill no further variables with data on database side)
        /// If true, more data of the variable is available, false otherwise
        /// A collection of variable descriptions
        [OperationContract(Name = "GetAllVariables")]
        [Obsolete]
        List<VariableDescription> GetAllVariables(Credentials credentials, int offset, int count, out bool moreDataAvailable);

        /// Retrieves the description of variables for the given keys 
        /// Credentials
        ///  The variables (keys) for which to return the variable descriptions (or null for all variables of the logger)
        ///  Offset of the first variable to retrieve (0: begin with first variable)
        ///  Number of variables to retrieve (-1: begin with first variable untill no further variables)
        /// Offset of the variable from which to continue with the next query (or -1 if all variable descriptions have been returned) 
        /// A collection of variable descriptions
        [OperationContract(Name = "GetVariables")]
        List<VariableDescription> GetVariables(Credentials credentials, List<KeyValuePair[]> variableKeys, int offset, int count, out int nextOffset, out string returnCode);

        /// Retrieves the statistics of the variable (not the id variable itself) for the given keys.
        /// Credentials
        ///  The variables (keys) for which to return the statistics (or null for all variables of the logger except for the id variable itself)
        ///  Offset of the first variable to retrieve (0: begin with first variable)
        ///  Number of variables to retrieve (-1: begin with first variable untill no further variables)
        /// A collection of variable descriptions
        [OperationContract(Name = "GetVariableStats")]
        List<VariableStatistics> GetVariableStats(Credentials credentials, List<KeyValuePair[]> variableKeys, int offset, int count, out int nextOffset, out string returnCode);

        /// See GetVariableStats
        ///  Credentials
        ///  See GetVariableStats
        ///  See GetVariableStats
        ///  See GetVariableStats
        /// See GetVariableStats
        [OperationContract(Name = "GetVariableStatsAsync")]
        Task<GetVariableStatsAsyncResult> GetVariableStatsAsync(Credentials credentials, List<KeyValuePair[]> variableKeys, int offset, int count);

        /// Deletes data from the server within the specified timeframe, including/starting-frame and excluding/ending-frame
        /// Credentials
        /// The variables (keys) for which to delete data. For each variable specified, the metadata which belongs to the variable and not to
        /// data is NOT deleted until no data is known for the affected logger. If deletion of the actual variable descriptions is desired, DeleteVariable must be used. 
        /// If variableCount is zero (no variables specified), the specified timeframe is deleted for all data. If this finally means deleting all data/files,
        /// metadata is also removed which means you will have to create/define your new variables again, and add data. Also logger instances
        /// and C/PM are updated correspondingly. If not all variables are affected, the global data for the logger is not touched.
         ///  The beginning of the timeframe to delete (including)
        ///  The end of the timeframe to delete (not including)
        /// A "more" code indicating the server has more data to be deleted (continuation necessary) or operation completed normally
        /// Returns the number of data records that have been deleted; this includes (mentioned only here) also all values in general tables but the main table containing the variable data rows; e.g. values also stored inside some ISC tables or OPC alternate tables are included in all tables except for the main table with variable rows.
        [OperationContract(Name = "DeleteData")]
        int DeleteData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime from, DateTime to, out string returnCode);

        /// Deletes variables (only metadata) from the server, not affecting other data.
        /// Credentials
        /// The variables (keys) for which to delete the description. 
        /// If variableCount is zero (no variables specified), all variables are deleted. A variable is only deleted
        /// if it has no data assigned any more, i.e. DeleteData must be called on the variable(s) first before they can be deleted using this method.
        /// Returns the number of variables that have been deleted (or zero if no variable could be deleted)
        [OperationContract(Name = "DeleteVariables")]
        int DeleteVariables(Credentials credentials, List<KeyValuePair[]> variableKeys, out string returnCode);

        /// Replaces any existing data inside a time-range with new data (I hope so). Potentially useful for frequently changing data;
        /// Today's data may be revised seconds, or a fraction of second ago...
        /// Credentials
        ///  The variables (keys) to use
        ///  Beginning of the time-range (in UTC, time point being replaced inclusive) 
        ///  End of the time-range (in UTC, time point being replaced not inclusive)
        ///  Values that replace the ones existing within the range (not including the bounds!) that are to be replaced.
        /// Returns the number of data records replaced (this value is insignificant in any way/mode for users, but might help gaining some
        /// information about how exactly the record has been altered)
        [OperationContract(Name = "ReplaceData")]
        int ReplaceData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime from, DateTime to, List<ValueRecord> records, out string returnCode);


        /// <summary>
        /// Without an explicit name, the operation is exposed under its method name.
        /// </summary>
        [OperationContract()]
        int GetServerVersion();
    }





    /// Specifies how the aggregation function(s) are evaluated for each interval of a requested time-range. This is used by the TimePath.Interpolation field
    public enum InterpolationType
    {
        // Do not use any interpolation function for the corresponding interval. An empty value will be received instead.
        None = 0,
        // If there is no matching data in the time-range of the corresponding interval, a value with default value is used to
        // compute the aggregation function. If there is data for the time-range of the interval, it is taken into account. 
        MissingBorderDefaultInnerDefault = 1,
        /// <summary>
        /// Same numeric scheme as its neighbours; the value is what goes over the wire, so
        /// renumbering it would change the contract.
        /// </summary>
        MissingBorderDefaultInnerInterpolate = 2,
        /// <summary>
        /// Contract value 3. Reordering or renumbering these members changes what older peers
        /// receive.
        /// </summary>
        MissingBorderInterpolateInnerInterpolate = 3,
        // If the computed aggregation function takes more than one value into account, the aggregation function must be omitted, otherwise a default value is used.
        // In any other case, the aggregation function is omitted. If the aggregation function (eg. first) only need one value to compute a result, a default value will be used.
        MissingBorderOmittedInnerOmitted = 4,
        // If the computed aggregation function takes more than one value into account, the aggregation function must be omitted, otherwise a the value which is temporally closer.
        // is used. In any other case, the aggregation function is omitted, if the aggregation function (eg. first) only need one value.
        MissingBorderCopyInnerCopy = 5,

        // The names the aggregation (289 TimeRange) reads the modes by.
        Default = MissingBorderDefaultInnerDefault,
        LinearWithDefault = MissingBorderDefaultInnerInterpolate,
        Linear = MissingBorderInterpolateInnerInterpolate,
        LinearExtended = MissingBorderInterpolateInnerInterpolate,
        DoubleProlonged = MissingBorderOmittedInnerOmitted,
        Copy = MissingBorderCopyInnerCopy
    }

    /// Specifies the functions applied to the data for each interval
    public enum AggregationType
    {
        /// <summary>
        /// Aggregation kinds travel as these integers, so their values must stay fixed.
        /// </summary>
        Min = 0,
        /// <summary>
        /// Contract value 1; keep it stable.
        /// </summary>
        Max = 1,
        // Computes the integral of the corresponding time-interval. Uses linear interpolation for uniform numerical data.
        Integral = 2,
        /// <summary>
        /// Contract value 3; keep it stable.
        /// </summary>
        WeightedAvg = 3,
        // Passes or aggregates the time-least value in the corresponding time-interval. Values that have their validity in the past
        // are respected (if less or equal to the beginning of the time-range). If the value type is different than uniform numerical, a default value might be well passed.
        First = 4,
        // Passes or aggregates the time-greatest value in the corresponding time-interval. Values that have their validity in the past
        // are respected (beginning inside the time-range). If the value type is different than uniform numerical, a default value might be well passed.
        Last = 5,
        /// <summary>
        /// Contract value 6, the highest defined; new kinds need new numbers.
        /// </summary>
        Median = 6
    }

    /// <summary>
    /// Explicit values keep the union and intersection choices stable as integers.
    /// </summary>
    public enum MetadataValueMatch
    {
        /// <summary>
        /// Value 0, which is also the default of an unset field.
        /// </summary>
        ValuesUnion = 0,
        /// <summary>
        /// Value 1.
        /// </summary>
        ValuesIntersection = 1
    }


    /// For a given (presumably) trigger timestamp, specifies which specific, or nearest value or timestamp to return in a time-shifting operation
    [System.Runtime.Serialization.DataContract]
    public enum ParticularDataSpecification
    {
        // Values and properties pertaining to the first enumerable timestamp (reference timestamp not applied)
        [System.Runtime.Serialization.EnumMember] MinTimestamp,
        // Values and properties pertaining to the last enumerable timestamp (reference timestamp not applied)
        [System.Runtime.Serialization.EnumMember] MaxTimestamp,
        // Values and properties pertaining to the last enumerable timestamp that is less than the reference timestamp and whose validity is greater or equal to the reference or still being in the future.
        // That is, the values of the returned multi-value-record start at an enumerable timestamp less than the reference timestamp. Values in the future (that haven't become valid at the time of reading) are also returned.
        [System.Runtime.Serialization.EnumMember] FirstLessThanReferenceDateTime,
        // Values and properties pertaining to the last enumerable timestamp that is less or equal than the reference timestamp and whose validity is greater or equal to the reference or still being in the future.
        // That is, the values of the returned multi-value-record start at an enumerable timestamp less than the reference timestamp. Values in the future (that haven't become valid at the time of reading) are also returned.
        [System.Runtime.Serialization.EnumMember] FirstLessThanOrEqualThanReferenceTime,
        // Values and properties pertaining to the first timestamp that is greater than the reference timestamp and whose validity is less than the reference). Trends or data files with a rate
        // glitch bigger than the reference value are ignored. We want to look at the first value after the reference timestamp. Since this is true to all values by definition, the operation is a REGULAR operation
        // at first with attention to data rate glitches, thatis the first record is always operated upon. If the first record matches, the operation stops. If not, the next record etc. If no match is found, the operations
        // continue from the start again ( the logger's GoodThrough value is ignored, by the way).
        // This potentially means that (if no match is found) the function even has to pass over the entire logger's trend file to eventually conclude no match is present.
        [System.Runtime.Serialization.EnumMember] FirstGreaterThanReferenceDateTime,
        // Values and properties pertaining to the first timestamp that is greater or equal than the reference timestamp and whose validity is less than the reference.
        [System.Runtime.Serialization.EnumMember] FirstGreaterThanOrEqualThanReferenceTime,
        // Values and properties pertaining to the last timestamp for which a statement can be made about the logger's data
        [System.Runtime.Serialization.EnumMember] MaxGoodThroughTime,

        // The storage layers (385 TimeLine, 425 FileDataStorage and PermanentFileSet) name the same seven
        // specifications their own way; only the names above go on the wire.
        MinimalTimestamp = MinTimestamp, First = MinTimestamp, FirstAfterQuery = MinTimestamp,
        MaximalGoodThrough = MaxTimestamp, Last = MaxTimestamp, FirstAfterQueryForGoodThroughValue = MaxTimestamp,
        ClosestButLessOrEqualToReferenceTime = FirstLessThanReferenceDateTime, NextAfterTimestampExclusive = FirstLessThanReferenceDateTime, ValueIfAvailable = FirstLessThanReferenceDateTime,
        EqualToTheReferenceTime = FirstLessThanOrEqualThanReferenceTime, NextAfterTimestampInclusive = FirstLessThanOrEqualThanReferenceTime, ValueOrNext = FirstLessThanOrEqualThanReferenceTime,
        ClosestButGreaterOrEqualToReferenceTime = FirstGreaterThanReferenceDateTime, LastBeforeTimestampExclusive = FirstGreaterThanReferenceDateTime, ValueIfAvailableLessThan = FirstGreaterThanReferenceDateTime,
        DefinedAsTheReferenceTime = FirstGreaterThanOrEqualThanReferenceTime, LastBeforeTimestampInclusive = FirstGreaterThanOrEqualThanReferenceTime, ValueOrPreceding = FirstGreaterThanOrEqualThanReferenceTime,
        MaximalGoodThroughFictive = MaxGoodThroughTime, Latest = MaxGoodThroughTime, LastBeforeQueryForGoodThroughValue = MaxGoodThroughTime,
        // The SCADA history properties' (343) names, as they pick a value of the history read: the
        // earliest, the latest, the latest valid through, and the closest before or after the reference.
        LastBeforeRefTime = MinTimestamp, FirstAfterRefTime = MaxTimestamp, LastBeforeRefTimeEx = MaxGoodThroughTime,
        ClosestBeforeToRefTime = FirstLessThanReferenceDateTime, ClosestBeforeToRefTimeUnsigned = FirstLessThanOrEqualThanReferenceTime,
        ClosestToRefTime = FirstGreaterThanReferenceDateTime, ClosestToRefTimeUnsigned = FirstGreaterThanOrEqualThanReferenceTime,
        // 272's CymerexDb device's default: the value valid at the reference time (chosen here).
        OutsideValues = FirstLessThanOrEqualThanReferenceTime
    }


    namespace Soap
    {
        /// <summary>
        /// Holds the two outputs of GetAllVariables, its description list and its more-data flag,
        /// in a single value.
        /// </summary>
        public struct GetAllVariablesResponse
        {
            /// <summary>
            /// These are arrays here, where the service interface uses List.
            /// </summary>
            public VariableDescription[] GetAllVariablesResult;
            /// <summary>
            /// A boolean here, unlike the -1 offset sentinel the other paged calls use.
            /// </summary>
            public bool moreDataAvailable;
        }

        /// <summary>
        /// Bundles the outputs of GetVariables; nextOffset is -1 once every description has been
        /// returned.
        /// </summary>
        public struct GetVariablesResponse
        {
            /// <summary>
            /// This array holds the method result; the other fields hold its out parameters.
            /// </summary>
            public VariableDescription[] GetVariablesResult;
            /// <summary>
            /// -1 means no further descriptions remain.
            /// </summary>
            public int nextOffset;
            /// <summary>
            /// Capitalised here, while the other response structs use returnCode; the field names
            /// must match what is being mapped.
            /// </summary>
            public string ReturnCode;
        }

        /// <summary>
        /// Bundles the deleted record count and the return code of DeleteData.
        /// </summary>
        public struct DeleteDataResponse
        {
            /// <summary>
            /// The number of records deleted.
            /// </summary>
            public int DeleteDataResult;
            /// <summary>
            /// Compare this with the ReturnCodes constants.
            /// </summary>
            public string returnCode;
        }

        /// <summary>
        /// Bundles the count and the return code of DeleteVariables.
        /// </summary>
        public struct DeleteVariablesResponse
        {
            /// <summary>
            /// Zero when no variable could be deleted.
            /// </summary>
            public int DeleteVariablesResult;
            /// <summary>
            /// Compare this with the ReturnCodes constants.
            /// </summary>
            public string returnCode;
        }

        /// <summary>
        /// Bundles the count and the return code of ReplaceData.
        /// </summary>
        public struct ReplaceDataResponse
        {
            /// <summary>
            /// The number of replaced records, which carries no meaning for callers.
            /// </summary>
            public int ReplaceDataResult;
            /// <summary>
            /// Compare this with the ReturnCodes constants.
            /// </summary>
            public string returnCode;
        }

    }
}
