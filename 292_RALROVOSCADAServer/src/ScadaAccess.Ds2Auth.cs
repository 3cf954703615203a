/*
 * These ScadaAccess entry points validate incoming authentication requests and forward them to the
 * domain wrapper client. Each returns the response paired with server credentials for the caller.
 * A check rejected by GlobalResultPredefined.CheckInputs returns at once, with the error response
 * it built and default credentials. Otherwise the request credentials are converted and the
 * matching DomainWrapperClient call is awaited. Login and password change can also log an event,
 * depending on application settings. StructuredStorageCreator stores storage options once and
 * passes them into every facade it creates.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Configuration;
using RALROVO.Core.Ntp;
using RALROVO.Core.Persistence;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.DomainWrapper.Client;
using RALROVO.SCADA.Server.RemoteAccess;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.RemoteAccess;
using static RALROVO.DomainWrapper.Client.DomainWrapperClient;

namespace RALROVO.SCADA.Server
{
    public partial class ScadaAccess : IScadaAccess, IScadaDataTransferAccess
    {
        /// <summary>
        /// Holds a request payload of type T together with the server credentials that arrived with
        /// it.
        /// </summary>
        internal struct DeserializerResult<T>
        {
            public T Request;
            public ServerCredentials Credentials;
        }

        /// <summary>
        /// Returns an input error without ever calling func when the request or its Data is null,
        /// or when SimpleValidator reports any message for Data. func gets no arguments, so any
        /// request values it needs must be captured by the caller.
        /// </summary>
        private async Task<Tuple<GlobalResponse<TResp>, ServerCredentials>> ExecuteRequest<TReq, TResp>(GlobalRequest<TReq> request, Func<Task<TResp>> func) where TReq: RequestWithProjectId
        {
            SimpleValidator simpleValidator = request?.Data == null
                ? SimpleValidator.Init("Missing data structure.")
                : SimpleValidator.Validate("Data", request.Data);

            if (simpleValidator.AnyMessage)
            {
                // The null-conditional chain is needed because request itself may be null on this
                // path, and the credentials returned are then null.
                return CreateResponseTuple_InputError<TResp>(simpleValidator.BuildMessage(), request?.Data?.Credentials);
            }

            TResp result = await func();
            return CreateResponseTuple_OK(result, request?.Data?.Credentials);
        }


        #region Ds2Authenticate

        /// <summary>
        /// The later input checks read r.Data and r.Data.Credentials, so they depend on the null
        /// checks for r and r.Data being tested before them. Special authentication requires
        /// RfidSimple, and ordinary authentication requires Credentials.Name.
        /// </summary>
        public async Task<Tuple<GlobalResponse<Ds2AuthenticateResult>, ServerCredentials>> CheckCredentials(GlobalRequest<CheckCredentialsRequest> request)
        {
            GlobalResponse<Ds2AuthenticateResult> result = null;

            if (GlobalResultPredefined.CheckInputs<GlobalRequest<CheckCredentialsRequest>, Ds2AuthenticateResult>(
                r => r == null,
                r => r.Data == null,
                r => r.Data.IsSpecialAuthentication ? string.IsNullOrEmpty(r.Data.RfidSimple) : string.IsNullOrEmpty(r.Data.Credentials.Name),
                request, "Input data can not be empty", ref result))
            {
                // CheckInputs fills result through ref when a check fails, so that response is
                // returned with default credentials.
                return new Tuple<GlobalResponse<Ds2AuthenticateResult>, ServerCredentials>(result, default(ServerCredentials));
            }

            // The whole request data is converted here, while the other methods convert only
            // Data.Credentials.
            Credentials ds2Cred = ConvertCredentials(request.Data);
            result = await m_Kernel.DomainWrapperClient.Ds2Authenticate(ds2Cred);
            var outputCredentials = default(ServerCredentials);
            // New server credentials are issued only when the response carries a non-empty token.
            // Any other outcome returns the domain wrapper response with default credentials.
            if (result.Data != null && !string.IsNullOrEmpty(result.Data.Token))
            {
                var newToken = new ServerCredentials(result.Data.Token);
                outputCredentials = newToken;
                // Login events are written only when the setting is true; it defaults to false
                // when the setting is absent.
                if (AppSettingsGetter.GetBool("EventLog.WriteEvent.Login", false))
                {
                    // The event is registered under Guid.Empty, and its record is built by the
                    // lambda, not at this point.
                    m_Kernel.EventSystemRegister.AddNewEvent(Guid.Empty, () => new EventRecord(Guid.Empty, EventRecord.DevApplication.ExternalSystem, $"Externí uživatel: {request.Data.Credentials.Name} - přihlášen", null));
                }
            }
            
            return new Tuple<GlobalResponse<Ds2AuthenticateResult>, ServerCredentials>(result, outputCredentials);
        }

        #endregion

        #region Ds2ChangePassword

        /// <summary>
        /// Ds2ChangePassword
        /// </summary>
        public async Task<Tuple<GlobalResponse<EmptyData>, ServerCredentials>> Ds2ChangePassword(GlobalRequest<ChangePasswordRequest> request)
        {
            GlobalResponse<EmptyData> result = null;

            // A password change needs the user name, the current password and the new password all
            // to be non-empty.
            if (GlobalResultPredefined.CheckInputs<GlobalRequest<ChangePasswordRequest>, EmptyData>(
                r => r == null,
                r => r.Data == null,
                r => string.IsNullOrEmpty(r.Data.Credentials.Password) || string.IsNullOrEmpty(r.Data.Credentials.Name),
                r => string.IsNullOrEmpty(r.Data.NewPassword),
                request, "Input data can not be emty", ref result))
            {
                return new Tuple<GlobalResponse<EmptyData>, ServerCredentials>(result, default(ServerCredentials));
            }

            result = await m_Kernel.DomainWrapperClient.Ds2ChangePassword(ConvertCredentials(request.Data.Credentials), request.Data.Credentials.Password, request.Data.NewPassword);
            // Success is taken as a non-null Result with Code 0. The event is logged only then,
            // and only if the ChangePwd setting is enabled.
            if (result.Result != null && result.Result.Code == 0)
            {
                if (AppSettingsGetter.GetBool("EventLog.WriteEvent.ChangePwd", false))
                {
                    m_Kernel.EventSystemRegister.AddNewEvent(Guid.Empty, () => new EventRecord(Guid.Empty, EventRecord.DevApplication.ExternalSystem, $"Externí uživatel: {request.Data.Credentials.Name} - modifikoval uživatelské heslo", null));
                }
            }
            // The caller's own credentials are returned whatever the outcome, since this call
            // issues no new token.
            return new Tuple<GlobalResponse<EmptyData>, ServerCredentials>(result, request.Data.Credentials);
        }

        #endregion

        #region Ds2GetAuthInfo
        /// <summary>
        /// Ds2GetAuthInfo
        /// </summary>
        public async Task<Tuple<GlobalResponse<Ds2AuthInfoResult>, ServerCredentials>> Ds2GetAuthInfo(GlobalRequest<GetAuthInfoRequestV2> request)
        {
            GlobalResponse<Ds2AuthInfoResult> result = null;

            // Only null request and null Data are rejected here, so Credentials and AuthInfoType
            // reach the client unchecked.
            if (GlobalResultPredefined.CheckInputs<GlobalRequest<GetAuthInfoRequestV2>, Ds2AuthInfoResult>(
                r => r == null,
                r => r.Data == null,
                request, "Input data can not be emty", ref result))
            {
                return new Tuple<GlobalResponse<Ds2AuthInfoResult>, ServerCredentials>(result, default(ServerCredentials));
            }

            // The client response is passed through unchanged, paired with the request's
            // credentials.
            return new Tuple<GlobalResponse<Ds2AuthInfoResult>, ServerCredentials>(await m_Kernel.DomainWrapperClient.Ds2GetAuthInfo(ConvertCredentials(request.Data.Credentials), request.Data.AuthInfoType), request.Data.Credentials);
        }

        #endregion

        #region Ds2GetDomainAuthPolicy
        /// <summary>
        /// Ds2GetDomainAuthPolicy
        /// </summary>
        public async Task<Tuple<GlobalResponse<Ds2DomainAuthPolicyResult>, ServerCredentials>> Ds2GetDomainAuthPolicy(GlobalRequest<GetDomainAuthPolicyRequestV2> request)
        {
            GlobalResponse<Ds2DomainAuthPolicyResult> result = null;

            if (GlobalResultPredefined.CheckInputs<GlobalRequest<GetDomainAuthPolicyRequestV2>, Ds2DomainAuthPolicyResult>(
                r => r == null,
                r => r.Data == null,
                request, "Input data can not be emty", ref result))
            {
                return new Tuple<GlobalResponse<Ds2DomainAuthPolicyResult>, ServerCredentials>(result, default(ServerCredentials));
            }

            // Like Ds2GetAuthInfo, but it also forwards DomainName, which the input checks do not
            // test.
            return new Tuple<GlobalResponse<Ds2DomainAuthPolicyResult>, ServerCredentials>(await m_Kernel.DomainWrapperClient.Ds2GetDomainAuthPolicy(ConvertCredentials(request.Data.Credentials), request.Data.AuthInfoType, request.Data.DomainName), request.Data.Credentials);
        }

        #endregion
    }

    /// <summary>
    /// rozhraní pro tvorbu strukturovaného uložiště
    /// </summary>
    namespace StructuredStorage
    {
        using global::RALROVO.StructuredStorage.Client;
        using global::RALROVO.StructuredStorage.Shared;
        using global::RALROVO.SCADA.Shared.Persistence.Storage.StructuredStorage;
        using global::RALROVO.SCADA.Shared.Plugins;

        /// <summary>
        /// Captures logging flags, an optional stopping token, an optional default timeout and the
        /// server environment at construction. It applies them to each structured storage facade it
        /// creates.
        /// </summary>
        internal class StructuredStorageCreator : IStructuredStorageCreator
        {
            readonly bool m_LogStructureStorageOperations;
            readonly bool m_LogStructuredStorageEngine;
            readonly TimeSpan? m_DefaultMethodTimeout;
            readonly CancellationToken? m_ApplicationStoppingToken;
            readonly IServerEnvironment m_ServerEnvironment;

            public StructuredStorageCreator(IServerEnvironment serverEnvironment, bool logStructureStorageOperations, bool logStructuredStorageEngine, CancellationToken? applicationStoppingToken, TimeSpan? defaultMethodTimeout)
            {
                m_ServerEnvironment = serverEnvironment;
                m_LogStructureStorageOperations = logStructureStorageOperations;
                m_LogStructuredStorageEngine = logStructuredStorageEngine;
                m_ApplicationStoppingToken = applicationStoppingToken;
                m_DefaultMethodTimeout = defaultMethodTimeout;
            }

            /// <summary>
            /// Vytvoří instanci strukturovaného uložiště
            /// </summary>
            /// <returns>Strukturované uložiště</returns>
            public IStructuredStorageClientFacade InitStructuredStorage(SSSchemaDef schema, SSErrorHandling errorHandling)
            {
                // Each call creates a new facade. The logger factory is passed only when operation
                // logging is enabled, and with a null environment both the logger factory and the
                // statistics service become null.
                return StructuredStorageClientFacade.CreateInstance(schema, errorHandling, m_ApplicationStoppingToken, m_DefaultMethodTimeout, m_LogStructureStorageOperations ? m_ServerEnvironment?.LoggerFactory : null, m_ServerEnvironment?.StatisticsService, m_LogStructuredStorageEngine);
            }
        }
    }
}
