/*
 * Implements the device, health-check, change-polling, monitoring and role-default parts of the
 * partial API class. Most public methods pass their request and a permission context to
 * BaseResponseCreator together with a lambda. The lambda receives the authenticated user and an
 * audit context, checks input and permissions, and calls the Store singleton. PingAsync is the
 * exception and calls the store directly. InitializeRatingsStore reads the monitoring settings,
 * creates the StatServer client and starts a repeating timer. The per-call hook RateIt and the
 * timer handler RatePassiveData both build messages and send them through SendRatingMessage. They
 * do this only while m_StatServerEnabled is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Timers;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Authentication;
using RALROVO.Domain2.Store.Changes;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Core.Extensions;
using RALROVO.Core.ServerMonitor;
using RALROVO.Core.Configuration;
using RALROVO.Domain2.Engine.Configuration;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.StatServer.Shared;
using RALROVO.StatServer.Shared.Configuration;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl: I_DS_API
    {
        public async Task<SetDeviceResponse> SetDeviceAsync(SetDeviceRequest setDeviceRequest)
        {
            // The operation code in the request picks the path through the switch below: 0 creates
            // a device and 1 edits an existing one.
            const uint operTypeCreate = 0u;
            const uint operTypeEdit = 1u;

            PermissionContext permissionCtx = PermissionContext.API_SetDeviceAsync;
            return await this.BaseResponseCreator<SetDeviceRequest, SetDeviceResponse>(
                setDeviceRequest,
                permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // Stays null until one of the switch branches runs, and it carries the device
                    // Guid returned to the caller.
                    Guid? responseGuid = null;

                    //-- check input
                    this.CheckInputValue(req.OperType, "operType", (x) => (
                                              x != operTypeCreate && 
                                              x != operTypeEdit
                                           ));
                    // The value checked is the operation type, but the message names "guid": an
                    // edit request that has no Guid is rejected, while a create request passes
                    // this check whatever Guid it carries.
                    this.CheckInputValue(req.OperType, "guid", (x) => (
                                              x == operTypeEdit &&
                                              !req.Guid.HasValue
                                           ));
                    this.CheckInputValue(req.Domain, "domain", (x) => x == Guid.Empty);
                    this.CheckInputValue(req.User, "user", (x) => x == Guid.Empty);
                    // The raw device info is checked without a predicate, unlike the checks above.
                    this.CheckInputValue(req.GetDeviceInfoRaw(), "deviceInfo");

                    //-- find all DeviceInfo's
                    PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx,
                        req.User, req.Domain, req.OperType);
                    // Recorded on the audit context so that the store calls below are logged with
                    // the resolved permission type.
                    auditMessageCtx.PermType = permissionType;

                    Guid domainForSearching = Guid.Empty;
                    Guid userForSearching = Guid.Empty;

                    // Owner domain and user used for the permission check: for an edit they come
                    // from the stored device, for a create they come from the request.
                    if (req.OperType == operTypeEdit)
                    {
                        // Searches only the devices listed for the request's user and domain, so a
                        // Guid belonging to another owner is reported as not found.
                        DeviceInfo deviceInfoFromStore = (await Store.Store.GetInstance().GetDeviceInfoAsync(req.User, req.Domain, null, auditMessageCtx))
                                                     .FirstOrDefault(d => d.Guid == req.Guid);
                        if (deviceInfoFromStore == null)
                        {
                            throw new DomainException(DomainExceptionType.UserOrGroupIdentifierNotExist, "Device with Guid not found: " + req.Guid);
                        }

                        domainForSearching = deviceInfoFromStore.OwnerContext_Domain;
                        userForSearching = deviceInfoFromStore.OwnerContext_User;
                    }
                    else
                    {
                        domainForSearching = req.Domain;
                        userForSearching = req.User;
                    }

                    // Turns the request into a DeviceInfo and checks it against the owner context
                    // resolved above, so an edit is judged by who owns the stored device.
                    DeviceInfo deviceInfo = req.GetDeviceInfo_CheckPermission(authUser, permissionType, permissionCtx, domainForSearching, userForSearching);


                    switch (req.OperType)
                    {
                            //-- CREATE NEW
                        case operTypeCreate:

                            //-- Check mandatory
                            this.CheckInputsToNullAnToStringEmpty(deviceInfo, DeviceInfo.DeviceInfoKeys.DeviceIdentifier);

                            // The registration time is always set by the server in UTC and
                            // overwrites any value the client sent.
                            deviceInfo.Registered = DateTime.UtcNow;
                            // A device created without an explicit Enable value starts enabled; an
                            // explicit false is kept.
                            if (!deviceInfo.Enable.HasValue) {	deviceInfo.Enable = true; }

                            // The store returns the new device's Guid, which is copied into both
                            // the response and the local object.
                            Guid insertedDeviceGuid = await Store.Store.GetInstance().InsertDeviceAsync(deviceInfo, String.Empty, auditMessageCtx);
                            responseGuid = insertedDeviceGuid;
                            deviceInfo.Guid = insertedDeviceGuid;

                            break;

                            //-- UPDATE
                        case operTypeEdit:

                            // Safe to dereference, because the guid check above already rejects an
                            // edit request whose Guid has no value.
                            deviceInfo.Guid = req.Guid.Value;
                            responseGuid = req.Guid;

                            // The whole DeviceInfo built from the request is passed for update,
                            // with an empty string as the second argument.
                            await Store.Store.GetInstance().UpdateDeviceInfoAsync(deviceInfo, String.Empty, auditMessageCtx);

                            break;
                    }

                    var resp = new SetDeviceResponse()
                    {
                        Guid = responseGuid
                    };

                    return resp;
                }, true, false, true);
        }

        /// <summary>
        /// Deletes one device found by Guid or by device identifier within a user's device list.
        /// The request must pass two checks before the device is removed: the general permission
        /// type and a per-device permission check.
        /// </summary>
        public async Task<DeleteDeviceResponse> DeleteDeviceAsync(DeleteDeviceRequest deleteDeviceRequest)
        {
            PermissionContext permissionCtx = PermissionContext.API_DeleteDeviceAsync;
            return await this.BaseResponseCreator<DeleteDeviceRequest, DeleteDeviceResponse>(   deleteDeviceRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //-- check input - either device guid or device identifier must be given
                    this.CheckInputValue(req.DeviceGuid, "DeviceGuid/DeviceIdentifier", (x) =>
                          (req.DeviceGuid == null || req.DeviceGuid == Guid.Empty) &&
                          String.IsNullOrEmpty(req.DeviceIdentifier));

                    this.CheckInputValue(req.Domain, "domain", (x) => x == Guid.Empty);
                    this.CheckInputValue(req.User, "user", (x) => x == Guid.Empty);

                    //-- Check Permissions
                    PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx,
                        req.User, req.Domain);
                    auditMessageCtx.PermType = permissionType;

                    // Loads every device of the request's user in the request's domain; the match
                    // below searches only this list.
                    var devices = await Store.Store.GetInstance().GetDeviceInfoAsync(req.User, req.Domain, null, auditMessageCtx);
                    // When DeviceGuid has a non-empty value, only the Guid is matched and DeviceIdentifier
                    // is ignored. The identifier is used only when no non-empty Guid was sent.
                    var device = devices.FirstOrDefault(d =>
                    req.DeviceGuid.HasValue && req.DeviceGuid.Value != Guid.Empty ? d.Guid == req.DeviceGuid.Value : d.DeviceIdentifier == req.DeviceIdentifier);

                    // Covers both an unknown Guid and an unknown identifier, and both get the same
                    // error.
                    if (device == null)
                    {
                        throw new DomainException(DomainExceptionType.UserOrGroupIdentifierNotExist, "Device not found");
                    }

                    // A second, per-device check keyed on the device's Guid, made after the
                    // general permission type was found.
                    Boolean hasPermission = PermissionManager.IsPermitted<DeviceInfo, DeviceInfo.DeviceInfoKeys>(
                        authUser,
                        device,
                        DeviceInfo.DeviceInfoKeys.Guid,
                        permissionType,
                        permissionCtx);
                    if (!hasPermission)
                    {
                        throw new DomainException(DomainExceptionType.ForbiddenUserOrGroup, "User hasn't right for deleting device");
                    }

                    //-- delete
                    await Store.Store.GetInstance().DeleteDeviceAsync(req.User, device.Guid.Value, String.Empty, auditMessageCtx);

                    return new DeleteDeviceResponse();
                }, true, false, true);
        }

        /// <summary>
        /// Does not go through BaseResponseCreator, so this method runs no permission or audit step
        /// of its own.
        /// </summary>
        public async Task<PingResponse> PingAsync(PingRequest request)
        {
            // Fixed at true, so IsOk depends only on the store's ping result.
            Boolean isOkService = true;
            Boolean isOkStore = await Store.Store.GetInstance().PingAsync();

            PingResponse pingResponse =  new PingResponse() {
                ServerTime = DateTime.UtcNow,
                IsOk = isOkService && isOkStore
            };

            return pingResponse;
        }


        /// <summary>
        /// Reports whether anything changed since req.From, either across all domains or for one
        /// domain and, optionally, one user or group in it.
        /// </summary>
        public async Task<GetIsChangeResponse> GetIsChangeAsync(GetIsChangeRequest request)
        {
            var context = PermissionContext.API_GetIsChangeAsync;
            var response = await this.BaseResponseCreator<GetIsChangeRequest, GetIsChangeResponse>(request, context, 
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                var result = new GetIsChangeResponse();
                if (!req.DomainId.HasValue)
                {
                    // With no domain given, the user and group ids are not examined at all.
                    result.IsChange = ChangeController.Instance.IsAnyDomainChange(req.From);
                }
                else
                {
                    result.IsChange = await ChangeController.Instance.IsDomainChange(req.From, req.DomainId.Value);
                    // Each later check runs only while no change has been found yet. For example,
                    // if the domain reports no change and the user does, the group query is
                    // skipped. Because IsChange is false at that point, the |= acts as a plain
                    // assignment.
                    if (!result.IsChange && req.UserId.HasValue)
                    {
                        result.IsChange |= await ChangeController.Instance.IsUserChange(req.From, req.DomainId.Value, req.UserId.Value);
                    }
                    if (!result.IsChange && req.GroupId.HasValue)
                    {
                        result.IsChange |= await ChangeController.Instance.IsGroupChange(req.From, req.DomainId.Value, req.GroupId.Value);
                    }
                }
                // Server time in UTC, which the client can send back as From in its next poll.
                result.ServerTime = DateTime.UtcNow;
                var resultTask = Task.FromResult(result);
                return resultTask.Result;
            },
            requiredHeaders : true, checkAuthToken : true);
            
            return response;
        }

        
        /// <summary>
        /// Reads the monitoring settings, creates the StatServer client and starts the timer for
        /// passive data. Any failure is wrapped in a DomainException of type
        /// InternalEngineException.
        /// </summary>
        private void InitializeRatingsStore()
        {
            try
            {
                // This flag decides whether a client is created, and RateIt, RatePassiveData and
                // SendRatingMessage all check it again.
                m_StatServerEnabled = AppSettingsGetter.GetBool("SaveMonitoringToStatServer", false);
                m_StatServerId = AppSettingsGetter.GetString("ServerMonitoringServerName", "DomainServer2");

                //-- Kontrola & nastaveni StatServer klienta
                int udpPort = AppSettingsGetter.GetInt32("ServerMonitoringUdpPort", 6000, 0, Int32.MaxValue);
                string ipAddressOrHostname = AppSettingsGetter.GetString("ServerMonitoringIpAddressOrHostname", "127.0.0.1");
                // The last two numbers are the range given to the getter next to the default, here
                // 50 to 1536 with 1024 as the default.
                int statServerMessageMaxSize = AppSettingsGetter.GetInt32("ServerMonitoringMaxMessageSize", 1024, 50, 1536);
                // The client is created only when sending is enabled, so SendRatingMessage must
                // not be reached while it is disabled.
                if (m_StatServerEnabled)
                {
                    m_StatServerClient = new StatServerClient(ipAddressOrHostname, udpPort, statServerMessageMaxSize, ProtocolVersion.UDP_V2);
                }

                //-- Nastaveni kontextu pro pasivni data = pouzito v rate timeru i v API metode
                m_ContextData = MonitoringContextConfig.GetConfiguration.GetContextConfigAllValues;


                // The timer is created and started even when StatServer sending is disabled; in
                // that case each tick builds nothing because the handler checks the flag first.
                m_RatingSaveTimer = new Timer();
                m_RatingSaveTimer.Elapsed += RatePassiveData;
                // The setting is in seconds and is converted to milliseconds, so the default 60
                // gives 60000.
                m_RatingSaveTimer.Interval =  AppSettingsGetter.GetInt32("ServerMonitoringPeriodForPassiveData", 60, 1, Int32.MaxValue) * 1000;
                // The timer fires again after every interval rather than once.
                m_RatingSaveTimer.AutoReset = true;
                m_RatingSaveTimer.Start();

                //-- Nastaveni CQRS statistik
                if (m_StatServerEnabled)
                {
                    //!o Nastaveni Store pro ukladani CQRS statistik
                    Boolean saveMonitoringToStatServer_StoreExtraStats = AppSettingsGetter.GetBool("SaveMonitoringToStatServer_StoreExtraStats", false);
                    // The static settings on Store are filled in only when sending is enabled and
                    // this extra-stats flag is also true; otherwise they are left unchanged.
                    if (saveMonitoringToStatServer_StoreExtraStats)
                    {
                        Store.Store.SaveMonitoringToStatServer_StoreExtraStats = saveMonitoringToStatServer_StoreExtraStats;
                        Store.Store.StatServerClient = m_StatServerClient;
                        Store.Store.StatServerId = m_StatServerId;
                        Store.Store.ContextData = m_ContextData;
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception.
                throw new DomainException(DomainExceptionType.InternalEngineException, "Error during Domain2API_Impl init!", ex);
            }
        }

        //-- method for rating
        internal void RateIt(String apiMethodName, double requestMessageLength, double responseMessageLength, String clientKey, double messageDuration, Boolean clientKeyPresent = true)
        {
            // When sending is disabled the method does nothing, so callers do not need to check
            // the flag.
            if (m_StatServerEnabled)
            {
                //-- Preparing response message
                Message message = new Message(m_StatServerId);

                //-- Record general statistical results
                message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringRequestsTotalCountPath, 1, MessageOperation.Count));
                // Every request adds 1 to both a total count and a per-minute rate, and the byte
                // counts below follow the same count-plus-rate pattern.
                message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringRequestsPerMinuteRatePath, 1, MessageOperation.Rate));
                message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringBytesReceivedTotalCountPath, requestMessageLength, MessageOperation.Count));
                message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringBytesReceivedPerMinuteRatePath, requestMessageLength, MessageOperation.Rate));
                message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringBytesTransmittedTotalCountPath, responseMessageLength, MessageOperation.Count));
                message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringBytesTransmittedPerMinuteRatePath, responseMessageLength, MessageOperation.Rate));
                if (clientKeyPresent)
                {
                    // The client key is sent as a unique-rate value, so the same key seen again
                    // within the rate window is not counted twice.
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringSessionsPerMinuteRatePath, clientKey, MessageOperation.RateUnique));
                }
                // The same duration feeds a maximum and an average.
                message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringMaxRequestTimeRatePath, messageDuration, MessageOperation.RateMax));
                message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringAverageRequestTimeRatePath, messageDuration, MessageOperation.RateAverage));

                //-- Store statistic for particular API method (if method name is not empty)
                if (!String.IsNullOrEmpty(apiMethodName))
                {
                    // Per-method entries repeat the general ones under the same paths with "_" and
                    // the method name appended, for example the total-count path plus
                    // "_SetDeviceAsync". They leave out the session entry, so a message carries 8
                    // or 9 general entries and 8 more when a method name is given.
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringRequestsTotalCountPath + "_" + apiMethodName, 1, MessageOperation.Count));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringRequestsPerMinuteRatePath + "_" + apiMethodName, 1, MessageOperation.Rate));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringBytesReceivedTotalCountPath + "_" + apiMethodName, requestMessageLength, MessageOperation.Count));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringBytesReceivedPerMinuteRatePath + "_" + apiMethodName, requestMessageLength, MessageOperation.Rate));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringBytesTransmittedTotalCountPath + "_" + apiMethodName, responseMessageLength, MessageOperation.Count));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringBytesTransmittedPerMinuteRatePath + "_" + apiMethodName, responseMessageLength, MessageOperation.Rate));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringMaxRequestTimeRatePath + "_" + apiMethodName, messageDuration, MessageOperation.RateMax));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringAverageRequestTimeRatePath + "_" + apiMethodName, messageDuration, MessageOperation.RateAverage));
                }

                // The context values loaded at start-up are attached to every message when they
                // are present.
                if (m_ContextData != null)
                {
                    message.ContextData.AddRange(m_ContextData);
                }

                SendRatingMessage(message);
            }

            return;
        }

        /// <summary>
        /// Timer handler for values sampled at each tick rather than per request. Because it is
        /// async void, the catch below is the only place its exceptions are handled.
        /// </summary>
        private async void RatePassiveData(Object sender, ElapsedEventArgs e)
        {
            try
            {
                if (m_StatServerEnabled)
                { 
                    //-- Preparing response message
                    Message message = new Message(m_StatServerId);

                    //-- Pasivni data
                    List<TokenInfo> listOfTokens = Store.Store.GetInstance().GetTokenInfoAsync().Result;
                    // Token count is sent raw, and the unique-principal count keeps one token per
                    // distinct User.
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringTokenPrincipalCountPath, listOfTokens.Count, MessageOperation.Raw));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringUniquePrincipalCountPath, listOfTokens.DistinctBy(x => x.User).Count(), MessageOperation.Raw));

                    //-- System monitor data 
                    MemoryStatusEx memoryInfo = MemoryInfo.GetMemoryInfo();
                    // Process working set is sent as an average, available physical memory as a
                    // minimum, and the total and load values as raw samples.
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringProcessPhysicalMemoryUsedPath, Environment.WorkingSet, MessageOperation.Average));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringServerPhysicalMemoryTotalPath, memoryInfo.ullTotalPhys, MessageOperation.Raw));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringServerPhysicalMemoryAvailablePath, memoryInfo.ullAvailPhys, MessageOperation.Min));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringServerPhysicalMemoryLoadPath, memoryInfo.dwMemoryLoad, MessageOperation.Raw));

                    // The tuple's first three items go to the domain, user and group count paths,
                    // in that order.
                    var statistics = (await Store.Store.GetInstance().GetStatisticsInfoAsync());
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringDomainsCountPath, statistics.Item1, MessageOperation.Raw));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringUsersCountPath, statistics.Item2, MessageOperation.Raw));
                    message.MessageData.Add(new MessageData(Domain2API_Impl.ServerMonitoringGroupsCountPath, statistics.Item3, MessageOperation.Raw));


                    // Attached the same way as in RateIt.
                    if (m_ContextData != null)
                    {
                        message.ContextData.AddRange(m_ContextData);
                    }

                    SendRatingMessage(message);
                }

            }
            catch (Exception exception)
            {
                // Traced as Critical with the current thread id and then flushed, so the failure
                // is recorded and does not escape from the timer callback.
                Domain2TraceSource.Engine.TraceEvent(TraceEventType.Critical, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> RALROVO.Domain2 Server Exception (RatePassiveData): {0}", exception.ToString());
                Domain2TraceSource.Engine.Flush();
            }

        }

        /// <summary>
        /// Shared sender for RateIt and RatePassiveData. It throws when sending is disabled, which
        /// matches the client being created only when the flag is set.
        /// </summary>
        private void SendRatingMessage(Message message)
        {
            if (!m_StatServerEnabled)
            {
                throw new Exception("StatServer is not enabled.");
            }

            m_StatServerClient.SendMessage(message);
        }
        /// <summary>
        /// Returns the store's permission list for the request's domain and user. Note the argument
        /// order (Domain, User), which differs from the (User, Domain) order of the device store
        /// calls above.
        /// </summary>
        public async Task<GetPermissionListResponse> GetPermissionListAsync(GetPermissionListRequest getPermissionListRequest)
        {
            PermissionContext permissionCtx = PermissionContext.API_GetPermissionListAsync;

            return await this.BaseResponseCreator<GetPermissionListRequest, GetPermissionListResponse>(getPermissionListRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                GetPermissionListResponse getPermissionListResponse =  new GetPermissionListResponse()
                {
                    Permissions = (await Store.Store.GetInstance().GetPermissionListAsync(req.Domain, req.User, auditMessageCtx)).ToList()
                };

                return getPermissionListResponse;
            });
        }

        /// <summary>
        /// Reads the role default settings from the store; no field of the request is used apart
        /// from what BaseResponseCreator handles.
        /// </summary>
        public async Task<GetRoleDefaultSettingResponse> GetRoleDefaultSettingAsync(GetRoleDefaultSettingRequest getRoleDefaultSettingRequest)
        {
            PermissionContext permissionCtx = PermissionContext.API_GetRoleDefaultSettingAsync;

            return await this.BaseResponseCreator<GetRoleDefaultSettingRequest, GetRoleDefaultSettingResponse>(
                getRoleDefaultSettingRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    GetRoleDefaultSettingResponse getRoleDefaultSettingResponse = new GetRoleDefaultSettingResponse()
                    {
                        RoleDefaultList = (await Store.Store.GetInstance().GetRoleDefaultSettingAsync(auditMessageCtx)).ToList()
                    };

                    return getRoleDefaultSettingResponse;
                }, true, true, false, false);
        }

        /// <summary>
        /// Writes the given role default list to the store.
        /// </summary>
        public async Task<SetRoleDefaultSettingResponse> SetRoleDefaultSettingAsync(SetRoleDefaultSettingRequest setRoleDefaultSettingRequest)
        {
            PermissionContext permissionCtx = PermissionContext.API_SetRoleDefaultSettingAsync;

            return await this.BaseResponseCreator<SetRoleDefaultSettingRequest, SetRoleDefaultSettingResponse>(
                setRoleDefaultSettingRequest, permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    await Store.Store.GetInstance().WriteRoleDefaultSettingAsync(req.RoleDefaultList, auditMessageCtx);

                    // The response echoes the request's list rather than reading the settings back
                    // from the store.
                    SetRoleDefaultSettingResponse setRoleDefaultSettingResponse = new SetRoleDefaultSettingResponse()
                    {
                        RoleDefaultList = req.RoleDefaultList
                    };

                    return setRoleDefaultSettingResponse;
                }, true, false);
        }
    }
}
