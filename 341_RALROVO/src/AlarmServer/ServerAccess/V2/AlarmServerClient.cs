using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ServiceModel;
using RALROVO.Core.RemoteAccess;
using System.IO;
using System.Xml;
using System.Net.Security;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.RemoteAccess;
using RALROVO.Core.Access.Client;
using System.Threading;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Extensions;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Storage;

namespace RALROVO.AlarmServer.ServerAccess.V2
{
    /// <summary>
    /// Alarm Server client.
    /// </summary>
    /// <remarks>This class is NOT thread safe! Every thread must create its own instance.</remarks>
    public class AlarmServerClient : GenericServerClient
    {
        /// <summary>
        /// Since this is intranet, you could transfer as much data as you want. It is better to lower down memory consumption on memory
        /// by setting reasonable value.
        /// </summary>
        private const int MaxHistoryChunkSize = 500;

        /// <summary>
        /// Unique Data-Id for asking about all changed states..
        /// </summary>
        private string m_GetStatesDataId;

        /// <summary>
        /// Unique Data-Id for asking about all changed metadatas.
        /// </summary>
        private string m_GetMetadataDataId;
        
        /// <summary>
        /// Base WCF client. This class is caller for it for all methods.
        /// </summary>
        private AlarmServerAccessClient m_BaseClient;

        #region Data Transfer

        /// <summary>
        /// Both relative URIs start with "/", so combining them with m_BaseUri always resolves from
        /// the host root, whatever path the base has.
        /// </summary>
        private const string ConfigurationRelativeUri = @"/sys/cfg";
        private const string ClientDataRelativeUri = @"/clients";
        private AlarmServerDataTransferManager m_DataTransfers;

        /// <summary>
        /// Context on which completion events are raised, or null to raise them on the worker thread.
        /// </summary>
        private SynchronizationContext m_SynchronizationContext;
      
        #region Events
        /// <summary>
        /// This event is fired when <see cref="M:AlarmServerClient.DownloadConfigurationAsync"/> is finished.
        /// </summary>
        public event EventHandler<ConfigurationDownloadCompletedEventArgs> ConfigurationDownloadCompleted;

        /// <summary>
        /// This event is fired when <see cref="M:AlarmServerClient.DownloadClientDataAsync"/> is finished.
        /// </summary>
        public event EventHandler<ClientDataDownloadCompletedEventArgs> ClientDataDownloadCompleted;
       
        /// <summary>
        /// This event is fired when <see cref="M:AlarmServerClient.UploadClientDataAsync"/> is finished.
        /// </summary>
        public event EventHandler<DataTransferCompletedEventArgs> ClientDataUploadCompleted;
        
        /// <summary>
        /// This event is fired when <see cref="M:AlarmServerClient.UploadConfigurationAsync"/>  is finished.
        /// </summary>
        public event EventHandler<DataTransferCompletedEventArgs> ConfigurationUploadCompleted;
       
        #endregion
        #endregion

