/*
 * Sets up the engine and serves the device endpoints. The constructor wires logging and the
 * diagnostic singletons, initializes the ratings store, the shared Store and AuthProvider, and
 * reads engine settings: test mode, thread pool minimums, and the two-step registration message
 * with its template file. It also hooks a process-wide unhandled-exception logger, which Dispose
 * removes. Device calls come in two layers. Stream methods build a DebugDiagnostic from the
 * HttpContext and hand the body to EngineExtensions.JsonResponseCreator with a lambda that calls
 * the typed method. Each typed method gives EngineExtensions.BaseResponseCreator a lambda that
 * receives the authenticated user and audit context, validates input, determines the permission
 * type and calls Store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Threading.Tasks;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RALROVO.Domain2.Engine
{
	public partial class Domain2ApiImpl : IDisposable
    {
        private readonly Dictionary<string, DateTime> m_UnauthenticationCalls = new Dictionary<string, DateTime>();

        //for debugging zone
        //One moment for debugging (individual specific request)
        private Guid m_TestGuid = new Guid("00000000-0000-0000-0000-000000000011");        
        //for debugging zone

        public Domain2ApiImpl(IOptions<AuthConfig> authConfig, IOptions<AuthModulesConfig> authModulesConfig, IOptions<CacheConfig> cacheConfig, IOptions<SmtpConfig> smtpConfig,                        
            IOptions<StoreConfig> storeConfig, IOptions<StoreModulesConfig> storeImplementationConfig, IOptions<EngineConfig> engineConfig, IOptions<TimePerfVer2Config> timePerfVer2Config,
            IOptions<CallIdentifierConfig> callIdentifierConfig, ILoggerFactory loggerFactory)
		{
            m_LoggerFactory = loggerFactory;
            // The null-conditional leaves Logger null when no factory is supplied, and the guard
            // further down then aborts construction.
            Logger = loggerFactory?.CreateLogger<Domain2ApiImpl>();
            // The shared AppControl logger is replaced only when a real logger exists, so a null
            // factory never overwrites it.
            if (Logger != null) AppControl.Instance.Logger = Logger;

            RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformance.GetInstance.Init(loggerFactory);
            RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Init(loggerFactory, timePerfVer2Config.Value);

            RALROVO.Domain2.Shared.DebugDiagnostic.CallIdentifier.GetInstance.Init(loggerFactory, callIdentifierConfig.Value);

            if (Logger == null)
            {
                // This check comes after the diagnostic singletons' Init calls, so those calls
                // have already run with whatever factory was passed in.
                throw new Exception("Logger is null, service could not start");
            }

            // The handler is registered on the current AppDomain, so it outlives this instance
            // until Dispose(true) unsubscribes it.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExpetionHandler;

			m_EngineConfig = engineConfig.Value;

            // Any failure in this block is rewrapped by the catch below as UNKNOWN_ERROR,
            // including the template DomainException thrown further down.
            try
			{
                InitializeRatingsStore(m_EngineConfig);
                
                // Wait() blocks the constructor until the asynchronous store initialization
                // finishes, so a failure there reaches the catch block as a task exception.
                Store.Store.GetInstance().Initialize(storeConfig.Value, storeImplementationConfig.Value, cacheConfig.Value, loggerFactory).Wait();
                // The Initialize calls above run whether or not test-without-logic mode is on.
                AuthProvider.GetInstance().Initialize(authConfig.Value, authModulesConfig.Value, cacheConfig.Value, smtpConfig.Value, loggerFactory);
                
                m_MaxIntervalBetweenTwoUnauthenticationCalls = m_EngineConfig.EngineApiImplMaxIntervalBetweenTwoUnauthenticationCalls;
                m_IsTestWithoutLogicAndDB = m_EngineConfig.EngineTestWithoutLogicAndDB;

                // The sleep stays 0 unless test-without-logic mode is enabled, so the configured
                // sleep value only matters in that mode.
                m_TestWithoutLogicAndDB_ThreadSleep = 0;
                if (m_IsTestWithoutLogicAndDB)
                {
                    m_TestWithoutLogicAndDB_ThreadSleep = m_EngineConfig.EngineTestWithoutLogicAndDBThreadSleep;
                }

                // The thread pool minimums change only when both values are positive; for example,
                // 50 workers and 0 completion-port threads leaves the pool defaults unchanged.
                if (m_EngineConfig.EngineMinWorkerThreads > 0 && m_EngineConfig.EngineMinCompletitionPortThreads > 0)
                {
                    System.Threading.ThreadPool.SetMinThreads(m_EngineConfig.EngineMinWorkerThreads, m_EngineConfig.EngineMinCompletitionPortThreads); 
                }
                                
                if (string.IsNullOrEmpty(m_EngineConfig.Domain2StepsRegistration_MessageSubject))
                {
                    Logger?.LogWarning($"EngineConfig.Domain2StepsRegistration_MessageSubject is emty");
                }

                // The comparison is exact and case-sensitive, so values such as "HTML" or "text"
                // are logged and replaced with "txt". Only "txt" and "html" survive.
                if(string.IsNullOrEmpty(m_EngineConfig.Domain2StepsRegistration_MessageType) || 
                    (m_EngineConfig.Domain2StepsRegistration_MessageType != "txt" && m_EngineConfig.Domain2StepsRegistration_MessageType != "html"))
                {
                    Logger?.LogWarning($"EngineConfig.Domain2StepsRegistration_MessageType is emty or has bad value, txt is default");
                    m_EngineConfig.Domain2StepsRegistration_MessageType = "txt";
                }

                string fileDomain2RegistrationContent = m_EngineConfig.Domain2StepsRegistration_MessageContentFile;
                // With no file configured, the message content is set to null and construction
                // continues; only a warning is logged.
                if (string.IsNullOrEmpty(fileDomain2RegistrationContent))
                {
                    Logger?.LogWarning($"EngineConfig.Domain2StepsRegistration_MessageContentFile is emty, API methods 2 steps domain registration can throw Exception");
                    m_Domain2StepsRegistration_MessageContent = null;
                } 
                else
                {
                    //cesta k tomuto Suboru bude taka ris adresara ako executable kde su konfiguracne subory ak sa executand nachadza
                    FileInfo fileDomain2RegistrationContentInfo = new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileDomain2RegistrationContent));
                    // A configured file that is missing produces only a warning, and the message
                    // content field is not assigned here.
                    if (!fileDomain2RegistrationContentInfo.Exists)
                    {
                        Logger?.LogWarning($"EngineConfig.Domain2StepsRegistration_MessageContentFile doesn't exist: {fileDomain2RegistrationContentInfo.FullName}, API methods for reset password via mail link can throw Exception");
                    }
                    else
                    {
                        // The whole file is read as one string and used as the registration
                        // message template.
                        using (var reader = new StreamReader(fileDomain2RegistrationContentInfo.FullName))
                        {
                            m_Domain2StepsRegistration_MessageContent = reader.ReadToEnd();
                        }
                        // The template must contain either the "{0}" or the "{RegistrationCode}"
                        // placeholder. "Your code: {RegistrationCode}" passes, while an empty file
                        // or plain "Your code" throws here.
                        if (string.IsNullOrEmpty(m_Domain2StepsRegistration_MessageContent) || (!m_Domain2StepsRegistration_MessageContent.Contains("{0}") && !m_Domain2StepsRegistration_MessageContent.Contains("{RegistrationCode}")))
                        {
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"EngineConfig.Domain2StepsRegistration_MessageContentFile is empty or hasn't '{{0}}' or '{{RegistrationCode}}' placeholder");
                        }
                    }
                }
                
				m_SmtpConfig = smtpConfig.Value;

				IsTest_AdditionalLogging = m_EngineConfig.EngineTest_AdditionalLogging;

				// When test-without-logic mode is off, the Store and AuthProvider singletons are
				// fetched once more after their initialization; the returned instances are
				// discarded.
				if (!m_IsTestWithoutLogicAndDB)
				{
					Store.Store.GetInstance();
					AuthProvider.GetInstance();
				}
			}
            catch (Exception ex)
			{
				// The original exception is kept as the inner exception, so its details remain
				// available behind the generic init error.
				throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Error during Domain2API_Impl init!", ex);
			}
		}
        
        /// <summary>
        /// The call id is the prefix, an underscore and a random string from CallIdentifier, for
        /// example "SetDevice_" followed by that string. The remote IP is null when the connection
        /// or address is absent.
        /// </summary>
        private DebugDiagnostic CreateDebugDiagnostic(string idPrefix, HttpContext httpContext)
        {
            string callId = idPrefix + "_" + CallIdentifier.GetInstance.GetRandomString();            
            return new DebugDiagnostic(callId, httpContext.Connection?.RemoteIpAddress?.ToString(), httpContext.Request.Path);
        }

        private void UnhandledExpetionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // The logged text falls back to "NULL" when the event carries no exception object.
            Logger?.LogCritical($" >> RALROVO.Domain2 Server Critical Exception (UnhandledExpetionHandler): {args.ExceptionObject?.ToString() ?? "NULL"}");
        }

        #region Dispose
        public void Dispose()
        {
            // Standard dispose pattern: the managed cleanup path runs, and finalization is
            // suppressed afterwards.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The m_Disposed flag makes repeated Dispose calls no-ops, so the handler is never
            // unsubscribed twice.
            if (m_Disposed)
            {
                return;
            }
            if (disposing)
            {
                // The handler is removed only on the disposing path, because it was attached in
                // the constructor.
                AppDomain.CurrentDomain.UnhandledException -= UnhandledExpetionHandler;
            }
            m_Disposed = true;
        }
        #endregion Dispose
        
        #region Device
        public async Task<GetUserDevicesResponse> GetUserDevicesAsync(GetUserDevicesRequest getUserDevices, DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.GetUserDevices | PermissionDataKeys.PermissionContext.GetUserDevices | 
                PermissionDataKeys.PermissionContext.GetUserDevices;
            
            // BaseResponseCreator resolves the authenticated user and audit context and passes
            // them to the lambda, which forwards everything unchanged to GetUserDevices.
            return await EngineExtensions.BaseResponseCreator(getUserDevices, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // The handler on 261's request (Guid, Domain, Application) is GetUserDevices (19.cs)
                    return await GetUserDevices(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx);
                }, true, true);
        }

        /// <summary>
        /// If Guid is not specified then new device is created 
        /// </summary>        
        /// <param name="setDeviceRequest"></param>
        /// <returns></returns>
        public async Task<SetDeviceResponse> SetDeviceAsync(SetDeviceRequest setDeviceRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.SetDevice | PermissionDataKeys.PermissionContext.SetDevice;

            return await EngineExtensions.BaseResponseCreator(setDeviceRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>                                                     
            {
                // This stays null until one of the insert or update branches below assigns the
                // Guid that is returned.
                Guid? responseGuid = null;

                //oper type
                Extensions.EngineExtensions.CheckInputValue(req.OperType, "operType", (x) => (x != 0) && (x != 1));                
                // The value checked is OperType, but the reported name is "guid", because the
                // failing condition is an update without a device Guid.
                Extensions.EngineExtensions.CheckInputValue(req.OperType, "guid", (x) => (x == 1) && !req.Guid.HasValue);

                Extensions.EngineExtensions.CheckInputValue(req.Domain, "domain", (x) => x == Guid.Empty);
                Extensions.EngineExtensions.CheckInputValue(req.User, "user", (x) => x == Guid.Empty);
                // With a null predicate, only the raw device info itself is passed for checking.
                Extensions.EngineExtensions.CheckInputValue(req.GetDeviceInfoRaw(), "deviceInfo", null);

                //obtaining permission type before obtaining DeviceInfo - need for obtaining data
                PermissionDataKeys.PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, req.User, req.Domain, req.OperType);
                auditMessageCtx.PermType = permissionType;

                Guid ownerDomain = Guid.Empty;
                Guid ownerUser = Guid.Empty;
                if (req.OperType == 1)
                {
                    // For an update, the device is looked up among the request user's devices in
                    // the request domain. Its stored owner context, not the request, then decides
                    // the permission check.
                    DeviceInfo deviceInfoExist = (await Store.Store.GetInstance().GetDeviceInfoAsync(req.User, req.Domain, null, null, auditMessageCtx)).FirstOrDefault(d => d.Guid == req.Guid);
                    if (deviceInfoExist == null)
                    {
                        throw new DomainException(DomainExceptionType.NO_DATA_FOUND, $"Device with Guid not found: {req.Guid.ToString()}");
                    }

                    ownerDomain = deviceInfoExist.OwnerContext_Domain;
                    ownerUser = deviceInfoExist.OwnerContext_User;
                } else 
                {
                    // For an insert, the owner context is simply the domain and user named in the
                    // request.
                    ownerDomain = req.Domain;
                    ownerUser = req.User;
                }

                DeviceInfo deviceInfo = req.GetDeviceInfo_CheckPermission(authUser, permissionType, permissionCtx, ownerDomain, ownerUser);
                                
                if (req.OperType == 0)
                {
                    // An insert requires a non-empty DeviceIdentifier.
                    Extensions.EngineExtensions.CheckInputsToNullAnToStringEmpty(deviceInfo, DeviceInfo.DeviceInfoKeys.DeviceIdentifier);

                    // Registered is set on the server in UTC, and Enable defaults to true when the
                    // client leaves it null.
                    deviceInfo.Registered = DateTime.UtcNow;                    
                    if (deviceInfo.Enable == null)
                    {
                        deviceInfo.Enable = true;
                    }
                    // The Guid generated by the store is returned to the caller and also written
                    // back onto the device object.
                    Guid insertGuid = await Store.Store.GetInstance().InsertDeviceAsync(deviceInfo, string.Empty, auditMessageCtx);
                    responseGuid = insertGuid;
                    deviceInfo.Guid = insertGuid;
                }
                else
                {
                    // An update keeps the caller's Guid, which the store lookup above has already
                    // confirmed.
                    deviceInfo.Guid = req.Guid.Value;
                    responseGuid = req.Guid;

                    await Store.Store.GetInstance().UpdateDeviceInfoAsync(deviceInfo, string.Empty, auditMessageCtx);
                }

                return new SetDeviceResponse { Guid = responseGuid };

            }, true, false, true);
        }

        public async Task<DeleteDeviceResponse> DeleteDeviceAsync(DeleteDeviceRequest deleteDeviceRequest, DebugDiagnostic debugDiagnostic)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.RemoveDevice | PermissionDataKeys.PermissionContext.RemoveDevice;


            return await EngineExtensions.BaseResponseCreator(deleteDeviceRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // The device may be named by either Guid or DeviceIdentifier. The request is
                // rejected only when the Guid is null or empty and the identifier is also null or
                // empty.
                Extensions.EngineExtensions.CheckInputValue(req.DeviceGuid, "DeviceGuid/DeviceIdentifier", (x) => (req.DeviceGuid == Guid.Empty || req.DeviceGuid == null) && (string.IsNullOrEmpty(req.DeviceIdentifier)));
                Extensions.EngineExtensions.CheckInputValue(req.Domain, "domain", (x) => x == Guid.Empty);                
                Extensions.EngineExtensions.CheckInputValue(req.User, "user", (x) => x == Guid.Empty);

                PermissionDataKeys.PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, req.User, req.Domain);
                auditMessageCtx.PermType = permissionType;

                // A non-empty DeviceGuid takes precedence over DeviceIdentifier. With DeviceGuid
                // null and DeviceIdentifier "abc", the first device whose identifier equals "abc"
                // is chosen. The lookup is also narrowed by req.Application.
                DeviceInfo deviceInfo = (await Store.Store.GetInstance().GetDeviceInfoAsync(req.User, req.Domain, req.Application, null, auditMessageCtx)).
                    FirstOrDefault(d => req.DeviceGuid != null && req.DeviceGuid != Guid.Empty ? d.Guid == req.DeviceGuid.Value : d.DeviceIdentifier == req.DeviceIdentifier);
                if (deviceInfo == null)
                {
                    throw new DomainException(DomainExceptionType.NO_DATA_FOUND, "Device not found");
                }

                // Permission is checked against the stored record's Guid key. This runs after the
                // lookup, so a caller sees "Device not found" before any rights error.
                if (!PermissionManager.IsPermitted<DeviceInfo, DeviceInfo.DeviceInfoKeys>(authUser, deviceInfo, DeviceInfo.DeviceInfoKeys.Guid, permissionType, permissionCtx))
                {
                    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for deleting device");
                }

                // The delete uses the Guid of the record that was found, so a request that named
                // the device only by identifier still deletes by Guid.
                await Store.Store.GetInstance().DeleteDeviceAsync(req.User, deviceInfo.Guid.Value, req.Application, string.Empty, auditMessageCtx, false);

                return new DeleteDeviceResponse();

            }, true, false, true);
        }
        #endregion Device

        #region Device JSON
        public async Task<Stream> GetUserDevicesAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            // The prefix identifies the endpoint in the call id, and the same diagnostic object is
            // reused by the typed call inside the lambda.
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("GetUserDevices", httpContext);

            // JsonResponseCreator takes the request stream, the route string and a lambda that
            // runs the typed GetUserDevicesAsync. The last callback receives the raw JSON text and
            // stores it in rawJsonRequest.
            return await EngineExtensions.JsonResponseCreator

            <GetUserDevicesRequest, GetUserDevicesResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/get/userDevices", async (req) => await GetUserDevicesAsync(req, debugDiagnostic),
                (jsonReq) => { rawJsonRequest = jsonReq; });
        }

        public async Task<Stream> SetDeviceAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("SetDevice", httpContext);

            // This follows the same pattern as the other JSON wrappers: the set/device route, with
            // the typed SetDeviceAsync doing the insert-or-update work.
            return await EngineExtensions.JsonResponseCreator

                <SetDeviceRequest, SetDeviceResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/device", async (req) => await SetDeviceAsync(req, debugDiagnostic),
                (jsonReq) => { rawJsonRequest = jsonReq; });
        }

        public async Task<Stream> DeleteDeviceAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("DeleteDevice", httpContext);

            // This follows the same pattern for the delete/device route and forwards to the typed
            // DeleteDeviceAsync.
            return await EngineExtensions.JsonResponseCreator<DeleteDeviceRequest, DeleteDeviceResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/delete/device",
                async (req) => await DeleteDeviceAsync(req, debugDiagnostic),
                (jsonReq) => { rawJsonRequest = jsonReq; });
        }
        #endregion Device JSON

        #region Domain Info
        #endregion Domain Info

        #region Default Domain Setting

        #endregion Default Domain Setting

        #region Default Domain Setting based on link code

        #endregion Default Domain Setting based on link code
         
    }
}
