/*
 * Serves user data through three POST REST endpoints (list, set and unset under v3) and
 * periodically flushes engine changes to structured storage. ModuleLoaded wires everything: it
 * registers the handlers, creates the storage facade from UserDataSchema, builds a UserDataEngine
 * over it and arms a one-shot timer. Each handler deserializes through TreatRequestV3, rejects a
 * null request, replaces the caller's domain and name with those of the resolved principal, then
 * calls the engine under a 120-second token. The timer callback and the handlers share the engine
 * instance.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Access.Client;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Modules.UserData.Shared;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Modules.UserData {
    
    //
    // Module for add user data and values.
    //
    public class UserDataModule : SystemModule {
        #region Module definition (setup)
        // Module identification
        public override Guid GetModuleId() {
            // The module reports the library's GUID as its own id, so both ids are the same value.
            return UserDataLibrary.m_LibraryGuid;
        }
        #endregion Module definition (setup)

        #region Module logic
        // Logger
        private ILogger m_Logger;

        // Server environment
        private static IServerEnvironment m_ServerEnvironment;

        // Storage
        private IStructuredStorageClientFacadeCentralOnly m_Storage;

        // Data engine
        private UserDataEngine m_Engine;

        // Timer
        private object m_WriteToDbTimerLock;
        /// <summary>
        /// Created with an infinite period, so it fires once per arming; WriteToDbEvent re-arms it,
        /// and every Change call here runs inside m_WriteToDbTimerLock.
        /// </summary>
        private Timer m_WriteToDbTimer_ReqLock;
        private const int StoreIntervalInSec = 30;
        /// <summary>
        /// Back-off after a failed flush: 600 s (10 minutes) instead of the normal 30 s.
        /// </summary>
        private const int StoreIntervalAfterErrorInSec = 600;
        /// <summary>
        /// Bounds each storage flush and each REST request's engine call.
        /// </summary>
        private const int APITimeoutInSec = 120;

        // Constructor
        public UserDataModule() { }

        // Load
        public override void ModuleLoaded(IServerEnvironment serverEnvironment) {
            // Caching
            m_ServerEnvironment = serverEnvironment;

            // Register APIs
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new string[] { "v3", "list", "userdata" }, ListUserData, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new string[] { "v3", "set", "userdata" }, SetUserData, false);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new string[] { "v3", "unset", "userdata" }, UnsetUserData, false);

            // Init logger
            m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<UserDataModule>();

            // Initialize structured storage
            m_Storage = m_ServerEnvironment.Storage.InitStructuredStorage(UserDataSchema.BuildSchema(), SSErrorHandling.HandledByClient);

            // Init data engine
            m_Engine = new UserDataEngine(m_Storage, ScadaServerTraceSource.LoggerFactory);

            // Init timer lock
            m_WriteToDbTimerLock = new object();

            // Init timer
            m_WriteToDbTimer_ReqLock = new Timer(WriteToDbEvent, null, TimeSpan.FromSeconds(StoreIntervalInSec), Timeout.InfiniteTimeSpan);

            // Trace
            ScadaServerTraceSource.Engine.TraceInformation("Module UserData instantiated");
        }

        // Event for periodically storing data
        private void WriteToDbEvent(object state) {
            // Flush and re-arm happen under one lock, and because the timer is re-armed only at
            // the end of a run, runs do not overlap.
            lock (m_WriteToDbTimerLock) {
                try {
                    WriteToDb();
                    // Re-arming after the flush makes the 30 s count from the end of one write, so
                    // a 50 s flush gives 80 s between starts.
                    m_WriteToDbTimer_ReqLock.Change(TimeSpan.FromSeconds(StoreIntervalInSec), Timeout.InfiniteTimeSpan);
                }
                catch (Exception ex) {
                    m_Logger?.LogError(ex, "Failed to periodically store user data.");
                    // Any failure, including a timeout rethrown by Wait, is logged and swallowed,
                    // and the next attempt waits 600 s instead of 30 s.
                    m_WriteToDbTimer_ReqLock.Change(TimeSpan.FromSeconds(StoreIntervalAfterErrorInSec), Timeout.InfiniteTimeSpan);
                    return;
                }
            }
        }

        // WriteToDb
        private void WriteToDb() {
            // Each flush gets its own source that cancels after 120 s. Wait blocks the timer
            // thread, which still holds the lock, until the write ends, and it rethrows a failure
            // wrapped in an AggregateException for WriteToDbEvent to catch.
            CancellationToken token = new CancellationTokenSource(TimeSpan.FromSeconds(APITimeoutInSec)).Token;
            m_Engine.WriteChangesToStorageAsync(token).Wait();
        }

        // Check/Fill credential
        private async Task CheckAndFillCredentialsAsync(ServerCredentialsV3 credentials) {
            ServerCredentials serverCredentials = RALROVO.SCADA.Shared.UserManagement.CredentialsUtilities.ConvertV3Credentils(credentials);
            ScadaConnectedPrincipalState principalState = await m_ServerEnvironment.GetConnectedPrincipalStateAsync(serverCredentials);
            // Overwrites the request's domain and name with the principal's identity, so the
            // engine sees the server-resolved user rather than the values the client sent.
            credentials.Domain = principalState.Principal.Identity.Domain;
            credentials.Name = principalState.Principal.Identity.Name;
        }



        // Request handler for ListUserData
        private async Task<ServerCredentials> ListUserData(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment) {
            // The "format" query parameter goes to TreatRequestV3, which hands the deserialized
            // request to the lambda and serializes the response it returns.
            return await TreatRequestUtilities.TreatRequestV3<ListUserDataResponseV3, ListUserDataRequestV3>(context, string.Empty, requestStream, responseStream, WebServerUtilities.GetQueryParameter(context, "format"), async (RequestV3<ListUserDataRequestV3> request) => {
                // A request that deserialized to null gets an InputError response without touching
                // credentials or the engine.
                if (request == null) return new ResponseV3<ListUserDataResponseV3>(new ResultV3(V3BaseResultCode.InputError, $"Reqest deserialization error - request cannot be empty"));

                // Runs first so that the request passed to the engine already carries the resolved
                // identity; if the lookup throws, the engine is never called.
                await CheckAndFillCredentialsAsync(request.CredentialsV3);
                // A fresh 120 s token for each request, separate from the flush's token.
                CancellationToken token = new CancellationTokenSource(TimeSpan.FromSeconds(APITimeoutInSec)).Token;
                return await m_Engine.ListUserDataAsync(request, token);
            }, serverEnvironment.TreatRequestLoggingConfig, m_Logger, true);
        }

        // Request handler for SetUserData
        private async Task<ServerCredentials> SetUserData(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment) {
            // Same flow as ListUserData, typed for set requests.
            return await TreatRequestUtilities.TreatRequestV3<SetUserDataResponseV3, SetUserDataRequestV3>(context, string.Empty, requestStream, responseStream, WebServerUtilities.GetQueryParameter(context, "format"), async (RequestV3<SetUserDataRequestV3> request) => {
                if (request == null) return new ResponseV3<SetUserDataResponseV3>(new ResultV3(V3BaseResultCode.InputError, $"Reqest deserialization error - request cannot be empty"));

                await CheckAndFillCredentialsAsync(request.CredentialsV3);
                CancellationToken token = new CancellationTokenSource(TimeSpan.FromSeconds(APITimeoutInSec)).Token;
                return await m_Engine.SetUserDataAsync(request, token);
            }, serverEnvironment.TreatRequestLoggingConfig, m_Logger, true);
        }

        // Request handler for UnsetUserData
        private async Task<ServerCredentials> UnsetUserData(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment) {
            // Same flow as ListUserData, typed for unset requests.
            return await TreatRequestUtilities.TreatRequestV3<UnsetUserDataResponseV3, UnsetUserDataRequestV3>(context, string.Empty, requestStream, responseStream, WebServerUtilities.GetQueryParameter(context, "format"), async (RequestV3<UnsetUserDataRequestV3> request) => {
                if (request == null) return new ResponseV3<UnsetUserDataResponseV3>(new ResultV3(V3BaseResultCode.InputError, $"Reqest deserialization error - request cannot be empty"));

                await CheckAndFillCredentialsAsync(request.CredentialsV3);
                CancellationToken token = new CancellationTokenSource(TimeSpan.FromSeconds(APITimeoutInSec)).Token;
                return await m_Engine.UnsetUserDataAsync(request, token);
            }, serverEnvironment.TreatRequestLoggingConfig, m_Logger, true);
        }
        #endregion Module logic
    }
}