        #region Client initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmServerClient" /> class.
        /// Useful when client configuration is <b>correct</b> placed in
        /// application/web configuration.
        /// </summary>
        /// <param name="endPointConfigurationName">Configuration name of the end point.</param>
        public AlarmServerClient(string endPointConfigurationName)
            : this(endPointConfigurationName, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmServerClient"/> class.
        /// Useful when client configuration is <b>correct</b> placed in
        /// application/web configuration.
        /// </summary>
        /// <param name="endPointConfigurationName">Configuration name of the end point.</param>
        /// <param name="useSynchronizationContext">if set to <c>true</c> [use synchronization context].</param>
        public AlarmServerClient(string endPointConfigurationName, bool useSynchronizationContext)
            : this(endPointConfigurationName, null, useSynchronizationContext)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmServerClient" /> class.
        /// Useful when you like to change server endpoint address on the fly.
        /// </summary>
        /// <param name="endPointConfigurationName">Configuration name of the end point.</param>
        /// <param name="serverUri">Address of end point.</param>
        /// <param name="useSynchronizationContext">if set to <c>true</c> [use synchronization context].</param>
        public AlarmServerClient(string endPointConfigurationName, Uri serverUri, bool useSynchronizationContext)
            : base(new Uri("http://localhost:8511/"))
        {
            // Each instance makes its own id once and sends it with every GetChangedStates
            // request. A new instance gets a new id. The states stream and the metadata stream use
            // separate ids.
            m_GetStatesDataId = XmlConvert.ToString(Guid.NewGuid());
            m_GetMetadataDataId = XmlConvert.ToString(Guid.NewGuid());

            if (useSynchronizationContext)
            {
                m_SynchronizationContext = SynchronizationContext.Current;
            }

            // The WCF client is built from the named endpoint in the application configuration.
            m_BaseClient = new AlarmServerAccessClient(endPointConfigurationName);

            // When serverUri is null, the address from the configuration is kept.
            if (serverUri != null)
            {
                // we will reset endpoint address if we need to load settings from another 
                // host.
                m_BaseClient.Endpoint.Address = new EndpointAddress(serverUri);
            }

            // This is assigned after the optional address override, so m_Endpoint always reflects
            // the address actually in use.
            m_Endpoint = m_BaseClient.Endpoint;
            // The transfer manager must exist before SubscribeEvents attaches handlers to it.
            m_DataTransfers = new AlarmServerDataTransferManager();
            SubscribeEvents();

            string uri = m_BaseClient.Endpoint.Address.Uri.AbsoluteUri;
            uri = uri.Substring(0, uri.Length - m_BaseClient.Endpoint.Address.Uri.AbsolutePath.Length);
            m_BaseUri = new Uri(uri);
        }

        /// <summary>
        /// This forwards the transfer manager's completion callbacks to this class's public events.
        /// </summary>
        private void SubscribeEvents()
        {
            m_DataTransfers.OnConfigurationDownloadCompleted += m_DataTransfers_OnConfigurationDownloadCompleted;
            m_DataTransfers.OnClientDataDownloadCompleted += m_DataTransfers_OnClientDataDownloadCompleted;
            m_DataTransfers.OnClientDataUploadCompleted += m_DataTransfers_OnClientDataUploadCompleted;
            m_DataTransfers.OnConfigurationUploadCompleted += m_DataTransfers_OnConfigurationUploadCompleted;
        }

        /// <summary>
        /// Raises an event on the captured synchronization context when there is one.
        /// </summary>
        private void RaiseEvent(Action raise)
        {
            SynchronizationContext context = m_SynchronizationContext;
            if (context != null)
                context.Post(state => raise(), null);
            else
                raise();
        }

        private void m_DataTransfers_OnConfigurationUploadCompleted(string transferId,
                                                                    DataTransferResult result)
        {
            // The event is raised only when it has subscribers. GetRawUserData unwraps the
            // SystemDataUserState built when the transfer started, so subscribers receive the
            // userState object they passed in.
            if (ConfigurationUploadCompleted != null)
            {
                DataTransferCompletedEventArgs e = new DataTransferCompletedEventArgs(result.Error,
                                                                                      result.Cancelled,
                                                                                      TransferUserStateWrapper.
                                                                                          GetRawUserData(
                                                                                              result.DataIdentification.
                                                                                                  UserStateWrapper
                                                                                              ),
                                                                                      transferId
                    );
                EventHandler<DataTransferCompletedEventArgs> handler = ConfigurationUploadCompleted;
                RaiseEvent(() => handler(this, e));
            }
        }

        private void m_DataTransfers_OnClientDataUploadCompleted(string transferId,
                                                                 DataTransferResult result)
        {
            if (ClientDataUploadCompleted != null)
            {
                DataTransferCompletedEventArgs e = new DataTransferCompletedEventArgs(result.Error,
                                                                                      result.Cancelled,
                                                                                      TransferUserStateWrapper.
                                                                                          GetRawUserData(
                                                                                              result.DataIdentification.
                                                                                                  UserStateWrapper
                                                                                              ),
                                                                                      transferId
                    );
                EventHandler<DataTransferCompletedEventArgs> handler = ClientDataUploadCompleted;
                RaiseEvent(() => handler(this, e));
            }
        }

        public void m_DataTransfers_OnClientDataDownloadCompleted(string transferId,
                                                                  DataTransferResult result)
        {
            if (ClientDataDownloadCompleted != null)
            {
                // The downloaded data is passed to subscribers as the transfer result reports it.
                ClientDataDownloadCompletedEventArgs e = new ClientDataDownloadCompletedEventArgs(result.Error,
                                                                                                  result.Cancelled,
                                                                                                  TransferUserStateWrapper.
                                                                                                      GetRawUserData(
                                                                                                          result.
                                                                                                              DataIdentification
                                                                                                              .
                                                                                                              UserStateWrapper
                                                                                                          ),
                                                                                                  transferId,
                                                                                                  result.Data);
                EventHandler<ClientDataDownloadCompletedEventArgs> handler = ClientDataDownloadCompleted;
                RaiseEvent(() => handler(this, e));
            }
        }

        private void m_DataTransfers_OnConfigurationDownloadCompleted(string transferId,
                                                                      DataTransferResult result)
        {
            if (ConfigurationDownloadCompleted != null)
            {
                // The data is cast with "as", so subscribers get null when the result's data is
                // not a ServerConfiguration, for example when an error or cancellation left no
                // data.
                ConfigurationDownloadCompletedEventArgs e = new ConfigurationDownloadCompletedEventArgs(result.Error,
                                                                                                        result.Cancelled
                                                                                                        ,
                                                                                                        TransferUserStateWrapper
                                                                                                            .
                                                                                                            GetRawUserData(
                                                                                                                result.
                                                                                                                    DataIdentification
                                                                                                                    .
                                                                                                                    UserStateWrapper
                                                                                                            ),
                                                                                                        transferId,
                                                                                                        result.Data as
                                                                                                        ServerConfiguration);
                EventHandler<ConfigurationDownloadCompletedEventArgs> handler = ConfigurationDownloadCompleted;
                RaiseEvent(() => handler(this, e));
            }
        }

        #endregion

        #region Get changes from server

        /// <summary>
        /// Gets the changed states of AlarmPoints.
        /// </summary>
        /// <param name="additionalParams">Additional parameters.</param>
        /// <returns>List of all changes or null when nothing changed.</returns>
        public AlarmRecord[] GetChangedStates(AdditionalParameter[] additionalParams)
        {            
            // Blocking on .Result wraps any failure, including the unwrapped detail exceptions, in
            // an AggregateException.
            return GetChangedStatesAsync(additionalParams).Result;            
        }

        /// <summary>
        /// Gets the changed states of AlarmPoints.
        /// </summary>
        /// <param name="additionalParams">Additional parameters.</param>
        /// <returns>List of all changes or null when nothing changed.</returns>
        public async Task<AlarmRecord[]> GetChangedStatesAsync(AdditionalParameter[] additionalParams)
        {
            List<AlarmRecord> result = null;
            // One request object, carrying the same data id, is reused for every round until the
            // server reports notFinishedYet as false.
            GetChangedStatesRequest request = new GetChangedStatesRequest(Credentials, additionalParams, m_GetStatesDataId);

            bool moreDataIsAvailible;
            do
            {
                var reggie = await m_BaseClient.GetChangedStatesAsync(request);

                if (reggie.GetChangedStatesResult != null)
                {
                    if (reggie.GetChangedStatesResult.Length > 0)
                    {
                        if (result == null)
                        {
                            result = new List<AlarmRecord>();
                        }
                        if (reggie.GetChangedStatesResult.Length == 1)
                        {
                            result.Add(reggie.GetChangedStatesResult[0]);
                        }
                        else
                        {
                            result.AddRange(reggie.GetChangedStatesResult);
                        }
                    }
                }

                // Rounds run one after another, and every round's records are appended in the
                // order received.
                moreDataIsAvailible = reggie.notFinishedYet;
            } while (moreDataIsAvailible);

            // When nothing changed this returns null, not an empty array. Callers must check for
            // null.
            if (result != null)
            {
                var tmpResult = result.ToArray();
                return tmpResult;
            }

            return null;
        }

        /// <summary>
        /// Gets the changed states since specified server's timestamp. Please note there is return value as output parameter.
        /// </summary>
        /// <param name="additionalParams">Additional parameters.</param>
        /// <param name="serverTimeStamp">Server timestamp.</param>
        /// <returns>List response of alarm records since <see cref="serverTimeStamp"/>.</returns>
        /// <remarks>If response is empty (<value>NULL</value> or <value>Zero length</value>), it does not necessary mean that no changes happened in database, but possibly <see cref="serverTimeStamp"/> was older then lifetime for closed AlarmPoints, hence records older then that timestamp are already erased on server. Please increase lifetime for closed AlarmPoints on server if this seems to happened frequently.</remarks>
        public AlarmRecord[] GetChangedStates(AdditionalParameter[] additionalParams, ref DateTime serverTimeStamp)
        {
            var result = GetChangedStatesSinceAsync(additionalParams, serverTimeStamp).Result;
            // The timestamp is written back through the ref parameter so the caller can pass it
            // unchanged to the next call.
            serverTimeStamp = result.ServerTimeStamp;
            return result.States;            
        }

        /// <summary>
        /// The structure represents result of GetChangedStatesSinceAsync.
        /// </summary>
        public struct GetChangedStatesSinceAsyncResult
        {
            public AlarmRecord[] States;
            public DateTime ServerTimeStamp;
        }

        /// <summary>
        /// Gets the changed states since specified server's timestamp.
        /// </summary>
        /// <param name="additionalParams">Additional parameters.</param>
        /// <param name="serverTimeStamp">Server timestamp.</param>
        /// <returns>List response of alarm records since <see cref="serverTimeStamp"/>.</returns>
        /// <remarks>If response is empty (<value>NULL</value> or <value>Zero length</value>), it does not necessary mean that no changes happened in database, but possibly <see cref="serverTimeStamp"/> was older then lifetime for closed AlarmPoints, hence records older then that timestamp are already erased on server. Please increase lifetime for closed AlarmPoints on server if this seems to happened frequently.</remarks>
        public async Task<GetChangedStatesSinceAsyncResult> GetChangedStatesSinceAsync(AdditionalParameter[] additionalParams, DateTime serverTimeStamp)
        {
            List<AlarmRecord> result = null;
            // The first request is sent with offset -1. After that, each response's nextOffset is
            // sent back.
            int offset = -1;
            // This keeps the smallest server timestamp seen across all pages. It starts at
            // DateTime.MaxValue so the first response always replaces it. The next call then
            // starts no later than the moment the first page was read. Records that changed while
            // paging are fetched again rather than skipped.
            DateTime firstServerTimeStamp = DateTime.MaxValue;
            do
            {
                // The page size for changed states is fixed at 1000, separately from
                // MaxHistoryChunkSize.
                GetChangedStatesSinceRequest request = new GetChangedStatesSinceRequest(Credentials, additionalParams,
                                                                    serverTimeStamp, offset, 1000);

                GetChangedStatesSinceResponse response = await m_BaseClient.GetChangedStatesSinceAsync(request);

                if (response.GetChangedStatesSinceResult != null)
                {
                    if (response.GetChangedStatesSinceResult.Length > 0)
                    {
                        if (result == null)
                        {
                            result = new List<AlarmRecord>();
                        }
                        if (response.GetChangedStatesSinceResult.Length == 1)
                        {
                            result.Add(response.GetChangedStatesSinceResult[0]);
                        }
                        else
                        {
                            result.AddRange(response.GetChangedStatesSinceResult);
                        }
                    }
                }

                if (response.serverTimeStamp < firstServerTimeStamp)
                {
                    firstServerTimeStamp = response.serverTimeStamp;
                }

                offset = response.nextOffset;
            } while (offset > 0);
            
            if (result != null)
            {
                var out1 = result.ToArray();

                return new GetChangedStatesSinceAsyncResult{States = out1, ServerTimeStamp = firstServerTimeStamp};
            }

            // When no page held records, States is null but ServerTimeStamp is still set from the
            // responses. At least one request is always made, so the timestamp comes from the
            // server.
            return new GetChangedStatesSinceAsyncResult{ServerTimeStamp = firstServerTimeStamp};           
        }

        /// <summary>
        /// This is a single page with no fault unwrapping. The caller drives offset and count, and
        /// reads nextOffset and serverTimeStamp from the raw response.
        /// </summary>
        public async Task<GetChangedStatesSinceResponse> GetChangedStatesSinceRawAsync(AdditionalParameter[] additionalParams, DateTime serverTimeStamp, int offset, int count)
        {
            GetChangedStatesSinceRequest request = new GetChangedStatesSinceRequest(Credentials, additionalParams, serverTimeStamp, offset, count);

            GetChangedStatesSinceResponse response = await m_BaseClient.GetChangedStatesSinceAsync(request);

            return response;
        }

        /// <summary>
        /// This is a single page of commands, with the same paging contract as
        /// GetChangedStatesSinceRawAsync.
        /// </summary>
        public async Task<GetCommandsSinceResponse> GetCommandsSinceRawAsync(AdditionalParameter[] additionalParams, DateTime serverTimeStamp, int offset, int count)
        {
            GetCommandsSinceRequest request = new GetCommandsSinceRequest(Credentials, additionalParams, serverTimeStamp, offset, count);

            GetCommandsSinceResponse response = await m_BaseClient.GetCommandsSinceAsync(request);

            return response;
        }

        #endregion

        #region Set changes on server

        /// <summary>
        /// Adds or updates alarm record for AlarmPoint. It is thread safe.
        /// </summary>
        /// <param name="alarmRecord">AlarmRecord which we are updating or adding new change.</param>
        public void SetAlarmChange(AlarmRecord alarmRecord)
        {            
            // Wait() wraps any failure from SetAlarmChangeAsync in an AggregateException.
            SetAlarmChangeAsync(alarmRecord).Wait();               
        }

        /// <summary>
        /// Adds or updates alarm record for AlarmPoint. It is thread safe.
        /// </summary>
        /// <param name="alarmRecord">AlarmRecord which we are updating or adding new change.</param>
        public async Task SetAlarmChangeAsync(AlarmRecord alarmRecord)
        {
            // Typed WCF faults are unwrapped so callers catch the plain .NET exception carried in
            // Detail. Any other fault type reaches the caller unchanged.
            try
            {
                await m_BaseClient.SetAlarmChangeAsync(Credentials, alarmRecord);                
            }
            catch (FaultException<ArgumentNullException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ArgumentException> ex)
            {
                throw ex.Detail;
            }
                catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }            
        }

