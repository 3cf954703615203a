/*
 * Exposes one history API over a per-profile TorsaRix client plus optional raw and JSON database
 * clients that the provider hands in. The async data read and the save check the configuration's
 * raw flags on every call and fall back to the TorsaRix client when a flag is off or no raw client
 * was supplied. Every other method forwards its arguments and out values unchanged to the TorsaRix
 * client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Db.ServerAccess;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.Server.Shared.RawApi.Client;
using RALROVO.Db.V3.Client;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    /// <summary>
    /// Routes each history call to one of the injected clients; only data reads and saves may use
    /// the raw client, every other call goes to the JalmeDor client.
    /// </summary>
    internal class DbWrapperClient : IDisposable
    {
        /// <summary>
        /// The same configuration instance the provider holds, so routing follows whatever RawApi
        /// flags it carries when each call is made.
        /// </summary>
        private readonly DbWrapperClientConfiguration m_Configuration;
        /// <summary>
        /// Passed explicitly on each raw client call; the TorsaRix client gets its own credentials
        /// when the provider creates it.
        /// </summary>
        private readonly Credentials m_Credentials;
        private readonly TorsaRixClient m_TorsaRixClient;
        /// <summary>
        /// Null when the provider's raw flags are both off or the ping for this profile URL
        /// reported no raw support.
        /// </summary>
        private readonly RawApiClient m_RawApiDbClient;
        private readonly DbClient m_JsonApiDbClient;

        public DbWrapperClient(DbWrapperClientConfiguration configuration, Credentials credentials, TorsaRixClient torsaRixClient, RawApiClient rawApiDbClient, DbClient jsonApiDbClient)
        {
            m_Configuration = configuration;
            m_Credentials = credentials;
            m_TorsaRixClient = torsaRixClient;
            m_RawApiDbClient = rawApiDbClient;
            m_JsonApiDbClient = jsonApiDbClient;
        }

        /// <summary>
        /// Paging works through out values: pass the returned nextVariableOffset and
        /// nextValueOffset back in to read the next page.
        /// </summary>
        public MultipleValueRecord[] GetData(List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, out int nextVariableOffset, int valueOffset, int valueCount, out int nextValueOffset, out string returnCode)
        {
            // The synchronous paged read always uses the JalmeDor client, even when the raw client
            // is configured for reads.
            return m_TorsaRixClient.GetData(variableKeys, utcFrom, utcTo, variableOffset, variableCount, out nextVariableOffset, valueOffset, valueCount, out nextValueOffset, out returnCode);
        }

        public async Task<GetDataAsyncResult> GetDataAsync(List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount)
        {
            // Both checks are needed: with only SaveDataEnabled set, the provider still attaches a
            // raw client, yet this read must go to the TorsaRix client; with GetDataEnabled set
            // but a failed ping, the client is null.
            if (m_Configuration.RawApi.GetDataEnabled && m_RawApiDbClient != null)
            {
                // The raw client has no out parameters; paging offsets go in, and continuation
                // data comes back inside the result object.
                return await m_RawApiDbClient.GetData(m_Credentials, variableKeys, utcFrom, utcTo, variableOffset, variableCount, valueOffset, valueCount);
            }

            return await m_TorsaRixClient.GetDataAsync(variableKeys, utcFrom, utcTo, variableOffset, variableCount, valueOffset, valueCount);
        }

        public VariableAggregate[] GetTransformedData(AggregationRequest request, List<KeyValuePair[]> variableKeys, int variableOffset, int variableCount, out int nextVariableOffset, int intervalOffset, int intervalCount, out int nextIntervalOffset, out string returnCode)
        {
            return m_TorsaRixClient.GetTransformedData(request, variableKeys, variableOffset, variableCount, out nextVariableOffset, intervalOffset, intervalCount, out nextIntervalOffset, out returnCode);
        }

        public async Task<GetTransformedDataAsyncResult> GetTransformedDataAsync(AggregationRequest request, List<KeyValuePair[]> variableKeys)
        {
            return await m_TorsaRixClient.GetTransformedDataAsync(request, variableKeys);
        }

        public MultipleValueRecord[] GetParticularData(List<KeyValuePair[]> variableKeys, DateTime? referenceTime, ParticularDataSpecification dataSpecification, int variableOffset, int variableCount, out int nextVariableOffset, out string returnCode)
        {
            return m_TorsaRixClient.GetParticularData(variableKeys, referenceTime, dataSpecification, variableOffset, variableCount, out nextVariableOffset, out returnCode);
        }

        public async Task<MultipleValueRecord[]> GetParticularDataAsync(KeyValuePair[][] variableKeys, DateTime? referenceTime, ParticularDataSpecification dataSpecification)
        {
            return await m_TorsaRixClient.GetParticularDataAsync(variableKeys, referenceTime, dataSpecification);
        }

        public async Task<TorsaRixClient.GetVariablesResult> GetVariables(List<KeyValuePair[]> variableKeys)
        {
            return await m_TorsaRixClient.GetVariables(variableKeys);
        }

        public async Task<int> SaveDataAsync(ValueRecord[] records)
        {
            // Same rule as GetDataAsync but keyed on SaveDataEnabled, so reads and saves can be
            // switched to the raw API independently.
            if (m_Configuration.RawApi.SaveDataEnabled && m_RawApiDbClient != null)
            {
                return await m_RawApiDbClient.SaveData(m_Credentials, records);
            }

            return await m_TorsaRixClient.SaveDataAsync(records);
        }

        public async Task<DeleteDataResponse> DeleteData(List<KeyValuePair[]> variableKeys, DateTime from, DateTime to)
        {
            return await m_TorsaRixClient.DeleteData(variableKeys, from, to);
        }

        public async Task<DeleteVariablesResponse> DeleteVariables(List<KeyValuePair[]> variableKeys)
        {
            return await m_TorsaRixClient.DeleteVariables(variableKeys);
        }

        public async Task<ReplaceDataResponse> ReplaceDataAsync(List<KeyValuePair[]> variableKeys, DateTime from, DateTime to, ValueRecord[] records)
        {
            return await m_TorsaRixClient.ReplaceDataAsync(variableKeys, from, to, records);
        }

        /// <summary>
        /// Only the JalmeDor client is closed here; the raw and JSON clients are cached by the
        /// provider and shared, so closing them would break other wrappers.
        /// </summary>
        internal void Close()
        {
            m_TorsaRixClient.Close();
        }

        /// <summary>
        /// Disposes only the per-wrapper JalmeDor client, for the same reason as Close.
        /// </summary>
        public void Dispose()
        {
            m_TorsaRixClient.Dispose();
        }
    }
}
