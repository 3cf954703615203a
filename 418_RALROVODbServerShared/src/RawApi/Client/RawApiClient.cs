/*
 * Sends ping, get-data and save-data requests to a raw API server and turns the replies into
 * simple results. Each call builds a RawPayload and serializes it through the mapper into a
 * StreamPayloadContent that uses the compression chosen at construction. It then hands that
 * content to the DAO, reads the returned payload, and disposes the content in a finally block. The
 * constructor applies the same compression to the Accept-Encoding header of the DAO's HttpClient.
 * Disposing the client disposes the DAO and, through it, the HttpClient.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;

namespace RALROVO.Db.Server.Shared.RawApi.Client
{
    public class RawApiClient : IDisposable
    {
        private readonly RawApiDao m_RawApiDao;
        private readonly RawApiPayloadMapper m_RawApiPayloadMapper;
        private readonly TransportCompression m_Compression;
        private readonly ILogger m_Logger;
        /// <summary>
        /// The logger is optional. When it is null, status messages returned by SaveData are not
        /// logged.
        /// </summary>
        public RawApiClient(RawApiDao rawApiDao, RawApiPayloadMapper rawApiPayloadMapper, TransportCompression compression, ILogger logger = null)
        {
            m_RawApiDao = rawApiDao;
            m_RawApiPayloadMapper = rawApiPayloadMapper;
            m_Compression = compression;
            m_Logger = logger;

            // This changes the default request headers of the shared HttpClient, so it affects
            // every request sent through that HttpClient, not only those from this client.
            m_RawApiDao.SetAcceptEncoding(compression);
        }

        /// <summary>
        /// Credentials must be supplied even though the parameter defaults to null, because reading
        /// .Value on a null Credentials? throws InvalidOperationException. An empty baseUriString
        /// lets the DAO fall back to its own base URI or to HttpClient.BaseAddress.
        /// </summary>
        public async Task<bool> Ping(Credentials? credentials = null, string baseUriString = "")
        {
            RawPayload requestRawPayload = new RawPayload();

            RALROVO.Db.Server.Shared.RawApi.RawBody requestRawBody = new RawBody
            {
                Metadata = new PingRequest()
                {
                    Credentials = new RawKeys()
                    {
                        { "Name", credentials!.Value.Name! },
                        { "Password", credentials!.Value.Password! }
                    }
                }
            };

            requestRawPayload.Bodies.Add(requestRawBody);

            // closeSerializationStreamOnDispose must be false, because CreateHttpContent throws in
            // the other mode.
            StreamPayloadContent requestPayloadContent = new StreamPayloadContent(closeSerializationStreamOnDispose: false, m_Compression);

            try
            {
                m_RawApiPayloadMapper.Serialize(requestRawPayload, requestPayloadContent);

                RawPayload rawPayload = await m_RawApiDao.Ping(requestPayloadContent, baseUriString);

                // Returns true only for exactly one body whose metadata is a PingResponse. The
                // DAO's synthesized 404 status body, or a parsed error status body, yields false.
                if (rawPayload.Bodies.Count == 1 && (rawPayload.Bodies[0].Metadata as PingResponse) != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                // Disposing finishes the writer and deflate stream if that has not already
                // happened, and leaves the pooled serialization stream open.
                requestPayloadContent?.Dispose();
            }
        }
        /// <summary>
        /// Passes an empty base URI, so the DAO resolves the endpoint from its constructor base or
        /// from HttpClient.BaseAddress.
        /// </summary>
        public async Task<GetDataAsyncResult> GetData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount)
        {
            GetDataAsyncResult task = await GetData(credentials, variableKeys, utcFrom, utcTo, variableOffset, variableCount, valueOffset, valueCount, string.Empty);
            return task;
        }
        public async Task<GetDataAsyncResult> GetData(Credentials credentials, List<KeyValuePair[]> variableKeys, DateTime utcFrom, DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount, string baseUriString)
        {
            RawPayload requestRawPayload = m_RawApiPayloadMapper.PrepareGetDataRawPayload(credentials, variableKeys, utcFrom, utcTo, variableOffset, variableCount, valueOffset, valueCount);

            StreamPayloadContent requestPayloadContent = new StreamPayloadContent(closeSerializationStreamOnDispose: false, m_Compression);
            try
            {
                m_RawApiPayloadMapper.Serialize(requestRawPayload, requestPayloadContent);
                RawPayload rawPayload = await m_RawApiDao.GetData(requestPayloadContent, baseUriString);
                m_RawApiPayloadMapper.TryMapGetDataResponse(rawPayload, out GetDataAsyncResult asyncResult);
                return asyncResult;
            }
            finally
            {
                requestPayloadContent?.Dispose();
            }
        }

        public async Task<int> SaveData(Credentials credentials, IEnumerable<ValueRecord> data)
        {
            int task = await SaveData(credentials, data, string.Empty);
            return task;
        }

        public async Task<int> SaveData(Credentials credentials, IEnumerable<ValueRecord> data, string baseUriString)
        {
            RawPayload requestRawPayload = m_RawApiPayloadMapper.PrepareSaveDataRawPayload(credentials, data, "1");

            StreamPayloadContent streamPayloadContent = new StreamPayloadContent(closeSerializationStreamOnDispose: false, m_Compression);
            try
            {
                m_RawApiPayloadMapper.Serialize(requestRawPayload, streamPayloadContent);
                RawPayload rawPayload = await m_RawApiDao.SaveData(streamPayloadContent, baseUriString);

                // Sums SavedRecords across all response bodies. For example, two SaveDataResponse
                // bodies reporting 3 and 5 give 8. Status-only bodies add nothing.
                int savedRecords = 0;
                foreach (RawBody rawResultBodies in rawPayload.Bodies)
                {
                    // This check must come before the StatusMessageResponse branch, because
                    // SaveDataResponse derives from StatusMessageResponse and would otherwise be
                    // treated as an error status.
                    if (rawResultBodies.Metadata is SaveDataResponse saveMetadataResponse)
                    {
                        savedRecords += saveMetadataResponse.SavedRecords;
                    }
                    else if (rawResultBodies.Metadata is StatusMessageResponse statusMessage)
                    {
                        m_Logger?.LogError($"[RawApiClient#SaveData] Status: {statusMessage.Status} Message: {statusMessage.Message}");
                    }
                }
                // The DAO throws HttpRequestException for any non-OK status, so this point is
                // reached only after an OK response.
                return savedRecords;
            }
            finally
            {
                streamPayloadContent?.Dispose();
            }
        }

        /// <summary>
        /// The DAO disposes the HttpClient it was given, so any other user of that HttpClient loses
        /// it too.
        /// </summary>
        public void Dispose() => m_RawApiDao.Dispose();
    }
}
