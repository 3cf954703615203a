namespace RALROVO.SCADA.Client.V3
{    
    using RALROVO.Service.Client.ApiCaller;
    using RALROVO.Service.Client.Rest.V3;
    using RALROVO.Service.Shared;
    using RALROVO.Service.Shared.Rest.V3;
    using RALROVO.SCADA.Shared;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using RALROVO.Core.DI.ApplicationContext;
    using RALROVO.StatServer.Shared;

    /// <summary>
    /// Every operation below sends a typed request to a route under api/v3 and builds a new caller
    /// for each call. Nothing is kept between calls.
    /// </summary>
    public class SCADAClient : BaseClient<SCADAClientSettings>, ISCADAClient
    {
        public SCADAClient(IOptions<SCADAClientSettings> clientSettings, IApplicationContext applicationContext, IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory, IStatisticsService statisticsService)
            : base(clientSettings, applicationContext, httpClientFactory, loggerFactory, statisticsService)
        { }

        /// <summary>
        /// This constructor is for use without dependency injection. Everything but the settings
        /// may be left null and is passed to the base class as given.
        /// </summary>
        public SCADAClient(SCADAClientSettings clientSettings, IApplicationContext applicationContext = null, HttpClient httpClient = null, ILoggerFactory loggerFactory = null, IStatisticsService statisticsService = null)
            : base(clientSettings, applicationContext, httpClient, loggerFactory, statisticsService)
        { }

        #region Implementation BaseClient
        /// <inheritdoc cref="RALROVO.Service.Client.BaseClient.BaseClient{TClientOptions}.GetInfo" />
        protected override BaseClientInfo GetInfo()
        {
            // Identifies the service to the base client. The serialization converters come from
            // ApiInfo, not from the settings.
            return new BaseClientInfo
            {
                ServiceShortName = "SCADA",
                ServiceLongName = "SCADA",
                CallerSerializationConverters = ApiInfo.CallerSerializationConverters
            };
        }
        #endregion //Implementation BaseClient

        #region Implementation ISCADAClient

        /// <summary>   Executes the create alarm settings ApiCaller. </summary>
        /// <param name="request">          тело запроса. </param>
        /// <param name="cancellationToken"></param>
        /// <returns>   The asynchronous result that yields the CreateAlarmSettings_Execute_Result. </returns>
        public virtual async Task<ApiCallerResult<ResponseV3<CreateAlarmSettingsResponse>>> CreateAlarmSettings_Execute(RequestV3<CreateAlarmSettingsRequest> request, CancellationToken cancellationToken)
        {
            // The route is the fixed api/v3 prefix joined with the operation path, and changing
            // either part sends the call to a different endpoint. Every method passes the request
            // through FillUpRequest before the caller gets it, so a new method should do the same.
            var uri = UriTools.Join("api/v3", "create/alarm/settings");
            var result = await new ApiCallerV3Object<CreateAlarmSettingsRequest, CreateAlarmSettingsResponse>(m_ApiClient, uri, FillUpRequest(request), m_CallerSerializationOptions, cancellationToken)
                .ExecuteAsync();
            return result;
        }

        /// <summary>   Executes the delete alarm settings ApiCaller. </summary>
        /// <param name="request">тело запроса.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<ApiCallerResult<ResponseV3<DeleteAlarmSettingsResponse>>> DeleteAlarmSettings_Execute(RequestV3<DeleteAlarmSettingsRequest> request, CancellationToken cancellationToken)
        {
            // The operations differ only in route and in generic request and response types. Each
            // route must stay paired with its own request type.
            var uri = UriTools.Join("api/v3", "delete/alarm/settings");
            var result = await new ApiCallerV3Object<DeleteAlarmSettingsRequest, DeleteAlarmSettingsResponse>(m_ApiClient, uri, FillUpRequest(request), m_CallerSerializationOptions, cancellationToken)
                .ExecuteAsync();
            return result;
        }

        /// <summary>   Executes the get alarm settings ApiCaller. </summary>
        /// <param name="request">          тело запроса. </param>
        /// <param name="cancellationToken"></param>
        /// <returns>   The asynchronous result that yields the GetAlarmSettings_Execute_Result. </returns>
        public virtual async Task<ApiCallerResult<ResponseV3<IEnumerable<AmDatapointAlarmSettings>>>> GetAlarmSettings_Execute(RequestV3<GetAlarmSettingsRequest> request, CancellationToken cancellationToken)
        {
            var uri = UriTools.Join("api/v3", "get/alarm/settings");
            // This uses the collection caller rather than the object caller because the response
            // is a list of settings, not one object.
            var result = await new ApiCallerV3Collection<GetAlarmSettingsRequest, AmDatapointAlarmSettings>(m_ApiClient, uri, FillUpRequest(request), m_CallerSerializationOptions, cancellationToken)
                .ExecuteAsync();
            return result;
        }

        /// <summary>
        /// This is the reader form of GetAlarmSettings_Execute on the same route. The cancellation
        /// token is bound here, when the caller is built, not when the sequence is enumerated.
        /// </summary>
        public virtual IAsyncEnumerable<AmDatapointAlarmSettings> GetAlarmSettings_ReadAll(RequestV3<GetAlarmSettingsRequest> request, SCADACollectionReaderOptions options, CancellationToken cancellationToken)
        {
            var uri = UriTools.Join("api/v3", "get/alarm/settings");
            // With null options the reader gets null. Otherwise only Count is carried over, and
            // SkipItem is always null, so no skip callback is passed.
            var apiCallerCollection = new ApiCallerV3Collection<GetAlarmSettingsRequest, AmDatapointAlarmSettings>(m_ApiClient, uri, FillUpRequest(request), m_CallerSerializationOptions, cancellationToken);

            // Опции для взятия коллекции
            var apiCallerCollectionOptions = options != null ? new ApiCallerV3CollectionReaderOptions<AmDatapointAlarmSettings>
            {
                Count = options.Count,
                SkipItem = null
            } : null;

            // Берем коллекции
            return apiCallerCollection.ExecuteReader(apiCallerCollectionOptions);
        }

        /// <summary>   Executes the reset alarm settings ApiCaller. </summary>
        /// <param name="request">          тело запроса. </param>
        /// <param name="cancellationToken"></param>
        /// <returns>   The asynchronous result that yields the ResetAlarmSettings_Execute_Result. </returns>
        public virtual async Task<ApiCallerResult<ResponseV3<ResetAlarmSettingsResponse>>> ResetAlarmSettings_Execute(RequestV3<ResetAlarmSettingsRequest> request, CancellationToken cancellationToken)
        {
            var uri = UriTools.Join("api/v3", "reset/alarm/settings");
            var result = await new ApiCallerV3Object<ResetAlarmSettingsRequest, ResetAlarmSettingsResponse>(m_ApiClient, uri, FillUpRequest(request), m_CallerSerializationOptions, cancellationToken)
                .ExecuteAsync();
            return result;
        }

        /// <summary>   Executes the update alarm settings ApiCaller. </summary>
        /// <param name="request">тело запроса.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual async Task<ApiCallerResult<ResponseV3<UpdateAlarmSettingsResponse>>> UpdateAlarmSettings_Execute(RequestV3<UpdateAlarmSettingsRequest> request, CancellationToken cancellationToken)
        {
            var uri = UriTools.Join("api/v3", "update/alarm/settings");
            var result = await new ApiCallerV3Object<UpdateAlarmSettingsRequest, UpdateAlarmSettingsResponse>(m_ApiClient, uri, FillUpRequest(request), m_CallerSerializationOptions, cancellationToken)
                .ExecuteAsync();
            return result;
        }

        /// <summary>   Запрос обновления данных по тегам и событиям проекта. </summary>
        /// <param name="request">          тело запроса. </param>
        /// <param name="cancellationToken"></param>
        /// <returns>   The asynchronous result that yields the ReloadProjectData_Execute_Result. </returns>
        public virtual async Task<ApiCallerResult<ResponseV3<ReloadProjectDataResponse>>> ReloadProjectData_Execute(RequestV3<ReloadProjectDataRequest> request, CancellationToken cancellationToken)
        {
            // This reloads a project's tags and events. It is a separate route from
            // reload/project/properties below.
            var uri = UriTools.Join("api/v3", "reload/project/data");
            var result = await new ApiCallerV3Object<ReloadProjectDataRequest, ReloadProjectDataResponse>(m_ApiClient, uri, FillUpRequest(request), m_CallerSerializationOptions, cancellationToken)
                .ExecuteAsync();
            return result;
        }

        /// <summary>   Executes the reload project properties ApiCaller. </summary>
        /// <param name="request">          тело запроса. </param>
        /// <param name="cancellationToken"></param>
        /// <returns>   The asynchronous result that yields the ReloadProjectProperties_Execute_Result. </returns>
        public virtual async Task<ApiCallerResult<ResponseV3<ReloadProjectPropertiesResponse>>> ReloadProjectProperties_Execute(RequestV3<ReloadProjectPropertiesRequest> request, CancellationToken cancellationToken)
        {
            var uri = UriTools.Join("api/v3", "reload/project/properties");
            var result = await new ApiCallerV3Object<ReloadProjectPropertiesRequest, ReloadProjectPropertiesResponse>(m_ApiClient, uri, FillUpRequest(request), m_CallerSerializationOptions, cancellationToken)
                .ExecuteAsync();
            return result;
        }

        /// <summary>   Executes the start project ApiCaller. </summary>
        /// <param name="request">          тело запроса. </param>
        /// <param name="cancellationToken"></param>
        /// <returns>   The asynchronous result that yields the StartProject_Execute_Result. </returns>
        public virtual async Task<ApiCallerResult<ResponseV3<StartProjectResponse>>> StartProject_Execute(RequestV3<StartProjectRequest> request, CancellationToken cancellationToken)
        {
            // Start, stop and unload each go to their own route. This client imposes no order
            // between them, so any required sequence is up to the caller.
            var uri = UriTools.Join("api/v3", "start/project");
            var result = await new ApiCallerV3Object<StartProjectRequest, StartProjectResponse>(m_ApiClient, uri, FillUpRequest(request), m_CallerSerializationOptions, cancellationToken)
                .ExecuteAsync();
            return result;
        }

        /// <summary>   Executes the stop project ApiCaller. </summary>
        /// <param name="request">          тело запроса. </param>
        /// <param name="cancellationToken"></param>
        /// <returns>   The asynchronous result that yields the StopProject_Execute_Result. </returns>
        public virtual async Task<ApiCallerResult<ResponseV3<StopProjectResponse>>> StopProject_Execute(RequestV3<StopProjectRequest> request, CancellationToken cancellationToken)
        {
            var uri = UriTools.Join("api/v3", "stop/project");
            var result = await new ApiCallerV3Object<StopProjectRequest, StopProjectResponse>(m_ApiClient, uri, FillUpRequest(request), m_CallerSerializationOptions, cancellationToken)
                .ExecuteAsync();
            return result;
        }

        /// <summary>   Executes the unload project ApiCaller. </summary>
        /// <param name="request">          тело запроса. </param>
        /// <param name="cancellationToken"></param>
        /// <returns>   The asynchronous result that yields the UnloadProject_Execute_Result. </returns>
        public virtual async Task<ApiCallerResult<ResponseV3<UnloadProjectResponse>>> UnloadProject_Execute(RequestV3<UnloadProjectRequest> request, CancellationToken cancellationToken)
        {
            var uri = UriTools.Join("api/v3", "unload/project");
            var result = await new ApiCallerV3Object<UnloadProjectRequest, UnloadProjectResponse>(m_ApiClient, uri, FillUpRequest(request), m_CallerSerializationOptions, cancellationToken)
                .ExecuteAsync();
            return result;
        }

        #endregion //Implementation ISCADAClient

        #region Implementation - IDisposable

        /// <summary>
        /// This explicit IDisposable implementation forwards to the base Dispose, so disposing
        /// through the interface runs the same cleanup as the base class.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }

        #endregion Implementation - IDisposable
    }
}