        private async Task<OperationOnMultipleRecordsResult> SendSegmentedData<T>(T[] array, int maxSize, Func<ServerCredentials, T[],Task<OperationOnMultipleRecordsResult>> func)
        {
            // This is checked before any call, so a null or empty array never reaches the server.
            if (array == null || array.Length == 0)
            {
                throw new ArgumentException(@"NULL or empty alarmRecords list");
            }

            // Chunks are sent one at a time and in order. If a chunk throws, the earlier chunks
            // have already been sent, and their summed counts are lost with the exception.
            List<T[]> parts = CreateSegments(array, maxSize);
            OperationOnMultipleRecordsResult aggregateResult = new OperationOnMultipleRecordsResult();

            for (int i = 0; i < parts.Count; i++)
            {
                var partResult = await func(Credentials, parts[i]);
                // SuccessCount is summed across chunks. UnauthorizedAccess is OR-ed, so it is true
                // if any chunk reported it.
                aggregateResult.SuccessCount += partResult.SuccessCount;
                aggregateResult.UnauthorizedAccess |= partResult.UnauthorizedAccess;
            }

            return aggregateResult;
        }

        /// <summary>
        /// Adds or updates alarm record for AlarmPoint. It is thread safe.
        /// </summary>
        /// <param name="alarmRecords">List of AlarmRecords which we are updating or adding new change.</param>
        public OperationOnMultipleRecordsResult SetAlarmChanges(AlarmRecord[] alarmRecords)
        {
            return SetAlarmChangesAsync(alarmRecords).Result;  
        }

