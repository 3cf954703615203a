using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.DS3.Shared;
using RALROVO.Service.Client.ApiCaller;
using ApiClient = RALROVO.Service.Client.ApiCaller.Newtonsoft.ApiClient;
using ApiClientSettings = RALROVO.Service.Client.ApiCaller.Newtonsoft.ApiClientSettings;
using RALROVO.Service.Client.Rest.V3;
using RALROVO.Service.Shared.Rest.V3;
#pragma warning disable CS1591

namespace RALROVO.DS3.Client
{
    /// <summary>
    /// This is a thin client with one method per service endpoint. Each method builds a fresh
    /// caller with its own request and cancellation token. The _Execute variants return one result;
    /// the _ReadAll variants return an enumerable built from paged collection responses.
    /// </summary>
    public class DS3Client: IDS3Client
    {
        // fields
        private readonly ApiClient m_ApiClient;
        /// <summary>
        /// These options are created once in the constructor and passed to every caller, so all
        /// requests share the same converters.
        /// </summary>
        private readonly JsonSerializerOptions m_CallerSerializationOptions;


        /// <summary>
        /// This constructor makes no network call; it only assembles the client and the serializer
        /// options. Requests start with the first method call.
        /// </summary>
        public DS3Client(DS3ClientSettings settings)
        {
            // One ApiClient is built per DS3Client and is shared by every caller this class
            // creates. Settings must not be null, because each property is read directly. Whether
            // the custom HttpClient is disposed follows settings.DisposeCustomHttpClient.
            m_ApiClient = new ApiClient(new ApiClientSettings {
                CustomHttpClient = settings.CustomHttpClient,
                ServiceShortName = "DS3",
                ServiceLongName = "DS3",
                ServiceBaseUri = settings.ServiceBaseUri,
                ServiceId = settings.ServiceId,
                LoggerFactory = settings.LoggerFactory,
                StatisticsService = settings.StatisticsService,
                DisposeCustomHttpClient = settings.DisposeCustomHttpClient,
            } );

            // The serializer options are built once and reused by every caller. Building them per
            // call would repeat converter setup on each request.
            m_CallerSerializationOptions = ApiV3Helper.CreateJsonOptions( DS3ApiInfo.CallerSerializationConverters );
        }


        /// <summary>
        /// Create a caller that permits a client to send a bunch of requests in a sequence. This is useful when some request/call must be performed
        /// before the next one can be requested (for example Login-Logout calls). Be sure to dispose as soon as all calls are executed.
        /// </summary>
        /// <param name="sharedCredentials">These credentials are used for all requests in the sequence.
        /// If you specify individual credentials for some request, the request's credentials have a precedence before these credentials.</param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public DS3SequenceCaller CreateSequenceCaller( ServerCredentialsV3 sharedCredentials, SequenceRequestOptions options, CancellationToken cancellationToken = default)
        {
            // The sequence endpoint receives all calls made through the returned caller. Shared
            // credentials apply to each call unless that request carries its own.
            var callerRelativeUri = UriTools.Join( "api", "sequence" );

            // The cancellation token is captured here and governs every call in the sequence, not
            // only the first one.
            var caller = new ApiCallerV3Sequence
                (
                m_ApiClient,
                callerRelativeUri,
                sharedCredentials,
                m_CallerSerializationOptions,
                options,
                cancellationToken
                );

            // DS3SequenceCaller wraps the caller; dispose it once all calls in the sequence have
            // run.
            return new DS3SequenceCaller( caller );
        }


