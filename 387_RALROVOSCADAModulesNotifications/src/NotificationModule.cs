/*
 * Hosts the notifications features inside the SCADA server and acts as an alarm history provider.
 * The constructor loads the file configuration, the rights cache and the alarm server client.
 * ModuleLoaded then opens structured storage, builds the AlarmHistoryManager on that storage and
 * registers the module for alarm history and REST calls. Until ModuleLoaded has run, the history
 * and version-info methods have no storage or manager to use. History queries are paged: one extra
 * incident is fetched to detect whether another page exists. Project start, project stop and
 * dispose are passed on to the manager.
 */
using RALROVO.AlarmServer2.ServerAccess;
using RALROVO.AlarmServer2.Shared.Api;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Service.Shared;
using RALROVO.SCADA.Modules.Notifications.Data;
using RALROVO.SCADA.Modules.Notifications.Service;
using RALROVO.SCADA.Modules.Notifications.Shared.Data;
using RALROVO.SCADA.Modules.Notifications.Shared.RemoteData;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

using NotificationsAlarmState = RALROVO.SCADA.Modules.Notifications.Shared.Data.NotificationsAlarmState;
namespace RALROVO.SCADA.Modules.Notifications
{
    public partial class NotificationModule : SystemModule, IAlarmHistoryProvider
    {
        /// <summary>
        /// Loaded once in the constructor; it supplies the alarm server URI and the interval that
        /// the history manager uses to check for data to process.
        /// </summary>
        private NotificationModuleConfig m_Config;
        private ModulesNotificationsRightsCache m_ModulesNotificationsRightsCache;
        /// <summary>
        /// Null until ModuleLoaded initialises structured storage with this module's schema.
        /// </summary>
        private IStructuredStorageClientFacade m_StructuredStorageClientFacade;
        private AlarmServer2Client m_AlarmServer2Client;
        /// <summary>
        /// ModuleLoaded sets this to null, and it is passed as is to the storage operation and the
        /// history manager.
        /// </summary>
        private CancellationToken? m_CancellationToken;
        /// <summary>
        /// Created in ModuleLoaded; until then ProjectStarting and ProjectStopping skip it through
        /// the null-conditional calls.
        /// </summary>
        private AlarmHistoryManager m_AlarmHistoryManager;
        /// <summary>
        /// One shared instance with ModuleInstantiated set, appended to every module data
        /// introduction list.
        /// </summary>
        private Introduction m_Introduction;
        private ILogger m_Logger;

        public const string SCHEMA = "ScadaModuleNotifications";

        /// <summary>
        /// Returns the given array unchanged; the rights table is not consulted.
        /// </summary>
        public RALROVO.SCADA.Shared.Data.DataPoint[] FilterOutDataPointsForHistory(GenericEffectiveRightsTable rightsTable, RALROVO.SCADA.Shared.Data.DataPoint[] dataPoints)
        {
            return dataPoints;
        }

        /// <summary>
        /// Builds one page of history. valueCount + 1 incidents are requested so that a further
        /// page can be detected without a second query. For example, valueOffset 20 and valueCount
        /// 10 ask for 11 incidents. If 11 come back, NextValueOffset becomes 30 and only 10 are
        /// turned into items. Fewer than 11 gives -1, meaning no further page.
        /// </summary>
        public async Task<AlarmHistory> GetAlarmHistoryAsync(Guid projectId, RALROVO.SCADA.Shared.Data.DataPoint[] dataPoints, DateTime utcFrom, DateTime utcTo, Int32 valueOffset, Int32 valueCount)
        {
            Guid? pointId = null;
            NotificationsAlarmHistoryIncidentState? incidentState = null;
            Dictionary<Guid, Guid[]> projectDatapoints = new Dictionary<Guid, Guid[]>();
            Guid[] datapointsFilter = null;
            HashSet<Guid> datapointsFilterToResult = null;

            // With fewer than 10 points, their ids go into the storage query as a filter. With
            // more, the project maps to a null array and the ids are instead checked in memory
            // against a hash set while items are built.
            if (dataPoints.Length < 10)
            {
                datapointsFilter = dataPoints.Select(d => d.Id).ToArray();
            }
            else
            {
                datapointsFilterToResult = dataPoints.Select(d => d.Id).Distinct().ToHashSet();
            }

            projectDatapoints.Add(projectId, datapointsFilter);

            Boolean loadDataSent = true;
            IEnumerable<NotificationsAlarmHistoryIncident> incidentsHistory = await m_AlarmHistoryManager.GetIncidents(pointId, incidentState, projectDatapoints, utcFrom, utcTo, valueOffset, valueCount + 1, loadDataSent);

            Int32 nextValueOffset;
            Int32 count = incidentsHistory.Count();

            // Exactly one incident beyond the page size means more data exists; count is then
            // trimmed back so that the extra incident is not emitted.
            if (count == valueCount + 1)
            {
                nextValueOffset = valueOffset + valueCount;
                count = valueCount;
            }
            else
            {
                nextValueOffset = -1;
            }

            AlarmHistory alarmHistory = new AlarmHistory()
            {
                ProjectId = projectId,
                NextValueOffset = nextValueOffset,
                History = CreateAlarmHistory(datapointsFilterToResult, incidentsHistory, count)
            };
            return alarmHistory;
        }