        /// <summary>
        /// Adds or updates alarm record for AlarmPoint. It is thread safe.
        /// </summary>
        /// <param name="alarmRecords">List of AlarmRecords which we are updating or adding new change.</param>
        public async Task<OperationOnMultipleRecordsResult> SetAlarmChangesAsync(AlarmRecord[] alarmRecords)
        {            
            // SetAlarmChangesAsync and SaveHistoryAsync unwrap only the null-argument, argument
            // and credential faults.
            try
            {
                return await SendSegmentedData(alarmRecords, MaxHistoryChunkSize, m_BaseClient.SetAlarmChangesAsync);
            }
            catch (FaultException<ArgumentNullException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ArgumentException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            {
                throw ex.Detail;
            }                       
        }

        /// <summary>
        /// This splits the array into copies of at most maxSize elements and leaves the source
        /// array untouched. For example, 1201 items with maxSize 500 give chunks of 500, 500 and
        /// 201. maxSize must be positive, because with 0 the start position never advances.
        /// </summary>
        private List<T[]> CreateSegments<T>(T[] array, int maxSize)
        {
            int start = 0;
            int totalLength = array.Length;
            int chunkLength;

            List<T[]> out1 = new List<T[]>();
            while(start < totalLength)
            {
                chunkLength = Math.Min(totalLength - start, maxSize);
                T[] dataSegment = new T[chunkLength];
                Array.Copy(array, start, dataSegment, 0, chunkLength);
                out1.Add(dataSegment);
                start += chunkLength;
            }
            return out1;
        }

        /// <summary>
        /// Saves history of alarm records in Server's history. It is thread safe.
        /// History of alarm records is saved in a same database table as history of values (for PIdb saving history)
        /// </summary>
        /// <param name="alarmRecords">List of AlarmRecords.</param>
        public OperationOnMultipleRecordsResult SaveHistory(AlarmRecord[] alarmRecords)
        {
            return SaveHistoryAsync(alarmRecords).Result;
        }

        /// <summary>
        /// Saves history of alarm records in Server's history. It is thread safe.
        /// History of alarm records is saved in a same database table as history of values (for PIdb saving history)
        /// </summary>
        /// <param name="alarmRecords">List of AlarmRecords.</param>
        public async Task<OperationOnMultipleRecordsResult> SaveHistoryAsync(AlarmRecord[] alarmRecords)
        {
            
            try
            {
                return await SendSegmentedData(alarmRecords, MaxHistoryChunkSize, m_BaseClient.SaveHistoryAsync);
            }
            catch (FaultException<ArgumentNullException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ArgumentException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            {
                throw ex.Detail;
            }
            
        }

        /// <summary>
        /// Adds or updates alarm record for AlarmPoint with impersonation. It is thread safe.
        /// </summary>
        /// <param name="alarmRecord">AlarmRecord which we are updating or adding new change.</param>
        /// <param name="impersonateUser">User to impersonat (user must exist in server's user data)</param>
        public void SetAlarmChangeAs(AlarmRecord alarmRecord, UserInfo impersonateUser)
        {            
            SetAlarmChangeAsAsync(alarmRecord, impersonateUser).Wait();            
        }

        /// <summary>
        /// Adds or updates alarm record for AlarmPoint with impersonation. It is thread safe.
        /// </summary>
        /// <param name="alarmRecord">AlarmRecord which we are updating or adding new change.</param>
        /// <param name="impersonateUser">User to impersonat (user must exist in server's user data)</param>
        public async Task SetAlarmChangeAsAsync(AlarmRecord alarmRecord, UserInfo impersonateUser)
        {            
            try
            {
                await m_BaseClient.SetAlarmChangeAsAsync(Credentials, impersonateUser, alarmRecord);                
            }
            catch (FaultException<ArgumentNullException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ArgumentException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }            
        }
        #endregion

        #region Get Alarm's history

        /// <summary>
        /// Gets the history of alarm point.
        /// </summary>
        /// <param name="alarmPointHistoryDefinition">The alarm point history definition.</param>
        /// <returns></returns>
        public AlarmRecord[] GetHistoryOfAlarmPoint(AlarmPointHistoryDefinition alarmPointHistoryDefinition)
        {
            return GetHistoryOfAlarmPointAsync(alarmPointHistoryDefinition).Result;
        }

        /// <summary>
        /// Gets the history of alarm point.
        /// </summary>
        /// <param name="alarmPointHistoryDefinition">The alarm point history definition.</param>
        /// <returns></returns>
        public async Task<AlarmRecord[]> GetHistoryOfAlarmPointAsync(AlarmPointHistoryDefinition alarmPointHistoryDefinition)
        {
            try
            {
                List<AlarmRecord> records = new List<AlarmRecord>();
                int offset = 0;
                // The request is built once and only its offset changes per page. The first page
                // is read at offset 0.
                GetHistoryOfAlarmPointRequest request = new GetHistoryOfAlarmPointRequest(Credentials,
                                                                        alarmPointHistoryDefinition,
                                                                        0,
                                                                        MaxHistoryChunkSize);

                do
                {
                    request.offset = offset;
                    GetHistoryOfAlarmPointResponse response = await m_BaseClient.GetHistoryOfAlarmPointAsync(request);

                    if (response.GetHistoryOfAlarmPointResult != null)
                    {
                        records.AddRange(response.GetHistoryOfAlarmPointResult);
                    }

                    offset = response.nextOffset;
                } while (offset >= 0);

                // This returns an empty array rather than null when there is no history.
                return records.ToArray();
            }
            catch (FaultException<ArgumentNullException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ArgumentException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }
        }

        public GetHistoryOfAlarmPointsResult GetHistoryOfAlarmPoints(String[] ids, DateTime from, DateTime to, int offset, int count)
        {
            return GetHistoryOfAlarmPointsAsync(ids, from, to, offset, count).Result;
        }

        /// <summary>
        /// This is a single call. Paging through offset and count is left to the caller.
        /// </summary>
        public async Task<GetHistoryOfAlarmPointsResult> GetHistoryOfAlarmPointsAsync(String[] ids, DateTime from, DateTime to, int offset, int count)
        {
            try
            {
                GetHistoryOfAlarmPointsResult aprs = await m_BaseClient.GetHistoryOfAlarmPointsAsync(Credentials, ids, from, to, offset, count);
                return aprs;
            }
            catch (FaultException<ArgumentNullException> ex)
            { throw ex.Detail; }
            catch (FaultException<ArgumentException> ex)
            { throw ex.Detail; }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            { throw ex.Detail; }
            catch (FaultException<UnauthorizedAccessException> ex)
            { throw ex.Detail; }
        }
        
        /// <summary>
        /// Gets the alarm records on the path. It is thread safe.
        /// </summary>
        /// <param name="treeHistoryDefinition">The tree history definition.</param>
        /// <returns>List of alarm records.</returns>
        public AlarmRecord[] GetHistoryOnPath(TreeHistoryDefinition treeHistoryDefinition)
        {
            return GetHistoryOnPathAsync(treeHistoryDefinition).Result;
        }

        /// <summary>
        /// Gets the alarm records on the path. It is thread safe.
        /// </summary>
        /// <param name="treeHistoryDefinition">The tree history definition.</param>
        /// <returns>List of alarm records.</returns>
        public async Task<AlarmRecord[]> GetHistoryOnPathAsync(TreeHistoryDefinition treeHistoryDefinition)
        {
            try
            {
                GetHistoryOnPathRequest req = new GetHistoryOnPathRequest(Credentials,
                    treeHistoryDefinition, 0, MaxHistoryChunkSize);
                // Paging here works as in GetHistoryOfAlarmPointAsync: it starts at offset 0, uses
                // pages of MaxHistoryChunkSize, and stops on a negative nextOffset.
                List<AlarmRecord> records = new List<AlarmRecord>();
                int offset = 0;
                
                do
                {
                    req.offset = offset;
                    GetHistoryOnPathResponse response = await m_BaseClient.GetHistoryOnPathAsync(req);

                    if (response.GetHistoryOnPathResult != null)
                    {
                        records.AddRange(response.GetHistoryOnPathResult);
                    }

                    offset = response.nextOffset;
                } while (offset >= 0);

                return records.ToArray();
            }
            catch (FaultException<ArgumentNullException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ArgumentException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }
        }

        /// <summary>
        /// This reads a single page. The caller supplies offset and count and must follow
        /// nextOffset itself.
        /// </summary>
        public async Task<GetHistoryOnPathResponse> GetHistoryOnPathAsync(TreeHistoryDefinition treeHistoryDefinition, int offset, int count)
        {
            try
            {
                GetHistoryOnPathRequest req = new GetHistoryOnPathRequest(Credentials,
                    treeHistoryDefinition, offset, count);
                
                return await m_BaseClient.GetHistoryOnPathAsync(req);
            }
            catch (FaultException<ArgumentNullException> ex)
            { throw ex.Detail; }
            catch (FaultException<ArgumentException> ex)
            { throw ex.Detail; }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            { throw ex.Detail; }
            catch (FaultException<UnauthorizedAccessException> ex)
            { throw ex.Detail; }
        }
        #endregion

        #region Metadata:: Set and remove

        /// <summary>
        /// Sets or updates metadata at some server's path.
        /// </summary>
        /// <param name="where">Path.</param>
        /// <param name="metadata">Metadata which we are setting or updating.</param>
        public void SetMetadata(PathDefinition where, MetadataItem[] metadata)
        {
            SetMetadataAsync(where, metadata).Wait();           
        }

        /// <summary>
        /// Sets or updates metadata at some server's path.
        /// </summary>
        /// <param name="where">Path.</param>
        /// <param name="metadata">Metadata which we are setting or updating.</param>
        public async Task SetMetadataAsync(PathDefinition where, MetadataItem[] metadata)
        {
            try
            {
                await m_BaseClient.SetMetadataAsync(Credentials, where, metadata);                
            }
            catch (FaultException<ArgumentNullException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ArgumentException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }            
        }

        /// <summary>
        /// Gets all changed metadata since last call of this method.
        /// </summary>
        /// <returns>List of metadata change items or null.</returns>
        public MetadataChangeItem[] GetChangedMetadata()
        {
            return GetChangedMetadataAsync().Result;
        }

        /// <summary>
        /// Gets all changed metadata since last call of this method.
        /// </summary>
        /// <returns>List of metadata change items or null.</returns>
        public async Task<MetadataChangeItem[]> GetChangedMetadataAsync()
        {
            List<MetadataChangeItem> items = null;
            // This is the same pattern as GetChangedStatesAsync, but with the metadata data id.
            // Rounds continue while notFinishedYet is true.
            GetChangedMetadataRequest request = new GetChangedMetadataRequest(Credentials, m_GetMetadataDataId);

            bool moreDataIsAvailable;

            do
            {
                var reggie = await m_BaseClient.GetChangedMetadataAsync(request);

                if (reggie.GetChangedMetadataResult != null)
                {
                    if (reggie.GetChangedMetadataResult.Length > 0)
                    {
                        if (items == null)
                        {
                            items = new List<MetadataChangeItem>();
                        }
                        if (reggie.GetChangedMetadataResult.Length == 1)
                        {
                            items.Add(reggie.GetChangedMetadataResult[0]);
                        }
                        else
                        {
                            items.AddRange(reggie.GetChangedMetadataResult);
                        }
                    }
                }

                moreDataIsAvailable = reggie.notFinishedYet;
            } while (moreDataIsAvailable);

            // When no round returned items this returns null, not an empty array.
            if (items != null)
            {
                var changedItems = items.ToArray();
                return changedItems;
            }

            return null;
        }

        /// <summary>
        /// Removes all metadata from server at specified Path and a list of keys in metadata.
        /// </summary>
        /// <param name="where">Path.</param>
        /// <param name="keys">List of keys in metadata which we are removing.</param>
        public void RemoveMetadata(PathDefinition where, string[] keys)
        {
            // This calls the WCF client directly, so faults are not unwrapped the way
            // RemoveMetadataAsync unwraps them, and they arrive wrapped in an AggregateException.
            m_BaseClient.RemoveMetadataAsync(Credentials, where, keys).Wait();
        }

        /// <summary>
        /// Removes all metadata from server at specified Path and a list of keys in metadata.
        /// </summary>
        /// <param name="where">Path.</param>
        /// <param name="keys">List of keys in metadata which we are removing.</param>
        public async Task RemoveMetadataAsync(PathDefinition where, string[] keys)
        {
            try
            {
                await m_BaseClient.RemoveMetadataAsync(Credentials, where, keys);                
            }
            catch (FaultException<ArgumentNullException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ArgumentException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }
        }

        #endregion       

        #region Persistent data

        /// <summary>
        /// Gets the metadata of persistent data in Server.
        /// </summary>
        /// <param name="dataId">Persistent data's ID.</param>
        /// <returns>Metadata or null.</returns>
        public Metadata GetMetadataOfPersistentData(DataId dataId)
        {
            return GetMetadataOfPersistentDataAsync(dataId).Result;
        }

        /// <summary>
        /// Gets the metadata of persistent data in Server.
        /// </summary>
        /// <param name="dataId">Persistent data's ID.</param>
        /// <returns>Metadata or null.</returns>
        public async Task<Metadata> GetMetadataOfPersistentDataAsync(DataId dataId)
        {
            try
            {
                return await m_BaseClient.GetMetadataOfPersistentDataAsync(Credentials, dataId);
            }
            catch (FaultException<ArgumentNullException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ArgumentException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<UnauthorizedAccessException> ex)
            {
                throw ex.Detail;
            }            
        }
        #endregion

        #region Server information

        /// <summary>
        /// Gets the version of server.
        /// </summary>
        /// <returns></returns>
        public int GetServerVersion()
        {
           return GetServerVersionAsync().Result;
        }

        /// <summary>
        /// Gets the version of server.
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetServerVersionAsync()
        {
            // The version call sends no credentials and unwraps no faults.
            return await m_BaseClient.GetServerVersionAsync();            
        }

        /// <summary>
        /// Gets various information about server.
        /// </summary>
        /// <returns>Information about server.</returns>
        public ServerInfo GetServerInfo()
        {
            return GetServerInfoAsync().Result;
        }

        /// <summary>
        /// Gets various information about server.
        /// </summary>
        /// <returns>Information about server.</returns>
        public async Task<ServerInfo> GetServerInfoAsync()
        {
            // Only the credential fault is unwrapped here, because the call takes no other
            // arguments.
            try
            {
                return await m_BaseClient.GetServerInfoAsync(Credentials);                
            }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            {
                throw ex.Detail;
            }
        }

        /// <summary>
        /// Gets various information about server. Optionally, report client's activity.
        /// </summary>
        /// <returns>Information about server.</returns>
        public ServerInfo GetServerInfoAndReportActivity(string submitterInstanceId, int prolongationPeriod)
        {
            return GetServerInfoAndReportActivityAsync(submitterInstanceId, prolongationPeriod).Result;
        }

        /// <summary>
        /// Gets various information about server. Optionally, report client's activity.
        /// </summary>
        /// <returns>Information about server.</returns>
        public async Task<ServerInfo> GetServerInfoAndReportActivityAsync(string submitterInstanceId, int prolongationPeriod)
        {
            try
            {
                return await m_BaseClient.GetServerInfoAndReportActivityAsync(Credentials, submitterInstanceId, prolongationPeriod);                
            }
            catch (FaultException<ArgumentNullException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<ArgumentException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<System.Security.Authentication.InvalidCredentialException> ex)
            {
                throw ex.Detail;
            }            
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Aborts this instance.
        /// </summary>
        public void Abort()
        {
            // Abort tears down only the WCF client, without the graceful close that Dispose
            // performs.
            m_BaseClient.Abort();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The transfer manager is closed before the WCF client. Both are closed only on an
            // explicit dispose, never from finalization.
            if (disposing)
            {
                m_DataTransfers.Close();
                m_BaseClient.Close();
            }
        }

        #endregion
        #region Client download and upload

        #region Client data download
        /// <summary>
        /// This returns the transfer id at once. Completion is reported through
        /// ClientDataDownloadCompleted with the same id, and the userState is wrapped so the
        /// handler can unwrap it.
        /// </summary>
        public string DownloadClientDataAsync(DataId dataId, AsyncReadFromStreamDelegate asyncReader,
            DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, TransferCompression compression, object userState)
        {
            Dictionary<string, string> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(Credentials);
            // The data id travels as a Base64 header next to the credential headers. It is added
            // after the credentials, into the same dictionary.
            extraHeaders.Add(@"RALROVO.dataId", dataId.EncodeToBase64());

            return TransferAsync(ClientDataRelativeUri, new SystemDataUserState(SystemDataType.DownloadClientData, null, userState),
                asyncReader, null, progressAndCancellationCallback, compression, extraHeaders);
        }

        public void DownloadClientData(DataId dataId, TransferCompression compression, SyncReadFromStreamDelegate reader)
        {
            Dictionary<string, string> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(Credentials);
            extraHeaders.Add(@"RALROVO.dataId", dataId.EncodeToBase64());

            // TransferSync returns the failure instead of throwing it, so it is rethrown here. A
            // null result means success.
            Exception transferResult = TransferSync(ClientDataRelativeUri, reader, null, compression, extraHeaders);
            if (transferResult != null)
                throw transferResult;
        }
        #endregion

        #region Configuration Download

        /// <summary>
        /// Configuration transfers always use Deflate compression. The reader parses the stream
        /// into a ServerConfiguration.
        /// </summary>
        public string DownloadConfigurationAsync(DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, object userState)
        {
            Dictionary<string, string> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(Credentials);

            return TransferAsync(ConfigurationRelativeUri, new SystemDataUserState(SystemDataType.DownloadConfiguration, null, userState),
                (stream, userData) => ServerConfiguration.Load(stream),
                null, progressAndCancellationCallback, TransferCompression.Deflate, extraHeaders);
        }
        
        /// <summary>
        /// Downloads the configuration synchronously.
        /// </summary>
        public ServerConfiguration DownloadConfiguration()
        {
            Dictionary<string, string> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(Credentials);

            // The configuration is assigned inside the reader callback. It remains null if the
            // transfer ends without the reader running and without an error.
            ServerConfiguration configuration = null;
            Exception transferResult = TransferSync(ConfigurationRelativeUri,
                stream => { configuration = ServerConfiguration.Load(stream); }, null, TransferCompression.Deflate,
                extraHeaders);
            if (transferResult != null)
            {
                throw transferResult;
            }


            return configuration;
        }
        #endregion

        /// <summary>
        /// Adds the data transfer extra headers.
        /// </summary>
        /// <param name="dataId">The data id.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="extraHeaders">The extra headers.</param>
        private static void AddDataTransferExtraHeaders(ref DataId dataId, ref MetadataClientPart metadata, Dictionary<string, string> extraHeaders)
        {
            // Dictionary.Add throws if the same key is already present.
            extraHeaders.Add(@"RALROVO.dataId", dataId.EncodeToBase64());
            // The description header is sent only when a description exists. It is Base64-encoded
            // so arbitrary text fits into a header value.
            if (metadata.Description != null)
            {
                extraHeaders.Add(@"RALROVO.dataDescription", WebServerUtilities.ConvertToSafeBase64(metadata.Description));
            }
        }

        /// <summary>
        /// Uploads the client data asynchronously.
        /// </summary>
        /// <param name="dataId">The data id.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="content">The content.</param>
        /// <param name="progressAndCancellationCallback">The progress and cancellation callback.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="userState">State of the user.</param>
        /// <returns></returns>
        public string UploadClientDataAsync(DataId dataId, MetadataClientPart metadata, Stream content,
            DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, TransferCompression compression, object userState)
        {
            // The stream is copied only when the transfer writes its body. It must therefore stay
            // open and unread by others until ClientDataUploadCompleted fires.
            return UploadClientDataAsync(dataId, metadata, (stream, ud) => content.CopyStream(stream), progressAndCancellationCallback, compression, userState);
        }

        public string UploadClientDataAsync(DataId dataId, MetadataClientPart metadata, AsyncWriteToStreamDelegate asyncWriter,
            DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, TransferCompression compression, object userState)
        {
            Dictionary<string, string> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(Credentials);
            AddDataTransferExtraHeaders(ref dataId, ref metadata, extraHeaders);

            return TransferAsync(ClientDataRelativeUri, new SystemDataUserState(SystemDataType.UploadClientData, null, userState),
                null, asyncWriter, progressAndCancellationCallback, compression, extraHeaders);
        }
        /// <summary>
        /// Uploads the client data.
        /// </summary>
        /// <param name="dataId">The data id.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="content">The content.</param>
        /// <param name="compression">The compression.</param>
        public void UploadClientData(DataId dataId, MetadataClientPart metadata, Stream content, TransferCompression compression)
        {
            // The stream is copied inside the synchronous transfer, so it only needs to stay open
            // for the duration of this call.
            UploadClientData(dataId, metadata, (stream) => content.CopyStream(stream), compression);
        }

        public void UploadClientData(DataId dataId, MetadataClientPart metadata, SyncWriteToStreamDelegate syncWriter, TransferCompression compression)
        {
            Dictionary<string, string> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(Credentials);
            AddDataTransferExtraHeaders(ref dataId, ref metadata, extraHeaders);

            Exception transferResult = TransferSync(ClientDataRelativeUri, null, syncWriter, compression, extraHeaders);
            if (transferResult != null)
                throw transferResult;
        }

        /// <summary>
        /// The configuration is saved inside the writer callback when the transfer runs, not at
        /// this call. Changes made to it before then may be sent.
        /// </summary>
        public string UploadConfigurationAsync(ServerConfiguration configuration,
            DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, object userState)
        {
            Dictionary<string, string> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(Credentials);

            return TransferAsync(ConfigurationRelativeUri, new SystemDataUserState(SystemDataType.UploadConfiguration, null, userState), null,
                (stream, ud) => configuration.Save(stream, null), progressAndCancellationCallback,
                TransferCompression.Deflate,
                extraHeaders);
        }

        /// <summary>
        /// Uploads the configuration.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public void UploadConfiguration(ServerConfiguration configuration)
        {
            Dictionary<string, string> extraHeaders = DataTransferManager.CreateCredentialsExtraHeaders(Credentials);

            // Configuration uploads always use Deflate compression, matching the download.
            Exception transferResult = TransferSync(ConfigurationRelativeUri, null,
                stream => configuration.Save(stream, null), TransferCompression.Deflate, extraHeaders);

            if (transferResult != null)
                throw transferResult;
        }

        /// <summary>
        /// The wrapper is passed both inside DataIdentification and as the transfer's user state.
        /// The completion handlers read it back from DataIdentification.
        /// </summary>
        private String TransferAsync(string relativeUri, TransferUserStateWrapper userStateWrapper, AsyncReadFromStreamDelegate asyncReader,
            AsyncWriteToStreamDelegate asyncWriter, DataTransferProgressAndCancellationDelegate progressAndCancellationCallback, TransferCompression compression, IDictionary<string, string> extraHeaders)
        {
            Uri uri = new Uri(m_BaseUri, relativeUri);

            return m_DataTransfers.StartTransfer(new DataIdentification(uri, userStateWrapper), asyncReader, asyncWriter,
                progressAndCancellationCallback, userStateWrapper, compression, extraHeaders);
        }

        private Exception TransferSync(string relativeUri, SyncReadFromStreamDelegate syncReader,
                                       SyncWriteToStreamDelegate syncWriter,
                                       TransferCompression compression,
                                       IDictionary<string, string> extraHeaders)
        {
            Uri uri = new Uri(m_BaseUri, relativeUri);
            // When both a reader and a writer are given, the reader wins and the writer is
            // ignored.
            if (syncReader != null)
            {
                // Synchronous transfers carry no user state, because no completion event is raised
                // for them.
                return DataTransferManager.TransferSynchronously(
                 new DataIdentification(uri, null),
                 syncReader, compression, extraHeaders);
            }
            else if (syncWriter != null)
            {
                return DataTransferManager.TransferSynchronously(
                    new DataIdentification(uri, null),
                    null, syncWriter, compression, extraHeaders);
            }
            else
            {
                // This exception is returned rather than thrown. Each caller throws whatever
                // TransferSync returns.
                return new ArgumentException("reader or writer must be defined");
            }
        }

        #endregion

    }
}
