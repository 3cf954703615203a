using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Audit.Shared;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Server.Data;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.SCADA.Shared.History.Chart.Rights;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Server.Kernel
{
    /// <summary>
    /// The kernel's side of the ScadaAccess operations: each takes the caller's credentials, finds
    /// the principal, sets up the project call with its rights check and calls into the runtime
    /// data, the history and alarm registers or the storage. Written from the operations in
    /// ScadaAccess that call them.
    /// </summary>
    public partial class KernelImplementation
    {
        public async Task<DPValueProperty> GetHistory(ServerCredentials credentials, string forceUrl, Guid providerId, Guid projectId, Guid dpGuid, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, string historyState)
        {
            return await m_Data.GetHistoryAsync(await GetConnectedPrincipalStateAsync(credentials), providerId, forceUrl, projectId, dpGuid, utcFrom, utcTo, valueOffset, valueCount, historyState);
        }

        /// <summary>
        /// The data point of the project the principal may view, with its rights table; throws when
        /// it does not exist or the principal lacks the given right on it.
        /// </summary>
        private async Task<DataPoint> GetDataPointWithRightAsync(ServerCredentials credentials, Guid projectId, Guid dpId, DataPointPermissionItem right)
        {
            var principalState = await GetConnectedPrincipalStateAsync(credentials);
            DataPoint dataPoint = null;
            SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectId, false, DelegateCallOrigin.RemoteClient, context =>
            {
                dataPoint = context.ProjectData?[dpId];
                if (dataPoint == null || !context.DpRightsTable.PermissionGranted(dataPoint, right))
                    throw new UnauthorizedAccessException("DP not accessible.");
            }));
            return dataPoint;
        }

        private IValuePropertyHistoryProvider GetHistoryProvider(Guid providerId)
        {
            var provider = m_ValuePropertyHistoryRegister.GetProvider(providerId);
            if (provider == null)
                throw new ApplicationException("Provider does not exist.");
            return provider;
        }

        public async Task<ErrorResult> DeleteHistory(ServerCredentials credentials, Guid providerId, Guid projectId, Guid dpId, bool deleteVariable, DateTime utcFrom, DateTime utcTo)
        {
            var dataPoint = await GetDataPointWithRightAsync(credentials, projectId, dpId, DataPointPermissionItem.DeleteHistoryItem);
            await GetHistoryProvider(providerId).DeleteHistoryAsync(dataPoint, deleteVariable, utcFrom, utcTo);
            return ErrorResult.Ok;
        }

        /// <summary>
        /// Hands the history in the request stream to the provider for the data point: added, or
        /// replacing what lies between its bounds.
        /// </summary>
        public async Task SetHistory(ServerCredentials credentials, Guid providerId, Guid projectId, Guid dpId, Stream requestStream, string format, bool replace)
        {
            var dataPoint = await GetDataPointWithRightAsync(credentials, projectId, dpId, DataPointPermissionItem.SetDataPointHistoryItem);
            var provider = GetHistoryProvider(providerId);
            if (replace)
                await provider.ReplaceHistoryAsync(dataPoint, requestStream);
            else
                await provider.SetHistoryAsync(dataPoint, requestStream, format);
        }

        /// <summary>
        /// Writes the chart template (XML root chartTemplate) into the stream, for a principal who
        /// may view the project and the chart.
        /// </summary>
        public async Task GetChart(ServerCredentials credentials, Guid projectId, Guid chartId, Stream resultStream)
        {
            var principalState = await GetConnectedPrincipalStateAsync(credentials);
            SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectId, false, DelegateCallOrigin.OutsideOfLock, context => { }));
            var charts = await m_ProjectsDataCache.GetProjectChartsAsync(this, projectId);
            var chart = charts?[chartId];
            if (chart == null)
                throw new ArgumentException("Chart not found: " + chartId);
            // The caller's own chart rights (the cached charts are shared by all principals).
            var principal = principalState.Principal;
            var chartRights = new RALROVO.Core.Access.Control.GenericEffectiveRightsTable(RALROVO.Core.Access.Control.TaggableGroupPermissionCalculation<TaggableChartItem>.CalculateRightsWithExternalDomainRights(
                principal, charts.Charts, charts.ChartGroups, true, false, principal.TransformExternalPermissions(Runtime.ScadaExternalPermissions.ChartMapping), CreateProjectGetter<string>(p => p.Domain)));
            if (!chartRights.PermissionGranted(chart, ChartPermissionItem.ViewChartItem))
                throw new UnauthorizedAccessException("Chart not accessible.");
            var template = await m_ProjectsDataCache.GetChartTemplateAsync(this, projectId, chartId);
            if (template == null)
                throw new ArgumentException("Chart template not found: " + chartId);
            new RalrovoXmlSerializer(resultStream, null) { OmitBOM = true }.WriteRoot("http://dev.vendor.example/scada/charts", "chartTemplate", template);
        }

        /// <summary>
        /// The alarm history of the data points (all the principal may see when none are named)
        /// from the provider, which leaves out the points it keeps no history of.
        /// </summary>
        public async Task<AlarmHistory> GetAlarmHistory(ServerCredentials credentials, Guid? providerId, Guid projectId, Guid[] dpIds, string path,
            DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount)
        {
            var provider = m_AlarmHistoryRegister.GetProvider(providerId ?? Guid.Empty);
            if (provider == null)
                throw new ApplicationException("Provider does not exist.");
            var principalState = await GetConnectedPrincipalStateAsync(credentials);
            DataPoint[] dataPoints = null;
            SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectId, false, DelegateCallOrigin.RemoteClient, context =>
            {
                var candidates = dpIds == null ? context.ProjectData.DataPoints : dpIds.Select(id => context.ProjectData[id]).Where(dp => dp != null);
                dataPoints = provider.FilterOutDataPointsForHistory(context.DpRightsTable,
                    candidates.Where(dp => context.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem)).ToArray());
            }));
            var history = await provider.GetAlarmHistoryAsync(projectId, dataPoints, utcFrom, utcTo, valueOffset, valueCount);
            history.Path = path;
            return history;
        }

        /// <summary>
        /// Events of the projects the principal may view (Guid.Empty: the server's own events, for
        /// a caller that asks for them) from the event system.
        /// </summary>
        public async Task<EventHistory> GetEventHistory(ServerCredentials credentials, string serverState, Guid[] projectIds, DateTime utcFrom, DateTime utcTo,
            string culture, int offset, int count, bool estimateRemainingCount, string[] categories, string[] domains, string[] users,
            AuditDetailItemFilter[] detailsAll, AuditDetailItemFilter[] detailsAny, bool includeSystemEvents)
        {
            var principalState = await GetConnectedPrincipalStateAsync(credentials);
            var viewable = GetDataCallContexts(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectIds).Select(c => c.ProjectId).ToList();
            if (includeSystemEvents)
                viewable.Add(Guid.Empty);
            var provider = m_EventSystemRegister.GetProviders().FirstOrDefault();
            if (provider == null)
                return new EventHistory { ServerState = serverState, ProjectHistories = new List<EventProjectHistory>() };
            var filter = new GetEventHistoryFilter
            {
                ProjectIds = viewable.ToArray(),
                UtcFrom = utcFrom,
                UtcTo = utcTo,
                Categories = categories,
                Domains = domains,
                Users = users,
                DetailsAll = ToFilterDetails(detailsAll),
                DetailsAny = ToFilterDetails(detailsAny)
            };
            var history = await provider.GetEventHistoryAsync(filter, culture, offset, count, estimateRemainingCount);
            history.ServerState = serverState;
            return history;
        }

        private static AuditDetailItemFilterDetails ToFilterDetails(AuditDetailItemFilter[] items)
        {
            if (items == null)
                return null;
            var details = new AuditDetailItemFilterDetails();
            details.AddRange(items);
            return details;
        }

        /// <summary>
        /// The stats of the projects the principal may view, by project id, paged.
        /// </summary>
        public async Task<ProjectStats> GetProjectStats(ServerCredentials credentials, Guid[] projectIds, int offset, int count)
        {
            var principalState = await GetConnectedPrincipalStateAsync(credentials);
            var projects = GetDataCallContexts(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectIds)
                .Cast<ProjectCallContext>().Select(c => c.Project_ButCanBeUsedOnlyAsReadOnlyStructure).OrderBy(p => p.Id).ToList();
            var page = projects.Skip(offset).Take(count).ToList();
            var result = new ProjectStats(offset + page.Count < projects.Count ? offset + page.Count : -1, null);
            foreach (var project in page)
                result.Stats.Add(new ProjectStatsItem { ProjectId = project.Id, ProjectName = project.Name, ScadaInstanceId = m_InitParams.InstanceName, StatsRecord = project.Stats });
            return result;
        }

        public async Task DownloadValues(ServerCredentials credentials, Guid projectId, DateTime currentServerTime, DateTime changeTimeLimit,
            string[] propNamesToSerialize, int offset, int count, IWriter responseWriter)
        {
            m_Data.GetProjectValues(await GetConnectedPrincipalStateAsync(credentials), projectId, currentServerTime, changeTimeLimit, propNamesToSerialize, offset, count, responseWriter);
        }

        public async Task DownloadValuesExplicitly(ServerCredentials credentials, string serverState, DateTime currentServerTime, DateTime changeTimeLimit,
            DataPointsOfProject[] dataPoints, string[] propNamesToSerialize, int offset, int count, IWriter responseWriter)
        {
            m_Data.GetProjectValuesExplicitly(await GetConnectedPrincipalStateAsync(credentials), serverState, currentServerTime, changeTimeLimit, dataPoints, propNamesToSerialize, offset, count, responseWriter);
        }

        public async Task DownloadAlarms(ServerCredentials credentials, string serverState, DateTime serverTime, Guid[] projectIds, int offset, int count,
            DateTime changesFrom, bool pendingOnly, IWriter responseWriter)
        {
            m_Data.GetAlarms(await GetConnectedPrincipalStateAsync(credentials), serverState, serverTime, projectIds, offset, count, changesFrom, pendingOnly, responseWriter);
        }

        /// <summary>
        /// The data points the principal may see that pass the filters of the request (all of them,
        /// or any one with includeOnlyIfAnyFilterItem), written as the root dps.
        /// </summary>
        public async Task DownloadFilteredDataPoints(ServerCredentials credentials, bool includeOnlyIfAnyFilterItem, FilterDefinitionItem[] filterItems,
            string serverState, Guid[] projectIds, int offset, int count, IWriter responseWriter)
        {
            var principalState = await GetConnectedPrincipalStateAsync(credentials);
            var filters = (filterItems ?? new FilterDefinitionItem[0]).Select(item =>
            {
                var provider = m_DataFilterRegister.GetFilterProvider(item.FilterId);
                if (provider == null)
                    throw new ArgumentException("Unknown filter: " + item.FilterId);
                return provider.CreateFilter(item.Parameter, item.ReferenceId);
            }).ToArray();
            var result = new FilteredDataPoints { ServerState = serverState };
            int nextOffset;
            m_Data.FilterDataPoints(principalState, projectIds, false, offset, count, out nextOffset,
                filters.Length == 0 ? null : new ChainDataFilter(filters, includeOnlyIfAnyFilterItem),
                (projectId, dataVersion, descriptor) => result.Add(projectId, descriptor.Descriptor.Dp.Id, descriptor.SuitabilityResult));
            result.NextOffset = nextOffset;
            responseWriter.WriteRoot("http://dev.vendor.example/scada/datapoints", "dps", result);
        }

        /// <summary>
        /// Runs the alarm operations on the running project they name, within the principal's
        /// rights; by data point, whether each succeeded.
        /// </summary>
        public async Task<Dictionary<Guid, Tuple<bool, Exception>>> UploadAlarmOperations(ServerCredentials credentials, AlarmOperations alarmOperations)
        {
            var principalState = await GetConnectedPrincipalStateAsync(credentials);
            Dictionary<Guid, Tuple<bool, Exception>> result = null;
            SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, alarmOperations.ProjectId, false, DelegateCallOrigin.RemoteClient, context =>
            {
                var projectContext = (ProjectCallContext)context;
                if (projectContext.ProjectRuntime == null)
                    throw new InvalidOperationException("Project is not running: " + context.ProjectId);
                result = projectContext.ProjectRuntime.ExecuteAlarmOperations_ReqProjectDataReadLock(projectContext.ProjectStatus, alarmOperations, context.DpRightsTable, principalState.Principal.Identity);
            }));
            return result;
        }

        /// <summary>
        /// Sets up a call into the running project's runtime (within the kernel lock); throws when
        /// the project does not run.
        /// </summary>
        internal async Task<T> CallProjectRuntimeAsync<T>(ServerCredentials credentials, Guid projectId, CheckProjectRightsCallback rightsCheck,
            Func<ProjectRuntime, ProjectCallContext, ScadaConnectedPrincipalState, T> call)
        {
            var principalState = await GetConnectedPrincipalStateAsync(credentials);
            T result = default(T);
            SetUpProjectCall(new ProjectCallParams(principalState, rightsCheck, projectId, false, DelegateCallOrigin.RemoteClient, context =>
            {
                var projectContext = (ProjectCallContext)context;
                if (projectContext.ProjectRuntime == null)
                    throw new InvalidOperationException("Project is not running: " + context.ProjectId);
                result = call(projectContext.ProjectRuntime, projectContext, principalState);
            }));
            return result;
        }
        /// <summary>
        /// Ends the caller's session: the domain drops the token, the server forgets its principal.
        /// </summary>
        public async Task Logout(ServerCredentials credentials)
        {
            await DomainWrapperClient.Logout(ConvertCredentials(credentials), credentials.Token);
            if (!string.IsNullOrEmpty(credentials.Token))
                m_ConnectedPrincipals.RemoveConnectedPrincipalByToken(credentials.Token);
        }

        /// <summary>
        /// The loaded projects the principal may view, with their data versions.
        /// </summary>
        public async Task<ProjectList> GetProjectList(ServerCredentials credentials)
        {
            var principalState = await GetConnectedPrincipalStateAsync(credentials);
            var result = new ProjectList { ServerHash = KernelId.ToString(), Projects = new List<ProjectListItem>(), Collisions = new List<CollisionItem>() };
            foreach (ProjectCallContext context in GetDataCallContexts(principalState, ProjectPermissionItem.ViewProjectRightsCheck, null))
            {
                var project = context.Project_ButCanBeUsedOnlyAsReadOnlyStructure;
                result.Projects.Add(new ProjectListItem { ProjectId = project.Id, ProjectName = project.Name, TimezoneId = context.ProjectTimeZoneId, Domain = project.Domain,
                    DatapointsDataVersion = context.ProjectData?.DataVersion });
            }
            return result;
        }

        /// <summary>
        /// This server's stats: its instance, since when it runs, how many projects the caller sees.
        /// </summary>
        public async Task<ServerStats> GetServerStats(ServerCredentials credentials)
        {
            var principalState = await GetConnectedPrincipalStateAsync(credentials);
            var item = new ServerStatsItem { ServerId = m_InitParams.InstanceName, ServerStart = ServerStartUtc, ServerIsRunning = true,
                ProjectCount = GetDataCallContexts(principalState, ProjectPermissionItem.ViewProjectRightsCheck, null).Count };
            return new ServerStats { Stats = new List<ServerStatsItem> { item } };
        }

        /// <summary>
        /// Sets the block configuration of the data points the principal may use the actions of.
        /// </summary>
        public async Task SetOnlineChanges(ServerCredentials credentials, Guid projectId, OnlineChangeRequest[] requests)
        {
            var principalState = await GetConnectedPrincipalStateAsync(credentials);
            SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectId, false, DelegateCallOrigin.RemoteClient, context =>
            {
                foreach (var request in requests ?? new OnlineChangeRequest[0])
                {
                    var dataPoint = context.ProjectData?[request.DpId];
                    if (dataPoint?.Block == null || request.BlockSettings == null || !context.DpRightsTable.PermissionGranted(dataPoint, DataPointPermissionItem.UseActionPropertiesItem))
                        continue;
                    lock (dataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                    {
                        dataPoint.Block.BlockConfiguration_ReqSyncLockForAlarmAndBlockLock = request.BlockSettings.Blocks;
                        dataPoint.Block.UpdateBlockStatus_ReqSyncLockForAlarmAndBlockLock(DateTime.UtcNow);
                    }
                }
            }));
        }

        /// <summary>
        /// The user store: the records go to the caller's user metadata in the domain.
        /// </summary>
        internal async Task SetUserDataToGenericStore(ServerCredentials credentials, IEnumerable<UserStoreKvp> records)
        {
            if (!await DomainWrapperClient.SetUserMetadata(ConvertCredentials(credentials), records.Select(r => new DomainWrapper.Client.DomainWrapperClient.Metadata { Key = r.Key, Value = r.Value }).ToList()))
                throw new InvalidOperationException("User store records not stored.");
        }

        /// <summary>
        /// What the licence in force gives (product, number, limits, features) and the data
        /// points in use; without a licence only the latter.
        /// </summary>
        internal Dictionary<string, string> GetLicenceInfoValues()
        {
            var values = new Dictionary<string, string>();
            lock (m_LicenseStatsLock)
                values["DpCountInUse"] = m_LicensedDpsInUse.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var license = RALROVO.Core.License.ProductLicense.FindLicenseOnDiskAndCheckIt();
            if (license != null)
            {
                values["ProductId"] = license.ProductId;
                values["LicenseNumber"] = license.LicenseNumber;
                values["ValidityLimit"] = System.Xml.XmlConvert.ToString(license.ValidityLimit, System.Xml.XmlDateTimeSerializationMode.Utc);
                values["Expiration"] = System.Xml.XmlConvert.ToString(license.Expiration, System.Xml.XmlDateTimeSerializationMode.Utc);
            }
            return values;
        }
    }
}