        /// <summary>
        /// Takes at most useCount incidents in order and emits one item per non-null IncidentData
        /// entry. The incident's PointId is checked, so all entries of an incident are kept or
        /// dropped together. For example, incidents holding 3 and 2 entries with useCount 1 yield 3
        /// items. A null dataPoints set keeps every point.
        /// </summary>
        private static List<AlarmHistoryItem> CreateAlarmHistory(HashSet<Guid> dataPoints, IEnumerable<NotificationsAlarmHistoryIncident> incidentsHistory, Int32 useCount)
        {
            List<AlarmHistoryItem> result = new();

            // A null history gives a count of 0 and so an empty list.
            Int32 history_count = Math.Min(useCount, incidentsHistory == null ? 0 : incidentsHistory.Count());

            if (history_count > 0)
            {
                Int32 i = 0;
                foreach (NotificationsAlarmHistoryIncident alarmHistoryIncident in incidentsHistory)
                {
                    // The counter is raised before the check, so the loop stops on incident
                    // useCount + 1, which is the extra paging probe.
                    i++;
                    if (i > history_count)
                    {
                        break;
                    }

                    if (alarmHistoryIncident.IncidentData != null)
                    {
                        foreach (NotificationsAlarmHistoryIncidentData incidentData in alarmHistoryIncident.IncidentData)
                        {
                            if (incidentData != null)
                            {
                                if (dataPoints == null || dataPoints.Contains(alarmHistoryIncident.PointId))
                                {
                                    AlarmHistoryItem item = new()
                                    {
                                        DpId = alarmHistoryIncident.PointId,
                                        Status = new AlarmHistoryStatus()
                                        {
                                            User = incidentData.User,
                                            Importance = incidentData.Importance,
                                            TimeStamp = incidentData.StoredTime,
                                            LogLine = incidentData.LogLine,
                                            State = ConvertAlarmState(incidentData.PointStateSys)
                                        }
                                    };

                                    result.Add(item);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies only the Memory, Active and Acknowledged flags, each separately; any other bits
        /// are dropped. For example, Active|Acknowledged becomes
        /// AlarmState.Active|AlarmState.Acknowledged, and no matching flags gives the default
        /// value.
        /// </summary>
        private static AlarmState ConvertAlarmState(NotificationsAlarmState alarmState)
        {
            AlarmState result = default;
            if (alarmState.HasFlag(NotificationsAlarmState.Memory))
            {
                result |= AlarmState.Memory;
            }

            if (alarmState.HasFlag(NotificationsAlarmState.Active))
            {
                result |= AlarmState.Active;
            }

            if (alarmState.HasFlag(NotificationsAlarmState.Acknowledged))
            {
                result |= AlarmState.Acknowledged;
            }

            return result;
        }

        #region Constructor
        private readonly DateTime AlarmGraphLastUpdate = new DateTime(2018, 6, 12);
        private const int AlarmGraphVersion = 1;
        private string m_ChannelSeparator = ";";

        public NotificationModule()
        {
            // The logger stays null when the trace source has no logger factory.
            m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<NotificationModule>();

            m_Config = NotificationModuleConfig.LoadFromFileConfig();

            m_ModulesNotificationsRightsCache = new ModulesNotificationsRightsCache(m_Config);

            // The client targets the configured subscription alarm server URI; it is disposed in
            // DisposeInternal.
            m_AlarmServer2Client = new AlarmServer2.ServerAccess.AlarmServer2Client(
                m_Config.SubscriptionAlarmServerUri,
                null,
                false,
                30000);

            m_Introduction = new Introduction() { ModuleInstantiated = true };

            ScadaServerTraceSource.Engine.TraceInformation("ModulesNotifications instantiated");
        }
        #endregion

        public override Guid GetModuleId()
        {
            return NotificationLibrary.m_LibraryGuid;
        }

        public override void AddModuleDataIntroduction(string filter, List<IRalrovoSerializable> moduleDataIntroductions, GetProjectByPartsRequest.DataVersionItem[] versionItems, IServerEnvironment serverEnvironment, DataOperationContext dataOperationContext, ScadaConnectedPrincipalState principalState)
        {
            base.AddModuleDataIntroduction(filter, moduleDataIntroductions, versionItems, serverEnvironment, dataOperationContext, principalState);
            // Appended after the base class adds its own entries; the same instance is added on
            // every call.
            moduleDataIntroductions.Add(m_Introduction);
        }

        public override string[] GetUniqueItemTypesForNewVersionInfo()
        {
            // This item type is matched case-insensitively in GetNewVersionItemsAsync; requests of
            // other types produce no result.
            return new string[] { "subscriptions" };
        }

        /// <summary>
        /// Reports, per project, whether the caller's subscription has changed. All requests are
        /// read in one central storage operation over the Subscription and SubscriptionDp data.
        /// Results stop once count items have been collected.
        /// </summary>
        public override async Task<IEnumerable<GetNewVersionInfoResponseV3Item>> GetNewVersionItemsAsync(IEnumerable<GetNewVersionInfoRequestV3Item> newVersionRequestItems, int count, IServerEnvironment serverEnvironment, ScadaConnectedPrincipalState principalState)
        {
            List<GetNewVersionInfoResponseV3Item> result = new List<GetNewVersionInfoResponseV3Item>();
            // Adds a non-null change and returns false once the list reaches count. For example,
            // with count 2 it returns false after the second item, which makes the loop break.
            // With count 0 or less it breaks after the first item.
            bool processChangeToResult(GetNewVersionInfoResponseV3Item change)
            {
                if (change != null)
                    result.Add(change);

                return result.Count < count;
            };

            IStructuredStorageClientFacade currTransaction = m_StructuredStorageClientFacade;
            ISSOperation operation = (await currTransaction.BeginOperationForCentralStorageAsync(new string[] { "Subscription", "SubscriptionDp" }, null, m_CancellationToken)).Data;
            try
            {
                ISSContext operationContext = operation;
                try
                {
                    // Requests whose project id equals Guid.Empty are dropped. A null ProjectId
                    // passes this filter, and GetValueOrDefault below turns its group key into
                    // Guid.Empty.
                    var groupByProjects = newVersionRequestItems.Where(where => where.ProjectId != Guid.Empty).GroupBy(group_p => group_p.ProjectId);
                    foreach (var reqForProject in groupByProjects)
                    {
                        var reqForSubscriptions = reqForProject.Where(a => String.Equals(a.ItemType, "subscriptions", StringComparison.OrdinalIgnoreCase));
                        if (reqForSubscriptions.Count() > 0)
                        {
                            RALROVO.SCADA.Modules.Notifications.Shared.Data.Subscription subscription = await GetSubscription(operationContext, reqForProject.Key.GetValueOrDefault(), principalState.Principal.Id, true);

                            Boolean changed = false;
                            if (subscription != null)
                            {
                                // Changed is true when there is a subscriptions request and the
                                // subscription carries any of the three filter attribute keys; the
                                // individual request is not otherwise inspected.
                                changed = reqForSubscriptions.Any(i => subscription.Attributes.Any(a => a.AttributeKey == SubscribeContant.FILTER_LAST_INFO || a.AttributeKey == SubscribeContant.FILTER_LAST_ALARM || a.AttributeKey == SubscribeContant.FILTER_LAST_AM));
                            }

                            if (!processChangeToResult(new GetNewVersionInfoResponseV3Item() { ItemType = "subscriptions", ProjectId = reqForProject.Key, Changed = (changed) }))
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is traced before it propagates, and the finally block still ends
                    // the storage operation.
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                    throw ex;
                }
            }
            finally
            {
                // Runs after success, an exception or the early break, so the storage operation is
                // always closed.
                await operation.EndOperation();
            }
            return result;
        }

        public override void RecountUserRightsChangesHash(ScadaConnectedPrincipalState principalState, IServerEnvironment serverEnvironment)
        {
            base.RecountUserRightsChangesHash(principalState, serverEnvironment);
        }


        public override void ModuleLoaded(IServerEnvironment serverEnvironment)
        {
            base.ModuleLoaded(serverEnvironment);

            // Storage must exist before the history manager is built, because the manager takes
            // this facade.
            m_StructuredStorageClientFacade = serverEnvironment.Storage.InitStructuredStorage(CreateSchema(), SSErrorHandling.HandledByClient);
            m_CancellationToken = null;

            m_AlarmHistoryManager = new AlarmHistoryManager(m_Config.AlarmHistoryCheckDataToProcessIntervalMs, m_StructuredStorageClientFacade, m_CancellationToken, this);

            // Registers this instance as the alarm history provider under HistoryProviderId, so
            // GetAlarmHistoryAsync becomes reachable only after loading.
            serverEnvironment.AlarmHistoryRegister.Add(new AlarmHistoryDescriptor(HistoryProviderId, "Scada Modules Notifications"), this);

            // Each REST route is bound to a handler of this module; the routes are registered once
            // per load.
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V2NotificationsGetResolveProjectPathsToAlarmDps, GetResolveProjectPathsToAlarmDps, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V2NotificationsGetAlarms, GetAlarms, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V2NotificationsSetRequestToChangeAlarmState, SetRequestToChangeAlarmState, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V2NotificationsGetSubscription, GetSubscription, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V2NotificationsSetSubscription, SetSubscription, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V2NotificationsGetAlarmHistory, GetAlarmHistory, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V2NotificationsSetAlarmsToHistory, SetAlarmsToHistory, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V2NotificationsSetDevice, SetDevice, true);

            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V2NotificationsGetProjectBaseInfoWithAlarmsDps, GetProjectBaseInfoWithAlarmsDps, true);

            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V3NotificationsSetDevice, SetDeviceV3, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V3NotificationsRemoveDevice, RemoveDeviceV3, true);

            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V3NotificationsGetSubscription, GetSubscriptionV3, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V3NotificationsSetSubscription, SetSubscriptionV3, true);

            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(NotificationsModuleTransferConstants.V3NotificationsGetAlarmHistory, GetAlarmHistoryV3, true);

            ScadaServerTraceSource.Engine.TraceInformation("ModulesNotifications loaded");
        }

        public void ProjectStarting(ProjectStartingParams startingParams)
        {
            // Acts only in the phase that follows environment start; other phases are ignored.
            if (startingParams.Phase == ProjectStartingPhase.StartAfterEnvironment)
            {
                m_AlarmHistoryManager?.ProjectStarting(startingParams.Project);
            }
        }

        public void ProjectStopping(ProjectStoppingParams stoppingParams)
        {
            // Passes the project on only in the final stop phase, and only when the parent
            // diagnostics report that stopping is in progress.
            if (stoppingParams.Phase == ProjectStoppingPhase.StopAndFinishProject && stoppingParams.ParentDiag.IsStopping())
            {
                m_AlarmHistoryManager?.ProjectStopping(stoppingParams.Project);
            }
        }

        /// <summary>
        /// Releases the history manager and the alarm server client; each is checked for null
        /// because the manager exists only after ModuleLoaded.
        /// </summary>
        protected override void DisposeInternal()
        {
            if (m_AlarmHistoryManager != null)
            {
                m_AlarmHistoryManager.Dispose();
            }

            if (m_AlarmServer2Client != null)
            {
                m_AlarmServer2Client.Dispose();
            }
        }
    }
}
