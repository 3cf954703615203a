/*
 * Defines the WCF service contract through which clients store, query and delete historical
 * variable data. Variables are identified by arrays of KeyValuePair, and most operations take
 * Credentials and report status as a code string from ReturnCodes. Queries are paged: a caller
 * passes an offset and count and receives the offset for the next call, which DataReader loops on
 * until it turns negative. Each Async operation takes the same inputs as its synchronous twin
 * minus the out parameters and returns a result struct holding the list, next offsets and return
 * code instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace RALROVO.Db.Server.Shared
{
    /// <summary>
    /// Clients may use sessions but are not required to; the contract name and namespace set the
    /// identity seen by remote callers, independently of the C# interface name.
    /// </summary>
    [ServiceContract(Name="HistoryDbAccess",
                     SessionMode=SessionMode.Allowed,
                     Namespace="http://dev.history.example/esgdb"
                    )]
    public interface IHistoryAccess
    {
        /// <summary>
        /// Explicit Name values fix each operation's name on the wire, so renaming a C# method
        /// keeps the contract, while changing a Name breaks existing clients; each Async variant
        /// carries its own distinct name.
        /// </summary>
        [OperationContract(Name = "SaveData")]
        int SaveData(Credentials credentials, List<ValueRecord> records);

        [OperationContract(Name = "EnsureVariables")]
        EnsureVariablesResult EnsureVariables(Credentials credentials, List<VariableDescription> variables);

        /// <summary>
        /// GetData pages on two axes: variables by variableOffset and variableCount, and values
        /// within them by valueOffset and valueCount, returning both next offsets.
        /// </summary>
        [OperationContract(Name = "GetData")]
        List<MultipleValueRecord> GetData(Credentials credentials, List<KeyValuePair[]> variablesKey, DateTime utcFrom, DateTime utcTo,
            int variableOffset, int variableCount, out int nextVariableOffset, int valueOffset, int valueCount, out int nextValueOffset,
            out string returnCode);

        [OperationContract(Name = "GetDataAsync")]
        Task<GetDataAsyncResult> GetDataAsync(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo,
            int variableOffset, int variableCount, int valueOffset, int valueCount);

        [OperationContract(Name = "GetParticularData")]
        List<MultipleValueRecord> GetParticularData(Credentials credentials, List<KeyValuePair[]> variableKeys,
            DateTime? referenceTime, ParticularDataSpecification dataSpecification, int variableOffset, int variableCount,
            out int nextVariableOffset, out string returnCode);

        [OperationContract(Name = "GetParticularDataAsync")]
        Task<GetParticularDataAsyncResult> GetParticularDataAsync(Credentials credentials, List<KeyValuePair[]> variableKeys,
            DateTime? referenceTime, ParticularDataSpecification dataSpecification, int variableOffset, int variableCount);

        /// <summary>
        /// Aggregation settings arrive in AggregationRequest; results page by variable and by
        /// interval, each with its own next offset.
        /// </summary>
        [OperationContract(Name = "GetTransformedData")]
        List<VariableAggregate> GetTransformedData(Credentials credentials, AggregationRequest request, List<KeyValuePair[]> variableKeys,
            int variableOffset, int variableCount, out int nextVariableOffset, int intervalOffset, int intervalCount, out int nextIntervalOffset,
            out string returnCode);

        [OperationContract(Name = "GetTransformedDataAsync")]
        Task<GetTransformedDataAsyncResult> GetTransformedDataAsync(Credentials credentials, AggregationRequest request, List<KeyValuePair[]> variableKeys,
            int variableOffset, int variableCount, int intervalOffset, int intervalCount);

        [OperationContract(Name = "CheckCredentials")]
        bool CheckCredentials(Credentials credentials);

        [OperationContract(Name = "ServerAlive")]
        bool ServerAlive();

        /// <summary>
        /// Reports paging with a flag rather than a next offset, unlike GetVariables.
        /// </summary>
        [Obsolete]
        [OperationContract(Name = "GetAllVariables")]
        List<VariableDescription> GetAllVariables(Credentials credentials, int offset, int count, out bool moreDataAvailable);

        [OperationContract(Name = "GetVariables")]
        List<VariableDescription> GetVariables(Credentials credentials, List<KeyValuePair[]> variableKeys, int offset, int count,
            out int nextOffset, out string returnCode);

        [OperationContract(Name = "GetVariableStats")]
        List<VariableStatistics> GetVariableStats(Credentials credentials, List<KeyValuePair[]> variableKeys, int offset,
            int count, out int nextOffset, out string returnCode);

        [OperationContract(Name = "GetVariableStatsAsync")]
        Task<GetVariableStatsAsyncResult> GetVariableStatsAsync(Credentials credentials, List<KeyValuePair[]> variableKeys, int offset,
            int count);

        [OperationContract(Name = "DeleteData")]
        int DeleteData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime from, DateTime to, out string returnCode);

        [OperationContract(Name = "DeleteVariables")]
        int DeleteVariables(Credentials credentials, List<KeyValuePair[]> variableKeys, out string returnCode);

        /// <summary>
        /// With no Name set, the operation's wire name is the method name.
        /// </summary>
        [OperationContract]
        int GetServerVersion();
    }

    /// <summary>
    /// Chooses which single value per variable GetParticularData returns; the members phrased
    /// against a reference time compare with its referenceTime argument.
    /// </summary>
    public enum ParticularDataSpecification
    {
        MinTimestamp,
        MaxTimestamp,
        FirstLessThanReferenceDateTime,
        FirstLessThanOrEqualThanReferenceTime,
        FirstGreaterThanReferenceDateTime,
        FirstGreaterThanOrEqualThanReferenceTime,
        MaxGoodThroughTime
    }

    public enum MetadataValueMatch
    {
        ValuesUnion,
        ValuesIntersection
    }

}
