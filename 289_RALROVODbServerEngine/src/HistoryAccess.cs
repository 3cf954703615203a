/*
 * Exposes the history database as a WCF service by forwarding almost every operation unchanged to
 * one shared ServerImplementation held in m_Server. Paged reads come in two forms: synchronous
 * methods return the next offsets and a return code through out parameters, while the async forms
 * return a single result object instead, since C# async methods cannot have out parameters.
 * ReplaceData is the only operation that combines calls: it runs a delete and then a save.
 * ServerAlive, ClearDatabase and ResetServer answer with constants and never reach the server.
 */
using RALROVO.Db.Server.Shared;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Db.Server.Engine
{
    /// <summary>
    /// With a single instance and multiple concurrency, one HistoryAccess object serves every
    /// request at the same time, and nothing here locks, so concurrent calls reach m_Server in
    /// parallel. UseSynchronizationContext false keeps calls from being marshalled onto the host's
    /// synchronization context. IncludeExceptionDetailInFaults sends exception details back to
    /// clients inside faults, and AddressFilterMode Any accepts messages whatever their To address.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(
        Namespace = "http://dev.vendor.example/historydb",
        ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple,
        InstanceContextMode = System.ServiceModel.InstanceContextMode.Single,
        UseSynchronizationContext = false,
        IncludeExceptionDetailInFaults = true,
        Name = "HistoryDbAccessService",
        AddressFilterMode = System.ServiceModel.AddressFilterMode.Any)]
    public class HistoryAccess : IHistoryAccess
    {
        /// <summary>
        /// The only state in the class: it is assigned once in the constructor, never reassigned,
        /// and shared by all concurrent calls.
        /// </summary>
        private ServerImplementation m_Server;

        /// <summary>
        /// The server is stored without a null check, so a null argument only shows up as a
        /// NullReferenceException on the first forwarded call.
        /// </summary>
        public HistoryAccess(ServerImplementation server)
        {
            this.m_Server = server;
        }

        public int SaveData(Credentials credentials, List<ValueRecord> records)
        {
            return m_Server.SaveData(credentials, records);
        }

        public EnsureVariablesResult EnsureVariables(Credentials credentials, List<VariableDescription> variables)
        {
            return m_Server.EnsureVariables(credentials, variables);
        }

        public bool CheckCredentials(Credentials credentials)
        {
            return m_Server.CheckCredentials(credentials);
        }

        /// <summary>
        /// Answers true without touching m_Server, so it only shows that the service host is
        /// reachable, not that the engine behind it works.
        /// </summary>
        public bool ServerAlive()
        {
            return true;
        }

        /// <summary>
        /// Paging is handled entirely by the server: it reads offset and count and sets
        /// moreDataAvailable, so this method adds no bounds checks.
        /// </summary>
        public List<VariableDescription> GetAllVariables(Credentials credentials, int offset, int count,
            out bool moreDataAvailable)
        {
            return m_Server.GetAllVariables(credentials, offset, count, out moreDataAvailable);
        }

        public List<VariableDescription> GetVariables(Credentials credentials, List<KeyValuePair[]> variableKeys,
            int offset, int count, out int nextOffset, out string returnCode)
        {
            return m_Server.GetVariables(credentials, variableKeys, offset, count, out nextOffset, out returnCode);
        }

        public List<VariableStatistics> GetVariableStats(Credentials credentials, List<KeyValuePair[]> variableKeys,
            int offset, int count, out int nextOffset, out string returnCode)
        {
            return m_Server.GetVariableStats(credentials, variableKeys, offset, count, out nextOffset, out returnCode);
        }

        /// <summary>
        /// Takes no out parameters; the next offset and the return code travel inside the returned
        /// result object instead.
        /// </summary>
        public async Task<GetVariableStatsAsyncResult> GetVariableStatsAsync(Credentials credentials, List<KeyValuePair[]> variableKeys,
            int offset, int count)
        {
            return await m_Server.GetVariableStatsAsync(credentials, variableKeys, offset, count);
        }

        public List<MultipleValueRecord> GetData(Credentials credentials, List<KeyValuePair[]> variablesKey,
            DateTime utcFrom, DateTime utcTo,
            int variableOffset, int variableCount, out int nextVariableOffset,
            int valueOffset, int valueCount, out int nextValueOffset,
            out string returnCode)
        {
            return m_Server.GetData(credentials, variablesKey, utcFrom, utcTo,
                variableOffset, variableCount, out nextVariableOffset,
                valueOffset, valueCount, out nextValueOffset,
                out returnCode);
        }

        public async Task<GetDataAsyncResult> GetDataAsync(Credentials credentials, List<KeyValuePair[]> variablesKey,
            DateTime utcFrom, DateTime utcTo,
            int variableOffset, int variableCount, int valueOffset, int valueCount)
        {
            // This server overload takes one more argument than the synchronous GetData, and this
            // method passes null for it; the value count and the two offsets go through unchanged.
            return await m_Server.GetDataAsync(credentials, null, variablesKey, utcFrom, utcTo,
                variableOffset, variableCount, valueOffset, valueCount);
        }

        public List<MultipleValueRecord> GetParticularData(Credentials credentials, List<KeyValuePair[]> variableKeys,
            DateTime? referenceTime, ParticularDataSpecification dataSpecification,
            int variableOffset, int variableCount, out int nextVariableOffset, out string returnCode)
        {
            return m_Server.GetParticularData(credentials, variableKeys, referenceTime,
                dataSpecification,
                variableOffset, variableCount, out nextVariableOffset, out returnCode);
        }

        public async Task<GetParticularDataAsyncResult> GetParticularDataAsync(Credentials credentials, List<KeyValuePair[]> variableKeys,
            DateTime? referenceTime, ParticularDataSpecification dataSpecification,
            int variableOffset, int variableCount)
        {
            return await m_Server.GetParticularDataAsync(credentials, null, variableKeys, referenceTime,
                dataSpecification,
                variableOffset, variableCount);
        }

        public List<VariableAggregate> GetTransformedData(Credentials credentials,
            AggregationRequest request,
            List<KeyValuePair[]> variableKeys,
            int variableOffset, int variableCount, out int nextVariableOffset,
            int intervalOffset, int intervalCount, out int nextIntervalOffset,
            out string returnCode)
        {
            return m_Server.GetTransformedData(credentials, request, variableKeys,
                variableOffset, variableCount, out nextVariableOffset,
                intervalOffset, intervalCount, out nextIntervalOffset,
                out returnCode);
        }

        public async Task<GetTransformedDataAsyncResult> GetTransformedDataAsync(Credentials credentials,
            AggregationRequest request,
            List<KeyValuePair[]> variableKeys,
            int variableOffset, int variableCount,
            int intervalOffset, int intervalCount)
        {
            return await m_Server.GetTransformedDataAsync(credentials, request, variableKeys,
                variableOffset, variableCount,
                intervalOffset, intervalCount);
        }

        public int DeleteData(Credentials credentials, List<KeyValuePair[]> variableKeys,
            DateTime @from, DateTime to, out string returnCode)
        {
            // As in the async reads, null is passed for the server's extra second argument, and
            // the server's deleted count and return code are returned unchanged.
            return m_Server.DeleteData(credentials, null, variableKeys, from, to, out returnCode);
        }

        public int DeleteVariables(Credentials credentials, List<KeyValuePair[]> variableKeys,
            out string returnCode)
        {
            return m_Server.DeleteVariables(credentials, null, variableKeys, out returnCode);
        }

        /// <summary>The data of the variables between from and to is deleted, then the records are saved.</summary>
        public int ReplaceData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime from, DateTime to,
            List<ValueRecord> records, out string returnCode)
        {
            // A negative count from the delete stops the replace before anything is saved: the
            // method returns -1 and returnCode keeps the delete's code. A count of zero, as when
            // no data lies in the range, still goes on to the save.
            if (m_Server.DeleteData(credentials, null, variableKeys, from, to, out returnCode) < 0)
                return -1;
            // The caller gets only the save result and never the deleted count, while returnCode
            // still holds the code set by the delete.
            return m_Server.SaveData(credentials, records);
        }

        public int GetServerVersion()
        {
            return m_Server.GetServerVersion();
        }

        /// <summary>An operation of the older history API; this engine has none, so nothing is cleared.</summary>
        public bool ClearDatabase()
        {
            // Always false, with no call to the server.
            return false;
        }

        /// <summary>An operation of the older history API; this engine has none, so nothing is reset.</summary>
        public bool ResetServer(int daysInOneTable, int minVariablesInTable, int maxRecordsPerTable)
        {
            // The three sizing arguments are ignored, and false is always returned.
            return false;
        }

        public void WaitForQueues()
        {
            // Blocks the calling request until m_Server.WaitForQueues returns; nothing here adds a
            // timeout.
            m_Server.WaitForQueues();
        }

    }
}