        /// <summary>
        /// Dump DS3 data to binary stream. If you use timestamp or checkpoint name, you must flush all data in the cache first.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<DumpDataResponse>>> DumpData_Execute(RequestV3<DumpDataRequest> request, CancellationToken cancellationToken = default)
        {
            // Admin endpoints sit under "admin/". The relative URI is joined onto the "api" root
            // and then resolved by ApiClient against ServiceBaseUri.
            string callerRelativeUri = UriTools.Join( "api", "admin/dump/data" );

            // This uses the object caller because the response is a single DumpDataResponse, not a
            // collection.
            var apiCaller = new ApiCallerV3Object<DumpDataRequest, DumpDataResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // ApiCallerResult wraps the response, so the caller checks that result rather than
            // relying on an exception for service errors.
            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Reset deleted (mark as null) cache items. If you use timestamp, you must flush all data in the cache first.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<ResetCacheResponse>>> ResetCache_Execute(RequestV3<ResetCacheRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "admin/reset/cache" );

            var apiCaller = new ApiCallerV3Object<ResetCacheRequest, ResetCacheResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Clear all caches managed by the specific service.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<ClearCacheResponse>>> ClearCache_Execute(RequestV3<ClearCacheRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "admin/clear/cache" );

            var apiCaller = new ApiCallerV3Object<ClearCacheRequest, ClearCacheResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get all runtime service variables that are mapped to their public API representation.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<GetRuntimeVariablesResponse>>> GetRuntimeVariables_Execute(RequestV3<GetRuntimeVariablesRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "admin/get/runtimeVariables" );

            var apiCaller = new ApiCallerV3Object<GetRuntimeVariablesRequest, GetRuntimeVariablesResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Set all runtime service variables that are mapped to their public API representation.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<SetRuntimeVariablesResponse>>> SetRuntimeVariables_Execute(RequestV3<SetRuntimeVariablesRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "admin/set/runtimeVariables" );

            var apiCaller = new ApiCallerV3Object<SetRuntimeVariablesRequest, SetRuntimeVariablesResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Login. For normal user login or application login use [LoginRequestBody.LoginName] and [LoginRequestBody.Password].
        /// For key/token login use LoginRequestBody.Key" and "LoginRequestBody.Token.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<LoginResponse>>> Login_Execute(RequestV3<LoginRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "login" );

            var apiCaller = new ApiCallerV3Object<LoginRequest, LoginResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Login with impersonation.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<LoginImpersonatedResponse>>> LoginImpersonated_Execute(RequestV3<LoginImpersonatedRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "login/impersonated" );

            var apiCaller = new ApiCallerV3Object<LoginImpersonatedRequest, LoginImpersonatedResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Logout current user.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<LogoutResponse>>> Logout_Execute(RequestV3<LogoutRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "logout" );

            var apiCaller = new ApiCallerV3Object<LogoutRequest, LogoutResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Impersonate.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<ImpersonateResponse>>> Impersonate_Execute(RequestV3<ImpersonateRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "impersonate" );

            var apiCaller = new ApiCallerV3Object<ImpersonateRequest, ImpersonateResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get tokens info that are connected with the application that is called by this API (given by API key) or
        /// is related with some other application if the logged-in user is SuperAdmin.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmTokenInfo>>>> GetTokensInfo_Execute(RequestV3<GetTokensInfoRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/tokensInfo" );

            // This uses the collection caller, so the response payload is an IEnumerable of
            // AmTokenInfo holding only the page the service returned.
            var apiCaller = new ApiCallerV3Collection<GetTokensInfoRequest, AmTokenInfo>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmTokenInfo>> GetTokensInfo_ReadAll(RequestV3<GetTokensInfoRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must match the one in GetTokensInfo_Execute, because both methods read the
            // same collection.
            string callerRelativeUri = UriTools.Join( "api", "get/tokensInfo" );

            // A new caller is created per call, so the request and cancellation token are bound to
            // this reader only.
            var caller = new ApiCallerV3Collection<GetTokensInfoRequest, AmTokenInfo>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // No SkipDuplications branch exists here, so options.SkipDuplications and
            // options.ThrowIfCannotSkipDuplications have no effect for this method. A null
            // SkipItem means no item is filtered out.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmTokenInfo> {
                Count = options.Count,
                SkipItem = null
            };

            await Task.CompletedTask;
            // The reader is returned without being enumerated here; the request's filter and
            // options.Count go with it.
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Invalidate specific tokens for the specific user. If you want to invalidate list of tokens, specify
        /// the "Tokens" array in the request, otherwise all tokens for the specific user will be invalidated.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<InvalidateUserTokensResponse>>> InvalidateUserTokens_Execute(RequestV3<InvalidateUserTokensRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "invalidate/userTokens" );

            var apiCaller = new ApiCallerV3Object<InvalidateUserTokensRequest, InvalidateUserTokensResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Send e-mail that contains link to user with reset token. Used to reset user password - user would have to follow
        /// this link to rest password. Phase 2 is needed to finish resetting of the password.
        /// E-mail message can be customized via domain resources.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<ResetPasswordPhase1Response>>> ResetPasswordPhase1ByUser_Execute(RequestV3<ResetPasswordPhase1ByUserRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "reset/passwordPhase1ByUser" );

            // Phase 1 by user and phase 1 by app post to different paths but share
            // ResetPasswordPhase1Response.
            var apiCaller = new ApiCallerV3Object<ResetPasswordPhase1ByUserRequest, ResetPasswordPhase1Response>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Send e-mail that contains link to user with reset token. Used to reset user password - user would have to follow
        /// this link to rest password. Phase 2 is needed to finish resetting of the password.
        /// E-mail message can be customized via domain resources.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<ResetPasswordPhase1Response>>> ResetPasswordPhase1ByApp_Execute(RequestV3<ResetPasswordPhase1ByAppRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "reset/passwordPhase1ByApp" );

            // This uses the same response type as ResetPasswordPhase1ByUser; only the request type
            // and path differ.
            var apiCaller = new ApiCallerV3Object<ResetPasswordPhase1ByAppRequest, ResetPasswordPhase1Response>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Finish the process of resetting the password.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<ResetPasswordPhase2Response>>> ResetPasswordPhase2_Execute(RequestV3<ResetPasswordPhase2Request> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "reset/passwordPhase2" );

            var apiCaller = new ApiCallerV3Object<ResetPasswordPhase2Request, ResetPasswordPhase2Response>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get all devices of the user.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmUserDevice>>>> GetAllDevices_Execute(RequestV3<GetAllDevicesRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/allDevices" );

            // This returns a single page of devices; use GetAllDevices_ReadAll to read every page.
            var apiCaller = new ApiCallerV3Collection<GetAllDevicesRequest, AmUserDevice>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmUserDevice>> GetAllDevices_ReadAll(RequestV3<GetAllDevicesRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetAllDevices_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/allDevices" );

            var caller = new ApiCallerV3Collection<GetAllDevicesRequest, AmUserDevice>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // Duplicate skipping is not wired up for this method; only options.Count reaches the
            // reader, and SkipItem stays null.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmUserDevice> {
                Count = options.Count,
                SkipItem = null
            };

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Get user devices. Only device of available application visible to the caller user could be returned.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmUserDevice>>>> GetUserDevices_Execute(RequestV3<GetUserDevicesRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/userDevices" );

            var apiCaller = new ApiCallerV3Collection<GetUserDevicesRequest, AmUserDevice>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmUserDevice>> GetUserDevices_ReadAll(RequestV3<GetUserDevicesRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetUserDevices_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/userDevices" );

            var caller = new ApiCallerV3Collection<GetUserDevicesRequest, AmUserDevice>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // Only Count is passed on. SkipDuplications is ignored for this method, and SkipItem
            // stays null.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmUserDevice> {
                Count = options.Count,
                SkipItem = null
            };

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Create user device.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<CreateUserDeviceResponse>>> CreateUserDevice_Execute(RequestV3<CreateUserDeviceRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "create/userDevice" );

            var apiCaller = new ApiCallerV3Object<CreateUserDeviceRequest, CreateUserDeviceResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Update user device.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UpdateUserDeviceResponse>>> UpdateUserDevice_Execute(RequestV3<UpdateUserDeviceRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "update/userDevice" );

            var apiCaller = new ApiCallerV3Object<UpdateUserDeviceRequest, UpdateUserDeviceResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Delete user device. The physical login token will be deleted and user device no longer exists.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<DeleteUserDeviceResponse>>> DeleteUserDevice_Execute(RequestV3<DeleteUserDeviceRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "delete/userDevice" );

            var apiCaller = new ApiCallerV3Object<DeleteUserDeviceRequest, DeleteUserDeviceResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get the specific domain.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<AmDomain>>> GetDomain_Execute(RequestV3<GetDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/domain" );

            // GetDomain returns AmDomain directly as the response type, with no wrapper response
            // class.
            var apiCaller = new ApiCallerV3Object<GetDomainRequest, AmDomain>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get domains.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmDomain>>>> GetDomains_Execute(RequestV3<GetDomainsRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/domains" );

            // This returns only one response page of domains; GetDomains_ReadAll reads all pages.
            var apiCaller = new ApiCallerV3Collection<GetDomainsRequest, AmDomain>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmDomain>> GetDomains_ReadAll(RequestV3<GetDomainsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetDomains_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/domains" );

            var caller = new ApiCallerV3Collection<GetDomainsRequest, AmDomain>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // SkipItem starts as null, which means no filtering. It is replaced below only when
            // SkipDuplications is set.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmDomain> {
                Count = options.Count,
                SkipItem = null
            };

            if( options.SkipDuplications )
            {
                // Groups of items are treated as duplicates by Guid. When request or its
                // DataSpecification is null, the ?. chain passes a null Select, and the helper
                // decides from that whether duplicates can be detected. With
                // ThrowIfCannotSkipDuplications set, it may throw instead of logging through the
                // warning callback.
                readerOptions.SkipItem = ApiV3Helper.CreatePredicateForSkipDupliciteItemInResponseCollection<AmDomain, Tuple<Guid>>
                (
                    request?.DataSpecification?.Select,
                    DS3ApiInfo.ApiMethodInfo["GetDomains"].OutputKey,
                    options.ThrowIfCannotSkipDuplications,
                    item => { _ = item.Guid;  return true; },
                    item => Tuple.Create( item.Guid.Value ),
                    warning => caller.LogWarning( "GetDomains_ReadAll - " + warning )
                );
            }

            // This await is a no-op that satisfies the async signature. The reader is returned
            // without being awaited or enumerated here.
            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Get default domain.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<AmDomainBase>>> GetDefaultDomain_Execute(RequestV3<GetDefaultDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/defaultDomain" );

            // The response type is AmDomainBase, not AmDomain, so fewer fields are available than
            // from GetDomain.
            var apiCaller = new ApiCallerV3Object<GetDefaultDomainRequest, AmDomainBase>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Create domain and domain administrator.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<CreateDomainResponse>>> CreateDomain_Execute(RequestV3<CreateDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "create/domain" );

            var apiCaller = new ApiCallerV3Object<CreateDomainRequest, CreateDomainResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Send email to domain administrator. This email contains domain reference and domain administrator temporary password.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<RegisterDomainPhase1Response>>> RegisterDomainPhase1_Execute(RequestV3<RegisterDomainPhase1Request> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "register/domainPhase1" );

            var apiCaller = new ApiCallerV3Object<RegisterDomainPhase1Request, RegisterDomainPhase1Response>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get the specific domain policy.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<AmAuthPolicy>>> GetDomainPolicyByCode_Execute(RequestV3<GetDomainPolicyRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/domainAuthPolicy" );

            var apiCaller = new ApiCallerV3Object<GetDomainPolicyRequest, AmAuthPolicy>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Check domain reference. If valid, return domain authorization policy for password settings.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<RegisterDomainPhase2Response>>> RegisterDomainPhase2_Execute(RequestV3<RegisterDomainPhase2Request> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "register/domainPhase2" );

            var apiCaller = new ApiCallerV3Object<RegisterDomainPhase2Request, RegisterDomainPhase2Response>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Update domain.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UpdateDomainResponse>>> UpdateDomain_Execute(RequestV3<UpdateDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "update/domain" );

            var apiCaller = new ApiCallerV3Object<UpdateDomainRequest, UpdateDomainResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Update domain authorization policy.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UpdateDomainAuthPolicyResponse>>> UpdateDomainAuthPolicy_Execute(RequestV3<UpdateDomainAuthPolicyRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "update/domainAuthPolicy" );

            var apiCaller = new ApiCallerV3Object<UpdateDomainAuthPolicyRequest, UpdateDomainAuthPolicyResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Rename domain.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<RenameDomainResponse>>> RenameDomain_Execute(RequestV3<RenameDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "rename/domain" );

            var apiCaller = new ApiCallerV3Object<RenameDomainRequest, RenameDomainResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Block domain. Blocked domain cannot be used for login. Domain base and domain system could not be blocked!
        /// Return <see cref="System.Net.HttpStatusCode.Conflict"/> error code if there is a conflict.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<BlockDomainResponse>>> BlockDomain_Execute(RequestV3<BlockDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "block/domain" );

            var apiCaller = new ApiCallerV3Object<BlockDomainRequest, BlockDomainResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Unblock domain. Blocked domain cannot be used for login. Domain base and domain system could not be blocked!
        /// Return <see cref="System.Net.HttpStatusCode.Conflict"/> error code if there is a conflict.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UnblockDomainResponse>>> UnblockDomain_Execute(RequestV3<UnblockDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "unblock/domain" );

            var apiCaller = new ApiCallerV3Object<UnblockDomainRequest, UnblockDomainResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Delete domain virtually.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<DeleteDomainVirtuallyResponse>>> DeleteDomainVirtually_Execute(RequestV3<DeleteDomainVirtuallyRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "delete/domainVirtually" );

            var apiCaller = new ApiCallerV3Object<DeleteDomainVirtuallyRequest, DeleteDomainVirtuallyResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Undelete domain.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UndeleteDomainResponse>>> UndeleteDomain_Execute(RequestV3<UndeleteDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "undelete/domain" );

            var apiCaller = new ApiCallerV3Object<UndeleteDomainRequest, UndeleteDomainResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Delete domain physically. Can be executed only by user SuperAdmin. Users which belongs to the deleted domain
        /// will be converted to the Base domain.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<DeleteDomainPhysicallyResponse>>> DeleteDomainPhysically_Execute(RequestV3<DeleteDomainPhysicallyRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "delete/domainPhysically" );

            var apiCaller = new ApiCallerV3Object<DeleteDomainPhysicallyRequest, DeleteDomainPhysicallyResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get domain prefixes.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<GetDomainPrefixesResponse>>> GetDomainPrefixes_Execute(RequestV3<GetDomainPrefixesRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/domainPrefixes" );

            // This uses the object caller, even though the endpoint returns prefixes: the whole
            // list arrives inside one GetDomainPrefixesResponse.
            var apiCaller = new ApiCallerV3Object<GetDomainPrefixesRequest, GetDomainPrefixesResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Update domain prefixes.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UpdateDomainPrefixesResponse>>> UpdateDomainPrefixes_Execute(RequestV3<UpdateDomainPrefixesRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "update/domainPrefixes" );

            var apiCaller = new ApiCallerV3Object<UpdateDomainPrefixesRequest, UpdateDomainPrefixesResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get the specific group.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<AmGroup>>> GetGroup_Execute(RequestV3<GetGroupRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/group" );

            var apiCaller = new ApiCallerV3Object<GetGroupRequest, AmGroup>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get domain groups. Only groups of available application visible to the caller user could be returned.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmGroup>>>> GetDomainGroups_Execute(RequestV3<GetDomainGroupsRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/domainGroups" );

            // This returns a single page; GetDomainGroups_ReadAll reads across pages.
            var apiCaller = new ApiCallerV3Collection<GetDomainGroupsRequest, AmGroup>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmGroup>> GetDomainGroups_ReadAll(RequestV3<GetDomainGroupsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetDomainGroups_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/domainGroups" );

            var caller = new ApiCallerV3Collection<GetDomainGroupsRequest, AmGroup>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // SkipItem stays null unless SkipDuplications is set.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmGroup> {
                Count = options.Count,
                SkipItem = null
            };

            if( options.SkipDuplications )
            {
                // The duplicate filter is built only when the caller asks for it. Each group
                // counts as a duplicate of an earlier one when both have the same Guid, held as a
                // one-element Tuple key.
                readerOptions.SkipItem = ApiV3Helper.CreatePredicateForSkipDupliciteItemInResponseCollection<AmGroup, Tuple<Guid>>
                (
                    request?.DataSpecification?.Select,
                    DS3ApiInfo.ApiMethodInfo["GetDomainGroups"].OutputKey,
                    options.ThrowIfCannotSkipDuplications,
                    item => { _ = item.Guid;  return true; },
                    item => Tuple.Create( item.Guid.Value ),
                    warning => caller.LogWarning( "GetDomainGroups_ReadAll - " + warning )
                );
            }

            // There is nothing real to await here; this line only lets the method keep its async
            // Task signature. Whatever ExecuteReader does runs synchronously inside this call,
            // before the returned task completes.
            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Get all groups. Only domain base could execute this method.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmGroup>>>> GetAllGroups_Execute(RequestV3<GetAllGroupsRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/allGroups" );

            var apiCaller = new ApiCallerV3Collection<GetAllGroupsRequest, AmGroup>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmGroup>> GetAllGroups_ReadAll(RequestV3<GetAllGroupsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetAllGroups_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/allGroups" );

            var caller = new ApiCallerV3Collection<GetAllGroupsRequest, AmGroup>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // SkipItem stays null unless SkipDuplications is set.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmGroup> {
                Count = options.Count,
                SkipItem = null
            };

            if( options.SkipDuplications )
            {
                // This uses the same Guid-based duplicate rule as GetDomainGroups_ReadAll, but
                // with the GetAllGroups output key. The key string must stay in step with the
                // endpoint path above.
                readerOptions.SkipItem = ApiV3Helper.CreatePredicateForSkipDupliciteItemInResponseCollection<AmGroup, Tuple<Guid>>
                (
                    request?.DataSpecification?.Select,
                    DS3ApiInfo.ApiMethodInfo["GetAllGroups"].OutputKey,
                    options.ThrowIfCannotSkipDuplications,
                    item => { _ = item.Guid;  return true; },
                    item => Tuple.Create( item.Guid.Value ),
                    warning => caller.LogWarning( "GetAllGroups_ReadAll - " + warning )
                );
            }

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Get all implicit groups. Show all groups that are not mapped to application API codes.
        /// If the caller user has role "SuperAdmin" every group will be return, otherwise only groups
        /// from domains based in the user domain will be returned.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmGroupBase>>>> GetAllImplicitGroups_Execute(RequestV3<GetAllImplicitGroupsRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/allImplicitGroups" );

            var apiCaller = new ApiCallerV3Collection<GetAllImplicitGroupsRequest, AmGroupBase>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmGroupBase>> GetAllImplicitGroups_ReadAll(RequestV3<GetAllImplicitGroupsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetAllImplicitGroups_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/allImplicitGroups" );

            var caller = new ApiCallerV3Collection<GetAllImplicitGroupsRequest, AmGroupBase>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // SkipItem stays null unless SkipDuplications is set.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmGroupBase> {
                Count = options.Count,
                SkipItem = null
            };

            if( options.SkipDuplications )
            {
                // AmGroupBase items are deduplicated by Guid. A null Guid makes the key selector
                // throw InvalidOperationException.
                readerOptions.SkipItem = ApiV3Helper.CreatePredicateForSkipDupliciteItemInResponseCollection<AmGroupBase, Tuple<Guid>>
                (
                    request?.DataSpecification?.Select,
                    DS3ApiInfo.ApiMethodInfo["GetAllImplicitGroups"].OutputKey,
                    options.ThrowIfCannotSkipDuplications,
                    item => { _ = item.Guid;  return true; },
                    item => Tuple.Create( item.Guid.Value ),
                    warning => caller.LogWarning( "GetAllImplicitGroups_ReadAll - " + warning )
                );
            }

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Create group.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<CreateGroupResponse>>> CreateGroup_Execute(RequestV3<CreateGroupRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "create/group" );

            var apiCaller = new ApiCallerV3Object<CreateGroupRequest, CreateGroupResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Update group.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UpdateGroupResponse>>> UpdateGroup_Execute(RequestV3<UpdateGroupRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "update/group" );

            var apiCaller = new ApiCallerV3Object<UpdateGroupRequest, UpdateGroupResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Rename group.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<RenameGroupResponse>>> RenameGroup_Execute(RequestV3<RenameGroupRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "rename/group" );

            var apiCaller = new ApiCallerV3Object<RenameGroupRequest, RenameGroupResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Delete group virtually.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<DeleteGroupVirtuallyResponse>>> DeleteGroupVirtually_Execute(RequestV3<DeleteGroupVirtuallyRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "delete/groupVirtually" );

            var apiCaller = new ApiCallerV3Object<DeleteGroupVirtuallyRequest, DeleteGroupVirtuallyResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Undelete group.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UndeleteGroupResponse>>> UndeleteGroup_Execute(RequestV3<UndeleteGroupRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "undelete/group" );

            var apiCaller = new ApiCallerV3Object<UndeleteGroupRequest, UndeleteGroupResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Delete group physically. Can be executed only by user SuperAdmin.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<DeleteGroupPhysicallyResponse>>> DeleteGroupPhysically_Execute(RequestV3<DeleteGroupPhysicallyRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "delete/groupPhysically" );

            var apiCaller = new ApiCallerV3Object<DeleteGroupPhysicallyRequest, DeleteGroupPhysicallyResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get permission list.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmPermission>>>> GetPermissionList_Execute(RequestV3<GetPermissionListRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/permissionList" );

            // This returns a single page of permissions.
            var apiCaller = new ApiCallerV3Collection<GetPermissionListRequest, AmPermission>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmPermission>> GetPermissionList_ReadAll(RequestV3<GetPermissionListRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetPermissionList_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/permissionList" );

            var caller = new ApiCallerV3Collection<GetPermissionListRequest, AmPermission>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // SkipItem stays null unless SkipDuplications is set.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmPermission> {
                Count = options.Count,
                SkipItem = null
            };

            if( options.SkipDuplications )
            {
                // Permissions are deduplicated by PermissionGuid, not by Guid. Two items with the
                // same PermissionGuid count as one, and only the first survives whatever filtering
                // the reader applies.
                readerOptions.SkipItem = ApiV3Helper.CreatePredicateForSkipDupliciteItemInResponseCollection<AmPermission, Tuple<Guid>>
                (
                    request?.DataSpecification?.Select,
                    DS3ApiInfo.ApiMethodInfo["GetPermissionList"].OutputKey,
                    options.ThrowIfCannotSkipDuplications,
                    item => { _ = item.PermissionGuid;  return true; },
                    item => Tuple.Create( item.PermissionGuid.Value ),
                    warning => caller.LogWarning( "GetPermissionList_ReadAll - " + warning )
                );
            }

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Get permissions mapped to the specified member (user or group).
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmMemberPermission>>>> GetMemberPermissions_Execute(RequestV3<GetMemberPermissionsRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/memberPermissions" );

            var apiCaller = new ApiCallerV3Collection<GetMemberPermissionsRequest, AmMemberPermission>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmMemberPermission>> GetMemberPermissions_ReadAll(RequestV3<GetMemberPermissionsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetMemberPermissions_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/memberPermissions" );

            var caller = new ApiCallerV3Collection<GetMemberPermissionsRequest, AmMemberPermission>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // SkipItem stays null unless SkipDuplications is set.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmMemberPermission> {
                Count = options.Count,
                SkipItem = null
            };

            if( options.SkipDuplications )
            {
                // The key is MemberGuid alone, so every item for the same member after the first
                // counts as a duplicate, even when other fields differ.
                readerOptions.SkipItem = ApiV3Helper.CreatePredicateForSkipDupliciteItemInResponseCollection<AmMemberPermission, Tuple<Guid>>
                (
                    request?.DataSpecification?.Select,
                    DS3ApiInfo.ApiMethodInfo["GetMemberPermissions"].OutputKey,
                    options.ThrowIfCannotSkipDuplications,
                    item => { _ = item.MemberGuid;  return true; },
                    item => Tuple.Create( item.MemberGuid.Value ),
                    warning => caller.LogWarning( "GetMemberPermissions_ReadAll - " + warning )
                );
            }

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Set permissions mapped to the specified member (user or group).
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<SetMemberPermissionsResponse>>> SetMemberPermissions_Execute(RequestV3<SetMemberPermissionsRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "set/memberPermissions" );

            var apiCaller = new ApiCallerV3Object<SetMemberPermissionsRequest, SetMemberPermissionsResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get effective permissions of group mapped to the specified user permission.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmEffectivePermissionsForDomain>>>> GetEffectivePermissions_Execute(RequestV3<GetEffectivePermissionsRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/effectivePermissions" );

            // This returns a single page; the ReadAll variant applies no duplicate filter.
            var apiCaller = new ApiCallerV3Collection<GetEffectivePermissionsRequest, AmEffectivePermissionsForDomain>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmEffectivePermissionsForDomain>> GetEffectivePermissions_ReadAll(RequestV3<GetEffectivePermissionsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetEffectivePermissions_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/effectivePermissions" );

            var caller = new ApiCallerV3Collection<GetEffectivePermissionsRequest, AmEffectivePermissionsForDomain>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // There is no duplicate filter for AmEffectivePermissionsForDomain, so
            // SkipDuplications in options does nothing here.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmEffectivePermissionsForDomain> {
                Count = options.Count,
                SkipItem = null
            };

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Get application permissions, that are effectively mapped to the member.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmAppPermission>>>> GetAppPermissionList_Execute(RequestV3<GetAppPermissionListRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/appPermissionList" );

            var apiCaller = new ApiCallerV3Collection<GetAppPermissionListRequest, AmAppPermission>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmAppPermission>> GetAppPermissionList_ReadAll(RequestV3<GetAppPermissionListRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetAppPermissionList_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/appPermissionList" );

            var caller = new ApiCallerV3Collection<GetAppPermissionListRequest, AmAppPermission>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // There is no duplicate filter for AmAppPermission, so only Count affects the reader.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmAppPermission> {
                Count = options.Count,
                SkipItem = null
            };

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Get application permissions mapped to the specified member (user or group).
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmMemberAppPermissions>>>> GetMemberAppPermissions_Execute(RequestV3<GetMemberAppPermissionsRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/memberAppPermissions" );

            var apiCaller = new ApiCallerV3Collection<GetMemberAppPermissionsRequest, AmMemberAppPermissions>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmMemberAppPermissions>> GetMemberAppPermissions_ReadAll(RequestV3<GetMemberAppPermissionsRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetMemberAppPermissions_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/memberAppPermissions" );

            var caller = new ApiCallerV3Collection<GetMemberAppPermissionsRequest, AmMemberAppPermissions>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // SkipItem stays null unless SkipDuplications is set.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmMemberAppPermissions> {
                Count = options.Count,
                SkipItem = null
            };

            if( options.SkipDuplications )
            {
                // As in GetMemberPermissions_ReadAll, the key is MemberGuid only, so several
                // entries for one member collapse to the first one seen.
                readerOptions.SkipItem = ApiV3Helper.CreatePredicateForSkipDupliciteItemInResponseCollection<AmMemberAppPermissions, Tuple<Guid>>
                (
                    request?.DataSpecification?.Select,
                    DS3ApiInfo.ApiMethodInfo["GetMemberAppPermissions"].OutputKey,
                    options.ThrowIfCannotSkipDuplications,
                    item => { _ = item.MemberGuid;  return true; },
                    item => Tuple.Create( item.MemberGuid.Value ),
                    warning => caller.LogWarning( "GetMemberAppPermissions_ReadAll - " + warning )
                );
            }

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Set application permissions mapped to the specified member (user or group).
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<SetMemberAppPermissionsResponse>>> SetMemberAppPermissions_Execute(RequestV3<SetMemberAppPermissionsRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "set/memberAppPermissions" );

            var apiCaller = new ApiCallerV3Object<SetMemberAppPermissionsRequest, SetMemberAppPermissionsResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get memberships of the specific member.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmMemberRelation>>>> GetMembership_Execute(RequestV3<GetMembershipRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/membership" );

            var apiCaller = new ApiCallerV3Collection<GetMembershipRequest, AmMemberRelation>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmMemberRelation>> GetMembership_ReadAll(RequestV3<GetMembershipRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetMembership_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/membership" );

            var caller = new ApiCallerV3Collection<GetMembershipRequest, AmMemberRelation>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // Membership relations are read without a duplicate filter, so SkipDuplications in
            // options is ignored.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmMemberRelation> {
                Count = options.Count,
                SkipItem = null
            };

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Add member to group.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<AddMemberToGroupResponse>>> AddMemberToGroup_Execute(RequestV3<AddMemberToGroupRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "add/memberToGroup" );

            var apiCaller = new ApiCallerV3Object<AddMemberToGroupRequest, AddMemberToGroupResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Add member to group with fullname.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<AddMemberToGroupResponse>>> AddMemberToGroupByFullname_Execute(RequestV3<AddMemberToGroupByFullnameRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "add/memberToGroupByFullname" );

            // This endpoint shares AddMemberToGroupResponse with AddMemberToGroup, so both calls
            // return the same response shape.
            var apiCaller = new ApiCallerV3Object<AddMemberToGroupByFullnameRequest, AddMemberToGroupResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Remove member from group.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<RemoveMemberFromGroupResponse>>> RemoveMemberFromGroup_Execute(RequestV3<RemoveMemberFromGroupRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "remove/memberFromGroup" );

            var apiCaller = new ApiCallerV3Object<RemoveMemberFromGroupRequest, RemoveMemberFromGroupResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Add member to domain.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<AddMemberToDomainResponse>>> AddMemberToDomain_Execute(RequestV3<AddMemberToDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "add/memberToDomain" );

            var apiCaller = new ApiCallerV3Object<AddMemberToDomainRequest, AddMemberToDomainResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Remove member from domain.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<RemoveMemberFromDomainResponse>>> RemoveMemberFromDomain_Execute(RequestV3<RemoveMemberFromDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "remove/memberFromDomain" );

            var apiCaller = new ApiCallerV3Object<RemoveMemberFromDomainRequest, RemoveMemberFromDomainResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Change member ("user" or "group") native domain.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<ChangeMemberNativeDomainResponse>>> ChangeMemberNativeDomain_Execute(RequestV3<ChangeMemberNativeDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "change/memberNativeDomain" );

            var apiCaller = new ApiCallerV3Object<ChangeMemberNativeDomainRequest, ChangeMemberNativeDomainResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Change domain parent domain.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<ChangeDomainParentDomainResponse>>> ChangeDomainParentDomain_Execute(RequestV3<ChangeDomainParentDomainRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "change/domainParentDomain" );

            var apiCaller = new ApiCallerV3Object<ChangeDomainParentDomainRequest, ChangeDomainParentDomainResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get the specific user.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<AmUser>>> GetUser_Execute(RequestV3<GetUserRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/user" );

            // The response type is AmUser itself, the same one returned by
            // GetUserByFullname_Execute.
            var apiCaller = new ApiCallerV3Object<GetUserRequest, AmUser>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get the specific user by full name. Full name is the concatenation of domain name and user name (DomainName\UserName).
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<AmUser>>> GetUserByFullname_Execute(RequestV3<GetUserByFullnameRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/userByFullname" );

            var apiCaller = new ApiCallerV3Object<GetUserByFullnameRequest, AmUser>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Get domain users.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmUser>>>> GetDomainUsers_Execute(RequestV3<GetDomainUsersRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/domainUsers" );

            // This returns one page of users; GetDomainUsers_ReadAll collects all pages.
            var apiCaller = new ApiCallerV3Collection<GetDomainUsersRequest, AmUser>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmUser>> GetDomainUsers_ReadAll(RequestV3<GetDomainUsersRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetDomainUsers_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/domainUsers" );

            var caller = new ApiCallerV3Collection<GetDomainUsersRequest, AmUser>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // SkipItem stays null unless SkipDuplications is set.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmUser> {
                Count = options.Count,
                SkipItem = null
            };

            if( options.SkipDuplications )
            {
                // Users are deduplicated by Guid. The output key comes from the "GetDomainUsers"
                // entry, which must match this endpoint.
                readerOptions.SkipItem = ApiV3Helper.CreatePredicateForSkipDupliciteItemInResponseCollection<AmUser, Tuple<Guid>>
                (
                    request?.DataSpecification?.Select,
                    DS3ApiInfo.ApiMethodInfo["GetDomainUsers"].OutputKey,
                    options.ThrowIfCannotSkipDuplications,
                    item => { _ = item.Guid;  return true; },
                    item => Tuple.Create( item.Guid.Value ),
                    warning => caller.LogWarning( "GetDomainUsers_ReadAll - " + warning )
                );
            }

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Get all users. Only domain base could execute this method.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<IEnumerable<AmUser>>>> GetAllUsers_Execute(RequestV3<GetAllUsersRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "get/allUsers" );

            // This returns one page of users; GetAllUsers_ReadAll collects all pages.
            var apiCaller = new ApiCallerV3Collection<GetAllUsersRequest, AmUser>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }


        /// <summary>
        /// This method permits to read all items from the specific API method collection response defined by API method and filter.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AmUser>> GetAllUsers_ReadAll(RequestV3<GetAllUsersRequest> request, DS3CollectionReaderOptions options, CancellationToken cancellationToken = default)
        {
            // This path must stay the same as in GetAllUsers_Execute.
            string callerRelativeUri = UriTools.Join( "api", "get/allUsers" );

            var caller = new ApiCallerV3Collection<GetAllUsersRequest, AmUser>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            // SkipItem stays null unless SkipDuplications is set.
            var readerOptions = new ApiCallerV3CollectionReaderOptions<AmUser> {
                Count = options.Count,
                SkipItem = null
            };

            if( options.SkipDuplications )
            {
                // Users are deduplicated by Guid using the "GetAllUsers" output key. This rule is
                // the same as in GetDomainUsers_ReadAll, but the lookup key differs.
                readerOptions.SkipItem = ApiV3Helper.CreatePredicateForSkipDupliciteItemInResponseCollection<AmUser, Tuple<Guid>>
                (
                    request?.DataSpecification?.Select,
                    DS3ApiInfo.ApiMethodInfo["GetAllUsers"].OutputKey,
                    options.ThrowIfCannotSkipDuplications,
                    item => { _ = item.Guid;  return true; },
                    item => Tuple.Create( item.Guid.Value ),
                    warning => caller.LogWarning( "GetAllUsers_ReadAll - " + warning )
                );
            }

            await Task.CompletedTask;
            return caller.ExecuteReader( readerOptions );
        }



        /// <summary>
        /// Create user.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<CreateUserResponse>>> CreateUser_Execute(RequestV3<CreateUserRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "create/user" );

            var apiCaller = new ApiCallerV3Object<CreateUserRequest, CreateUserResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Update user.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UpdateUserResponse>>> UpdateUser_Execute(RequestV3<UpdateUserRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "update/user" );

            var apiCaller = new ApiCallerV3Object<UpdateUserRequest, UpdateUserResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Update password authentication data. Only domain base could execute this method.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UpdateUserPasswordAuthDataResponse>>> UpdateUserPasswordAuthData_Execute(RequestV3<UpdateUserPasswordAuthDataRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "update/userPasswordAuthData" );

            var apiCaller = new ApiCallerV3Object<UpdateUserPasswordAuthDataRequest, UpdateUserPasswordAuthDataResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Rename user.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<RenameUserResponse>>> RenameUser_Execute(RequestV3<RenameUserRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "rename/user" );

            var apiCaller = new ApiCallerV3Object<RenameUserRequest, RenameUserResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Block user. Block and expire user's password, so user must set new password.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<BlockUserResponse>>> BlockUser_Execute(RequestV3<BlockUserRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "block/user" );

            var apiCaller = new ApiCallerV3Object<BlockUserRequest, BlockUserResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Unblock user.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UnblockUserResponse>>> UnblockUser_Execute(RequestV3<UnblockUserRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "unblock/user" );

            var apiCaller = new ApiCallerV3Object<UnblockUserRequest, UnblockUserResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Delete user virtually.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<DeleteUserVirtuallyResponse>>> DeleteUserVirtually_Execute(RequestV3<DeleteUserVirtuallyRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "delete/userVirtually" );

            var apiCaller = new ApiCallerV3Object<DeleteUserVirtuallyRequest, DeleteUserVirtuallyResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Undelete user.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<UndeleteUserResponse>>> UndeleteUser_Execute(RequestV3<UndeleteUserRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "undelete/user" );

            var apiCaller = new ApiCallerV3Object<UndeleteUserRequest, UndeleteUserResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Delete user physically. Can be executed only by user SuperAdmin.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<DeleteUserPhysicallyResponse>>> DeleteUserPhysically_Execute(RequestV3<DeleteUserPhysicallyRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "delete/userPhysically" );

            var apiCaller = new ApiCallerV3Object<DeleteUserPhysicallyRequest, DeleteUserPhysicallyResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Clone user.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<CloneUserResponse>>> CloneUser_Execute(RequestV3<CloneUserRequest> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "clone/user" );

            var apiCaller = new ApiCallerV3Object<CloneUserRequest, CloneUserResponse>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }



        /// <summary>
        /// Ping. Test gets authorizations for service access.
        /// </summary>
        /// <param name="request">.</param>
        /// <param name="cancellationToken"></param>
        public async Task<ApiCallerResult<ResponseV3<PingOutputV3Stj>>> Ping_Execute(RequestV3<PingInputV3Stj> request, CancellationToken cancellationToken = default)
        {
            string callerRelativeUri = UriTools.Join( "api", "ping" );

            // Ping uses the shared V3 input and output types rather than types specific to this
            // service.
            var apiCaller = new ApiCallerV3Object<PingInputV3Stj, PingOutputV3Stj>
                (
                m_ApiClient,
                callerRelativeUri,
                request,
                m_CallerSerializationOptions,
                cancellationToken
                );

            return await apiCaller.ExecuteAsync();
        }

    }
}
