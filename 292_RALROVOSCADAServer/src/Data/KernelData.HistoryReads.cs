/*
 * Resolves which history provider serves a data point and reads value history through it, either
 * for one data point or as a paged read across several. Each read first resolves a provider. A
 * caller-given id is kept; otherwise the project's provider register is consulted inside a project
 * call, and after that the configured default list. A second project call checks that the data
 * point exists and that the principal's data point rights grant view access before the provider is
 * queried. The context-building methods assemble a per-call project view, including a
 * per-principal data point rights table cached on the project info under its full lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using RALROVO.SCADA.Server.History;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Server.Data
{
    public partial class KernelData
    {
        /// <summary>
        /// Builds a context with no principal, so both rights tables stay null and the shared
        /// all-data-points cache is used instead of a per-principal one.
        /// </summary>
        private ProjectCallContext CreateProjectCallContext_NO_CHECK_CREDENTIALS_ALL_DPS_ReqKernelProjectDataLock(
            Project project, ActiveProjectInfo projectInfo)
        {
            return CreateProjectCallContext_ReqKernelProjectDataLock_INTERNAL(null, project, projectInfo);
        }


        private ProjectCallContext CreateProjectCallContext_ReqKernelProjectDataLock_INTERNAL(
            Tuple<Shared.Plugins.ProjectCallParams, Core.Access.Control.GenericEffectiveRightsTable> principalWithRights, Project project,
            ActiveProjectInfo projectInfo)
        {
            ProjectCallContext ctx = new ProjectCallContext();

            // A null tuple leaves both rights tables null. Otherwise Item2 is used as given, and
            // the data point table is computed from Item1's principal state, with m_Kernel as the
            // server environment.
            ctx.ProjectRightsTable = principalWithRights == null ? null : principalWithRights.Item2;
            ctx.ProjectStatus = projectInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock;
            ctx.Project_ButCanBeUsedOnlyAsReadOnlyStructure = project;
            ctx.ProjectId = project.Id;
            ctx.ProjectName = project.Name;
            ctx.ProjectData = project.DataPointsCollection;
            ctx.DpRightsTable =
                principalWithRights == null
                    ? null
                    : PrepareRightsTable(
                        principalWithRights.Item1.PrincipalState, project.DataPointsCollection, projectInfo,
                        m_Kernel);
            ctx.ProjectRuntime = projectInfo.ProjectRuntime_ReqProjectDataReaderWriterLock;
            ctx.GetProjectLocalTimeFromUtcTime = project.GetProjectLocalTimeFromUtcTime;
            ctx.GetUtcTimeFromProjectLocalTime = project.GetUtcTimeFromProjectLocalTime;
            ctx.ProjectTimeZoneId = project.TimeZoneHelper.TimeZoneId;

            if (principalWithRights != null)
            {
                // The cast to object forces a reference null check, bypassing any == operator the
                // state type might overload. Without a principal state the context gets no cache
                // at all, not the shared one.
                if ((object)principalWithRights.Item1.PrincipalState != null)
                {
                    ctx.DataCache =
                        projectInfo.GetDataCache(
                            ((Core.Access.Server.ConnectedPrincipalState)principalWithRights.Item1.PrincipalState).
                                Principal.Id);
                }
                else
                {
                    ctx.DataCache = null;
                }
            }
            else
            {
                // The shared cache is prepared from the project's data points the first time a
                // principal-less context needs it, and is then read back.
                if (projectInfo.GetDataCache_NO_CHECK_CREDENTIALS_ALL_DPS() == null)
                {
                    projectInfo.PrepareAvailableDataCache_NO_CHECK_CREDENTIALS_ALL_DPS_ReqProjectDependentFullLock(
                        project.DataPointsCollection); // Prepare cache for backend-undefined user.
                }

                ctx.DataCache = projectInfo.GetDataCache_NO_CHECK_CREDENTIALS_ALL_DPS();
            }

            return ctx;
        }

        /// <summary>
        /// Returns null when there is no principal state or no principal, so the resulting context
        /// has no data point rights table.
        /// </summary>
        internal static Core.Access.Control.GenericEffectiveRightsTable PrepareRightsTable(
            ScadaConnectedPrincipalState principalState, DataPointsCollection dps, ActiveProjectInfo projectInfo,
            Shared.Plugins.IServerEnvironment serverEnvironment = null)
        {
            if (principalState == null || ((RALROVO.Core.Access.Server.ConnectedPrincipalState)principalState).Principal == null)
            {
                return null;
            }

            Core.Access.Control.GenericEffectiveRightsTable drt;

            // Lookup and creation happen under one lock, so concurrent calls for the same
            // principal state see one stored table. The table is computed only on a miss and
            // reused afterwards.
            lock (projectInfo.ProjectDependentFullLock)
            {
                drt = projectInfo.GetRightsTable_ReqProjectDependentFullLock(principalState);

                if (drt == null)
                {
                    // External permissions are first mapped into data point permissions. They are
                    // then combined with the principal's rights over data points and groups, and
                    // each project's Domain is supplied through a getter built by the server
                    // environment.
                    Core.Access.Control.Permissions pScada =
                        ((Core.Access.Server.ConnectedPrincipalState)principalState).Principal.TransformExternalPermissions<DataPointPermission, DataPointPermissionItem>(
                            ScadaExternalPermissions.DataPointMapping);

                    projectInfo.SetRightsTable_ReqProjectDependentFullLock(
                        principalState, dps,
                        drt =
                            new Core.Access.Control.GenericEffectiveRightsTable(Core.Access.Control.TaggableGroupPermissionCalculation<TaggableDataPointItem>.
                                                                                      CalculateRightsWithExternalDomainRights(
                                                                                          ((Core.Access.Server.ConnectedPrincipalState)principalState).Principal, dps.DataPoints, dps.DataPointGroups,
                                                                                          true, false, pScada, serverEnvironment.CreateProjectGetter<string>(p => p.Domain))));
                }
            }

            return drt;
        }
        

        /// <summary>
        /// Returns providerId unchanged when it is not Guid.Empty. Otherwise the id comes from the
        /// project's register for the listed data points, or, if that leaves it empty, from the
        /// configured default list.
        /// </summary>
        private Guid GetActualProviderId(RALROVO.SCADA.Shared.RemoteAccess.ScadaConnectedPrincipalState principalState, Guid providerId, Guid projectId, List<Guid> dpGuids)
        {

            // Provider not specified.
            // Try project specific provider first.
            if (providerId == Guid.Empty)
            {
                Shared.History.HistoryProvidersRegister providersRegister = null;
                List<DataPoint> dataPoints = null;
                // The delegate runs inside a project call that requires view-project rights. The
                // captured locals are read after SetUpProjectCall returns, so the code depends on
                // the delegate having run by then. Inside this branch providerId is Guid.Empty, so
                // the data point list is always built, and the default-list step needs it too.
                RALROVO.SCADA.Shared.Plugins.ProjectCallDelegate workingPdc = delegate(DataOperationContext dataContext)
                {
                    providersRegister =
                        dataContext.ProjectData.PluginData.GetData<Shared.History.HistoryProvidersRegister>(
                            Shared.History.HistoryProvidersRegister.PluginDataTypeId);

                    if (providersRegister != null || providerId == Guid.Empty)
                    {
                        dataPoints = new List<DataPoint>();

                        for (int i = 0; i < dpGuids.Count; i++)
                        {
                            dataPoints.Add(dataContext.ProjectData[dpGuids[i]]);
                        }
                    }
                };
                SetUpProjectCall(new RALROVO.SCADA.Shared.Plugins.ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectId, false,
                                                                                RALROVO.SCADA.Shared.Plugins.DelegateCallOrigin.Backend, workingPdc));
                if (providersRegister != null)
                {
                    providerId = HistoryProvidersRegisterWorker.GetProviderForDataPointList(providersRegister, Kernel.ValuePropertyHistoryRegister_Typed,
                                                                               projectId, dataPoints);
                }


                // Provider still undefined.
                // Next try project default provider.
                if (providerId == Guid.Empty)
                {
                    // The setting is a semicolon-separated list of Guids, and the fallback string
                    // parses to a single Guid.Empty entry. A malformed entry makes the Guid
                    // constructor throw FormatException.
                    List<Guid> providerIds =
                        Core.Configuration.AppSettingsGetter.GetString("DefaultHistoryValuesProviderIdList",
                                                    Guid.Empty.ToString()).Split(new char[] { ';' }).Select(
                                                        v => new Guid(v)).ToList();

                    providerId = HistoryProvidersRegisterWorker.GetUsableProviderForDataPointList(
                        Kernel.ValuePropertyHistoryRegister_Typed,
                        providerIds, projectId, dataPoints);
                }
            }

            return providerId;
        }


        /// <summary>
        /// Follows the same resolution as GetActualProviderId, but yields a dictionary from the
        /// register worker instead of one id. When providerId is given, the returned dictionary is
        /// empty and does not contain that id. The default list is tried when the register is
        /// missing or the worker returns null or an empty map.
        /// </summary>
        private Dictionary<Guid, List<Guid>> GetActualProviders(RALROVO.SCADA.Shared.RemoteAccess.ScadaConnectedPrincipalState principalState, Guid providerId, Guid projectId, List<Guid> dpGuids)
        {
            Dictionary<Guid, List<Guid>> actualProviders = new Dictionary<Guid, List<Guid>>();
            // Provider not specified.
            // Try project specific provider first.
            if (providerId == Guid.Empty)
            {
                Shared.History.HistoryProvidersRegister providersRegister = null;
                List<DataPoint> dataPoints = null;
                RALROVO.SCADA.Shared.Plugins.ProjectCallDelegate workingPdc = delegate(DataOperationContext dataContext)
                {
                    providersRegister =
                        dataContext.ProjectData.PluginData.GetData<Shared.History.HistoryProvidersRegister>(
                            Shared.History.HistoryProvidersRegister.PluginDataTypeId);

                    if (providersRegister != null || providerId == Guid.Empty)
                    {
                        dataPoints = new List<DataPoint>();

                        for (int i = 0; i < dpGuids.Count; i++)
                        {
                            dataPoints.Add(dataContext.ProjectData[dpGuids[i]]);
                        }
                    }
                };
                SetUpProjectCall(new RALROVO.SCADA.Shared.Plugins.ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectId, false,
                                                                                RALROVO.SCADA.Shared.Plugins.DelegateCallOrigin.Backend, workingPdc));
                if (providersRegister != null)
                {
                    actualProviders = HistoryProvidersRegisterWorker.GetProvidersForDataPointList(
                        providersRegister, Kernel.ValuePropertyHistoryRegister_Typed,
                        projectId, dataPoints);
                }

                // Provider still undefined.
                // Next try project default provider.
                if (actualProviders == null || actualProviders.Count == 0)
                {
                    List<Guid> providerIds =
                        Core.Configuration.AppSettingsGetter.GetString("DefaultHistoryValuesProviderIdList",
                                                    Guid.Empty.ToString()).Split(new char[] { ';' }).Select(
                                                        v => new Guid(v)).ToList();

                        actualProviders = HistoryProvidersRegisterWorker.GetUsableProvidersForDataPointList(
                        Kernel.ValuePropertyHistoryRegister_Typed,
                        providerIds, projectId, dataPoints);
                }
            }

            return actualProviders;
        }


        /// <summary>
        /// Overload that reads with no history state.
        /// </summary>
        internal async Task<DPValueProperty> GetHistoryAsync(ScadaConnectedPrincipalState principalState, Guid providerId, string forceUrl, Guid projectId, Guid dpGuid,
                                                  DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount)
        {
            return await GetHistoryAsync(principalState, providerId, forceUrl, projectId,  dpGuid, utcFrom,  utcTo,valueOffset,  valueCount, null);
        }


        /// <summary>
        /// Reads one data point's history. The provider is resolved first and must be registered,
        /// otherwise ApplicationException is thrown. A project call then checks that the data point
        /// exists and that view access is granted, otherwise UnauthorizedAccessException is thrown.
        /// forceUrl and historyState pass straight to the provider.
        /// </summary>
        internal async Task<DPValueProperty> GetHistoryAsync(ScadaConnectedPrincipalState principalState, Guid providerId, string forceUrl, Guid projectId, Guid dpGuid,
                                                  DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, string historyState)
        {
            providerId = GetActualProviderId(principalState, providerId, projectId, new List<Guid>() { dpGuid });

            RALROVO.SCADA.Shared.History.IValuePropertyHistoryProvider provider = Kernel.ValuePropertyHistoryRegister_Typed.GetProvider(providerId);
            if (provider != null)
            {
                DataPoint dpSetInCaseThatEverythingisOk = null;
                RALROVO.SCADA.Shared.Plugins.ProjectCallDelegate workingPdc = delegate(DataOperationContext dataContext)
                {
                    DataPoint dp = dataContext.ProjectData[dpGuid];
                    // backend not allowed to communicate with DPs that are not accessible.
                    if (dp != null &&
                        dataContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem))
                    {
                        dpSetInCaseThatEverythingisOk = dp;
                    }
                    else
                    {
                        throw new UnauthorizedAccessException("DP not accessible.");
                    }
                };
                SetUpProjectCall(new RALROVO.SCADA.Shared.Plugins.ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectId, false,
                                                                                RALROVO.SCADA.Shared.Plugins.DelegateCallOrigin.Backend, workingPdc));

                // The data point handed to the provider is the one stored by the access check
                // above.
                DPValueProperty result =  await provider.GetHistoryAsync(forceUrl, dpSetInCaseThatEverythingisOk, utcFrom, utcTo, valueOffset, valueCount, historyState);

                // The history environment can be null, so it is optimized in place only when
                // present.
                if (result.HistoryEnvironment != null)
                {
                    result.HistoryEnvironment.Optimize();
                }
                return result;
            }
            else
            {
                throw new ApplicationException("Provider does not exist.");
            }            
        }
        
        /// <summary>
        /// Overload that starts the paged read without a history state.
        /// </summary>
        internal async Task<Core.Rest.RemoteData.GlobalResponse<GetHistoryResponseV2>> GetHistoryDpsAsync(
        ScadaConnectedPrincipalState principalState, Guid projectId, IList<Shared.RemoteAccess.HistoryTuple> providersDps, DateTime utcFrom, DateTime utcTo, int valueOffset,
            int variableOffset, int valueCount)
        {
            return await GetHistoryDpsAsync( principalState,  projectId,  providersDps,  utcFrom,  utcTo,  valueOffset, variableOffset,  valueCount, null);
        }
        /// <summary>
        /// Pages history across several data points. variableOffset picks the data point to start
        /// at, valueOffset the row within it, and valueCount caps the total rows. NextDpOffset and
        /// NextOffset in the response tell the caller where the next page starts; both are -1 when
        /// everything was read.
        /// </summary>
        internal async Task<Core.Rest.RemoteData.GlobalResponse<GetHistoryResponseV2>> GetHistoryDpsAsync(
            ScadaConnectedPrincipalState principalState, Guid projectId, IList<Shared.RemoteAccess.HistoryTuple> providersDps, DateTime utcFrom, DateTime utcTo, int valueOffset,
            int variableOffset, int valueCount, string historyState)
        {
            try
            {
                Core.Rest.RemoteData.GlobalResponse<GetHistoryResponseV2> result = new Core.Rest.RemoteData.GlobalResponse<GetHistoryResponseV2>(new Core.Rest.RemoteData.Result(),
                                                                                                     new GetHistoryResponseV2());
                result.Data.NextOffset = valueOffset;
                // Sorting by DpId gives a stable order, so variableOffset and the returned
                // NextDpOffset refer to the same positions across calls whatever order the caller
                // lists the entries in.
                providersDps = providersDps.OrderBy(pDps => pDps.DpId).ToList();
                int actualDpIndex = -1;
                int numberOfNewRowsToBeAdded = 0;
                // Holds the last data point's NextValueOffset, where -1 means move on to the next
                // data point.
                int nextOffset = -2;
                foreach (var providerAndDp in providersDps)
                {
                    actualDpIndex++;
                    // Entries before variableOffset belong to earlier pages and are skipped
                    // without resolving their provider.
                    if (actualDpIndex < variableOffset)
                    {
                        continue;
                    }

                    // Each entry resolves its provider separately. An entry whose ProviderId is
                    // Guid.Empty costs an extra project call.
                    Guid actualProviderId = GetActualProviderId(principalState, providerAndDp.ProviderId, projectId,
                                                         new List<Guid>() {providerAndDp.DpId});

                    RALROVO.SCADA.Shared.History.IValuePropertyHistoryProvider provider =
                        Kernel.ValuePropertyHistoryRegister_Typed.GetProvider(actualProviderId);

                    if (provider != null)
                    {
                        DataPoint dpSetInCaseThatEverythingisOk = null;
                        RALROVO.SCADA.Shared.Plugins.ProjectCallDelegate workingPdc = delegate(DataOperationContext dataContext)
                        {
                            DataPoint dp = dataContext.ProjectData[providerAndDp.DpId];
                            // backend not allowed to communicate with DPs that are not accessible.
                            if (dp != null &&
                                dataContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem))
                            {
                                dpSetInCaseThatEverythingisOk = dp;
                            }
                            else
                            {
                                throw new UnauthorizedAccessException("DP not accessible.");
                            }
                        };
                        SetUpProjectCall(new RALROVO.SCADA.Shared.Plugins.ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectId, false,
                                                                                        RALROVO.SCADA.Shared.Plugins.DelegateCallOrigin.Backend, workingPdc));

                        try
                        {
                            DPValueProperty dpValuesProperty;
                            // Only the starting data point resumes at valueOffset with the
                            // caller's history state. The state is then cleared, and each later
                            // data point starts at row 0 and asks only for the rows still missing.
                            // For example, with valueCount 100 and 60 rows already gathered, the
                            // next data point is asked for 40.
                            if (actualDpIndex == variableOffset)
                            {
                                 dpValuesProperty =
                                    await provider.GetHistoryAsync(null, dpSetInCaseThatEverythingisOk,
                                                        utcFrom, utcTo, valueOffset, valueCount,historyState);
                                 historyState = "";
                            }
                            else
                            {
                                dpValuesProperty =
                                    await provider.GetHistoryAsync(null, dpSetInCaseThatEverythingisOk,
                                                        utcFrom, utcTo, 0, valueCount - result.Data.Count, historyState);
                            }

                            if (dpValuesProperty.HistoryEnvironment != null)
                            {
                                dpValuesProperty.HistoryEnvironment.Optimize();
                            }

                            if (dpValuesProperty.HistoryEnvironment != null)
                            {
                                // Histories are grouped under the caller-supplied ProviderId, not
                                // the resolved one, so data points requested with Guid.Empty share
                                // one group. SingleOrDefault finds at most one match because a
                                // group is added only when none exists.
                                var temp =
                                    result.Data.ProvidersHistories.SingleOrDefault(
                                                sel => sel.ProviderId == providerAndDp.ProviderId);

                                if (temp != null)
                                {
                                    temp.DpHistories.Add(dpValuesProperty);
                                }
                                else
                                {
                                    List<DPValueProperty> dsefdw = new List<DPValueProperty>();
                                    dsefdw.Add(dpValuesProperty);
                                    result.Data.ProvidersHistories.Add(new GetHistoryResponseV2.ProviderHistories
                                    {
                                        ProviderId = providerAndDp.ProviderId,
                                        DpHistories = dsefdw
                                    });
                                }

                                nextOffset = dpValuesProperty.HistoryEnvironment.NextValueOffset;
                                numberOfNewRowsToBeAdded = dpValuesProperty.HistoryEnvironment.History.Count;
                                result.Data.Count += numberOfNewRowsToBeAdded;

                                // Below the cap the loop moves on and keeps this nextOffset.
                                // Reaching the cap stores the provider's history state for
                                // resuming and stops the loop.
                                if (result.Data.Count < valueCount)
                                {
                                    continue;
                                }

                                result.Data.HistoryState = dpValuesProperty.HistoryEnvironment.HistoryState;
                                break;
                            }
                            // Reached only when the provider returned no history environment. The
                            // data point then counts as finished and adds no rows.
                            nextOffset = -1;
                            numberOfNewRowsToBeAdded = 0;
                        }
                        catch (Exception ex)
                        {
                            // Writes the message to the console and rethrows, so the outer
                            // handlers still map the error to a result code.
                            Console.WriteLine(ex.Message);
                            throw;
                        }
                    }
                    else
                    {
                        throw new ApplicationException("Provider does not exist.");
                    }
                }

                // Example with data points sorted as A, B, C, variableOffset 1, valueOffset 50 and
                // valueCount 100. A is skipped. B returns 60 rows with NextValueOffset -1. C is
                // asked for 40 and returns 40 with NextValueOffset 40. The page is full, so
                // NextDpOffset 2 and NextOffset 40 resume inside C. Had C returned -1, it being
                // the last entry would make both -1.
                if (result.Data.Count >= valueCount)
                { 
                    // The last data point read is exhausted, so the next page starts at the
                    // following data point at row 0, or the read ends if it was the final entry.
                    if (nextOffset == -1)
                    {
                        if (providersDps.Count - 1 == actualDpIndex)
                        {
                            result.Data.NextDpOffset = -1;
                            result.Data.NextOffset = -1;
                        }
                        else
                        {
                            result.Data.NextDpOffset = actualDpIndex + 1;
                            result.Data.NextOffset = 0;
                        }
                    }
                    else
                    {
                        result.Data.NextDpOffset = actualDpIndex;
                        result.Data.NextOffset = nextOffset;
                    }
                }
                else
                {
                    // The loop ran out of data points before the page filled, so nothing remains
                    // to read.
                    result.Data.NextOffset = -1;
                    result.Data.NextDpOffset = -1;
                }
                
                // Result starts as a default Result and is set to Ok only after the whole loop
                // completes.
                result.Result = new Core.Rest.RemoteData.Result(Core.Rest.RemoteData.GlobalResultCode.Ok);
                return result;
            }
            catch (ApplicationException ex)
            {
                // A provider that does not exist raises ApplicationException and lands here as
                // InternalError. Each handler traces the message and stack trace and returns an
                // empty response, so rows gathered before the failure are dropped.
                RALROVO.SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error,0,
                    "Message:" + ex.Message + " \n StackTrace:" + ex.StackTrace);
                return new Core.Rest.RemoteData.GlobalResponse<GetHistoryResponseV2>(new Core.Rest.RemoteData.Result(
                                                                    Core.Rest.RemoteData.GlobalResultCode.InternalError, ex.Message), new GetHistoryResponseV2());
            }
            catch (UnauthorizedAccessException ex)
            {
                // A rejected data point access maps to UsrNoRight.
                RALROVO.SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error,0,
                   "Message:" + ex.Message + " \n StackTrace:" + ex.StackTrace);
                return new Core.Rest.RemoteData.GlobalResponse<GetHistoryResponseV2>(new Core.Rest.RemoteData.Result(
                                                                    Core.Rest.RemoteData.GlobalResultCode.UsrNoRight, ex.Message), new GetHistoryResponseV2());
            }
            catch (Exception ex)
            {
                // Any other failure, including ones rethrown from the provider call, maps to
                // InternalError. This handler must stay last because it catches every exception
                // type.
                RALROVO.SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error,0,
                    "Message:"+ex.Message+ " \n StackTrace:"+ex.StackTrace);
                return new Core.Rest.RemoteData.GlobalResponse<GetHistoryResponseV2>(new Core.Rest.RemoteData.Result(
                                                                    Core.Rest.RemoteData.GlobalResultCode.InternalError, ex.Message), new GetHistoryResponseV2());
            }
        }
    }
}
