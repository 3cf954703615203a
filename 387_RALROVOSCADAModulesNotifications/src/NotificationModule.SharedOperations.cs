/*
 * Serves the notification module's shared request handlers: listing alarm-enabled data points per
 * project, saving a user's alarm subscription, and filtering alarm history by data point rights.
 * Each handler first resolves the caller's principal state from the request credentials, then uses
 * per-project data operation contexts to check rights before reading or writing. Saving a
 * subscription writes to structured storage inside one transaction and also pushes an alarm group
 * to the alarm server or removes it; the storage write is committed even when the alarm server
 * call fails. A few small helpers build a user's display name, fetch an impersonation token and
 * list the projects a user is subscribed to.
 */
using RALROVO.AlarmServer2.Shared.RemoteData;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.DomainWrapper.Client;
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.SCADA.Modules.Notifications.Shared.Data;
using RALROVO.SCADA.Modules.Notifications.Shared.RemoteData;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.StructuredStorage.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

using GetAlarmHistoryResponse = RALROVO.SCADA.Modules.Notifications.Shared.RemoteData.GetAlarmHistoryResponse;
using GetAlarmHistoryRequest = RALROVO.SCADA.Modules.Notifications.Shared.RemoteData.GetAlarmHistoryRequest;
namespace RALROVO.SCADA.Modules.Notifications
{
    public partial class NotificationModule : SystemModule, IDisposable, IAlarmHistoryProvider
    {
        #region operationContractMethods

        /// <summary>
        /// Returns one page of projects the caller may view alarm settings for, each with the tree
        /// named by the request's TreeId reduced to its data points that have an enabled alarm;
        /// NextOffset tells the client where the next page starts.
        /// </summary>
        private async Task<ServerCredentials> GetProjectBaseInfoWithAlarmsDps(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            // The lambda builds the typed response, and TreatRequest is handed the raw streams and
            // context to carry it.
            return await TreatRequest<GetProjectBaseInfoWithAlarmsDpsRequest, GetProjectBaseInfoWithAlarmsDpsResponse>(requestStream, responseStream, context, serverEnvironment,
             async (req, woc) =>
             {
                 ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(req.Credentials);
                 // A null and an empty ProjectIds array are treated the same way: both pass a null
                 // filter.
                 Guid[] projectIdsFilter = (req.ProjectIds == null) || (req.ProjectIds.Length == 0) ? null : req.ProjectIds;
                 List<DataOperationContext> dataOperationCtxs = serverEnvironment.GetDataCallContexts(principalState,
                   ProjectPermissionItem.AlarmSettingsRightsCheck, projectIdsFilter);
                 // Capacity is the number of contexts, which is the upper bound on how many
                 // projects one page can hold.
                 List<ProjectBaseInfo> projectBaseInfos = new List<ProjectBaseInfo>(dataOperationCtxs.Count);
                 // The converter is declared before it is assigned so that the lambda can call
                 // itself for subgroups.
                 Func<TaggableGroup<TaggableDataPointItem>, ProjectBaseInfoDataPath> converter = null;
                 converter = (TaggableGroup<TaggableDataPointItem> group) =>
                 {
                     ProjectBaseInfoDataPath pi = new ProjectBaseInfoDataPath();
                     pi.Path = group.Name;
                     // When SimpleElements is null, Dps is left unset rather than given an empty
                     // array; the same holds for Children when SubGroups is null.
                     if (group.SimpleElements != null)
                         pi.Dps = group.SimpleElements.
                           Where((se) => (se.DataPoint != null) && (se.DataPoint.Alarm != null)
                             && (se.DataPoint.Alarm.AlarmDefinition.Enabled)).
                           Select((se) => new ProjectBaseInfoDataPoint()
                           {
                               DpId = se.DataPoint.Id,
                               DpName = se.DataPoint.Name
                           }).
                           ToArray();
                     // Recursion copies the whole subgroup tree, keeping groups that end up with
                     // no alarm data points.
                     if (group.SubGroups != null)
                         pi.Children = group.SubGroups.Select((sg) =>
                           converter(sg)).
                           ToArray();

                     return pi;
                 };

                 // newOffset stays -1 when the remaining contexts all fit into the page, which
                 // tells the client there is nothing more to fetch.
                 int newOffset = -1;
                 int len = 0;
                 for (int i = 0; i < dataOperationCtxs.Count; i++)
                 {
                     // len counts only the contexts at or after req.Offset. Example with 7
                     // contexts, Offset 2 and Count 3: indexes 2, 3 and 4 are added; at index 5
                     // len reaches 4, so NextOffset becomes 5. With only 5 contexts the loop ends
                     // first and NextOffset stays -1.
                     if (i >= req.Offset)
                     {
                         len++;
                         // A Count of 0 or less adds nothing and sets NextOffset to Offset itself.
                         if (len > req.Count)
                         {
                             newOffset = i;
                             break;
                         }

                         DataOperationContext doc = dataOperationCtxs[i];
                         ProjectBaseInfo pbi = new ProjectBaseInfo()
                         {
                             ProjectId = doc.ProjectId,
                             ProjectName = doc.ProjectName,
                             ProjectTimeZoneId = doc.ProjectTimeZoneId,
                         };
                         projectBaseInfos.Add(pbi);

                         // Only top-level groups are matched against TreeId, and the first one
                         // with that name wins; if none matches, DataPaths stays unset for that
                         // project.
                         TaggableGroup<TaggableDataPointItem> treeById = (doc.ProjectData != null) && (doc.ProjectData.DataPointGroups != null) ?
                           doc.ProjectData.DataPointGroups.FirstOrDefault((x) => x.Name == req.TreeId) : null;

                         if (treeById != null)
                         {
                             ProjectBaseInfoDataPath pp = converter(treeById);
                             pbi.DataPaths = new ProjectBaseInfoDataPath[] { pp };
                         }
                     }
                 }

                 GetProjectBaseInfoWithAlarmsDpsResponse resp = new GetProjectBaseInfoWithAlarmsDpsResponse()
                 {
                     ServerTime = DateTime.UtcNow,
                     NextOffset = newOffset,
                     ProjectBaseInfos = projectBaseInfos,
                 };

                 return resp;
             });
        }

        /// <summary>
        /// Validates the requested channels and contact data, keeps only data points the user can
        /// view, then creates or updates the stored subscription and the matching alarm group on
        /// the alarm server.
        /// </summary>
        private async Task<SetSubscriptionResponse> SetSubscription_InternalShared(SetSubscriptionRequest req, OperationContext oc, IServerEnvironment serverEnvironment)
        {
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(req.Credentials);
            List<Subscription.Channel> channels = new List<Subscription.Channel>();
            string chEx = null;
            // A missing or empty channel list and an unknown channel name both end in the same
            // logged exception below.
            if (req.Channels == null || req.Channels.Length == 0)
            {
                chEx = "SetSubscription: channels is emty";
            }
            else
            {
                foreach (SubscriptionChannel chk in req.Channels)
                {
                    // Channel keys are matched to enum names ignoring case; the first key that
                    // does not parse stops the loop.
                    if (Enum.TryParse<Subscription.Channel>(chk.Key, true, out Subscription.Channel ch))
                    {
                        channels.Add(ch);
                    }
                    else
                    {
                        chEx = "SetSubscription: channel not found: " + chk.Key;
                        break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(chEx))
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, chEx);
                throw new Exception(chEx);
            }

            // User info from the domain wrapper is fetched only when a channel needs an email
            // address or a phone number, and the request fails if that contact field is empty.
            if (channels.Contains(Subscription.Channel.Mail) || channels.Contains(Subscription.Channel.Sms))
            {
                DomainWrapperClient.User dwUser = await serverEnvironment.DomainWrapperClient.GetUserInfo(DomainWrapperClient.CredentialsConverter(req.Credentials), false, false, false, null);
                if (channels.Contains(Subscription.Channel.Mail) && string.IsNullOrEmpty(dwUser.Email))
                {
                    chEx = string.Format("SetSubscription: current user ({0}) has not email", principalState.Principal.Identity.Name);
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, chEx);
                    throw new Exception(chEx);
                }
                if (channels.Contains(Subscription.Channel.Sms) && string.IsNullOrEmpty(dwUser.Phone))
                {
                    chEx = string.Format("SetSubscription: current user ({0}) has not phone", principalState.Principal.Identity.Name);
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, chEx);
                    throw new Exception(chEx);
                }
            }

            // Removal wins when a GUID is in both lists. Example: remove {A}, add {A, B} gives
            // dpToAdd {B}, dpToRem {A}, and both A and B are permission-checked.
            HashSet<Guid> dpToRem = new HashSet<Guid>(req.DpsToRemove ?? new Guid[0]);
            HashSet<Guid> dpToAdd = new HashSet<Guid>((req.DpsToAdd ?? new Guid[0]).Where((dpId) => !dpToRem.Contains(dpId)));
            HashSet<Guid> dpsToPermissionCheck = new HashSet<Guid>(dpToAdd.Union(dpToRem));
            DataPointsCollection dpsFromOperationContext = null;
            // The project data is captured here because it is needed later to build the alarm
            // group, outside this callback.
            await serverEnvironment.DoOperationWithDataAsync(req.Credentials, req.ProjectId, (dataOperationCtx) =>
            {
                dpsFromOperationContext = dataOperationCtx.ProjectData;
                foreach (Guid realNeedCheckDp in dpsToPermissionCheck)
                {
                    DataPoint dp = dataOperationCtx.ProjectData[realNeedCheckDp];
                    bool dpOK = false;
                    if (dp == null)
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
                          string.Format("SetSubscription: This DP not found: {0}", realNeedCheckDp));
                    else if (!dataOperationCtx.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem))
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
                          string.Format("SetSubscription: User {0} has not permission to DP {1}", principalState.Principal.Identity.Name, realNeedCheckDp));
                    else
                        dpOK = true;

                    // A data point that is missing or not viewable is dropped from both sets with
                    // only a warning in the trace, so it is neither added nor removed.
                    if (!dpOK)
                    {
                        dpToRem.Remove(realNeedCheckDp);
                        dpToAdd.Remove(realNeedCheckDp);
                    }
                }
            });

            IStructuredStorageClientFacade facadeForCreate = m_StructuredStorageClientFacade;
            // The operation covers both subscription tables so that the subscription row and its
            // data point rows are written in the same transaction.
            ISSOperation courierOperation = (await facadeForCreate.BeginOperationForCentralStorageAsync(
              null,
              new string[] { "Subscription", "SubscriptionDp" },
              m_CancellationToken)).Data;

            try
            {
                ISSTransaction ssTransaction = (await courierOperation.BeginTransactionAsync()).Data;
                ISSContext courierStructuredStorageOperationContext = ssTransaction;
                try
                {
                    DateTime currentUtcTime = DateTime.UtcNow;
                    // The subscription is looked up by project and user, loading its data points
                    // so that they can be compared with the requested changes.
                    Subscription sbs = await this.GetSubscription(courierStructuredStorageOperationContext, req.ProjectId, principalState.Principal.Id, fillDps: true);
                    if (sbs == null)
                    {
                        // A new subscription gets fresh alarm group and graph ids, with every
                        // version counter starting at 1.
                        sbs = new Subscription()
                        {
                            Created = currentUtcTime,
                            LastUpdate = currentUtcTime,
                            ProjectId = req.ProjectId,
                            UserId = principalState.Principal.Id,
                            UserFullName = CheckAndCreateUserFullName(principalState.Principal.Identity),
                            SendOnTermination = req.SendOnTermination,
                            Version = 1,
                            Channels = channels.ToArray(),
                            AlarmGroupId = Guid.NewGuid(),
                            AlarmGroupVersion = 1,
                            AlarmGroupGraphId = Guid.NewGuid(),
                            AlarmGroupGraphVersion = 1,
                        };
                        sbs.Dps.AddRange(dpToAdd.Select((dp) => new SubscriptionDp() { DpId = dp }));

                        await this.CreateSubscription(courierStructuredStorageOperationContext, sbs);
                    }
                    else
                    {
                        sbs.LastUpdate = currentUtcTime;
                        sbs.SendOnTermination = req.SendOnTermination;
                        sbs.UserFullName = CheckAndCreateUserFullName(principalState.Principal.Identity);
                        sbs.Channels = channels.ToArray();
                        // Both the subscription version and the alarm group version are raised on
                        // each update.
                        sbs.Version++;
                        sbs.AlarmGroupVersion++;
                        // Data points already stored are dropped from dpToAdd so they are not
                        // added twice, and the ones requested for removal are only flagged;
                        // UpdateSubscription works from these flags.
                        foreach (SubscriptionDp dp in sbs.Dps)
                        {
                            if (dpToAdd.Contains(dp.DpId))
                                dpToAdd.Remove(dp.DpId);

                            if (dpToRem.Contains(dp.DpId))
                                dp.DpToRemFromStoreWhenUpdate = true;
                        }

                        sbs.Dps.AddRange(dpToAdd.Select((dp) => new SubscriptionDp() { DpId = dp, DpToAddToStoreWhenUpdate = true }));

                        await this.UpdateSubscription(courierStructuredStorageOperationContext, sbs);
                    }

                    AlarmGroup ag = null;
                    // An alarm group is built only when the subscription holds data points;
                    // otherwise the else branch below asks the alarm server to remove the group.
                    if (sbs.Dps.Count > 0)
                    {
                        List<TreeAndDataPointDescriptor> treeAndDpDescriptors = new List<TreeAndDataPointDescriptor>();
                        int nextOffset = 0;
                        // Data point descriptors are fetched page by page until the accessor
                        // returns a negative NextOffset; Int32.MaxValue asks for as many items per
                        // page as allowed.
                        while (nextOffset >= 0)
                        {
                            ProjectByPartsResult ppr = serverEnvironment.NotificationAccessor.GetProjectDataByParts(sbs.ProjectId, null,
                              GetProjectByPartsRequest.PartType.DataPoints, nextOffset, Int32.MaxValue,
                              m_Config.SubscriptionTreeNameForComputeDpPath, null);
                            treeAndDpDescriptors.AddRange(ppr.TreeAndDpDescriptors);
                            nextOffset = ppr.NextOffset;
                        }

                        DpsTree itmsTree = new DpsTree(treeAndDpDescriptors, true);

                        ag = CreateAlarmGroup(sbs, dpsFromOperationContext, itmsTree);
                    }

                    // Any failure in this block, including a non-zero result code, is only traced,
                    // so execution goes on to the commit and the stored subscription is kept.
                    try
                    {
                        if (ag != null)
                        {
                            GlobalRequest<AlarmGroupSetRequest> alarmGroupSetRequest = new GlobalRequest<AlarmGroupSetRequest>(null, new AlarmGroupSetRequest()
                            {
                                AlarmGroupObj = ag,
                                ProcessGraphs = true,
                                DoItImmediately = true
                            });
                            GlobalResponse<AlarmGroupSetResponse> alarmGroupSetResponse = await m_AlarmServer2Client.Api_AlarmGroupSet(alarmGroupSetRequest);
                            if (alarmGroupSetResponse.Result.Code != 0)
                            {
                                string msg = string.Format("SetSubscription: AlarmServer does not accepted created AlarmGroup {0}: {1}", sbs.AlarmGroupId, alarmGroupSetResponse.Result);
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, msg);
                                throw new Exception(msg);
                            }
                        }
                        else
                        {
                            GlobalRequest<AlarmGroupRemoveRequest> alarmGroupDeleteRequest = new GlobalRequest<AlarmGroupRemoveRequest>(null, new AlarmGroupRemoveRequest()
                            {
                                AlarmGroupId = sbs.AlarmGroupId,
                            });
                            GlobalResponse<AlarmGroupRemoveResponse> alarmGroupDeleteResponse = await m_AlarmServer2Client.Api_AlarmGroupRemove(alarmGroupDeleteRequest);
                            if (alarmGroupDeleteResponse.Result.Code != 0)
                            {
                                string msg = string.Format("SetSubscription: AlarmServer does not accepted remove AlarmGroup {1}: {0}", sbs.AlarmGroupId, alarmGroupDeleteResponse.Result);
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, msg);
                                throw new Exception(msg);
                            }
                        }
                    }
                    catch (Exception asex)
                    {
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, string.Format("SetSubscription for user {0}: save to AS2 failed. Exc: {1}", principalState.Principal.Identity.Name, asex.Message));
                    }
                    // The commit comes after the alarm server call, so the alarm group is sent
                    // before the storage change becomes durable.
                    await ssTransaction.CommitAsync();
                }
                catch (Exception exx)
                {
                    await ssTransaction.RollbackAsync();
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, exx.ToString());
                    throw exx;
                }
            }
            finally
            {
                // The storage operation is ended on every path, after either the commit or the
                // rollback.
                await courierOperation.EndOperation();
            }

            return new SetSubscriptionResponse();
        }

        /// <summary>
        /// Gets incidents from the history manager, then removes every incident whose data point is
        /// missing or not viewable by the caller in its project.
        /// </summary>
        private async Task<GetAlarmHistoryResponse> GetAlarmHistory_InternalShared(GetAlarmHistoryRequest req, OperationContext oc, IServerEnvironment serverEnvironment)
        {
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(req.Credentials);
            GetAlarmHistoryResponse response = await m_AlarmHistoryManager.GetIncidents(req);

            ///Pokud se userovi snazi vratit incidenty v projektech k DP k nimz nema prava, tak je nedogornout

            Dictionary<Guid, HashSet<Guid>> projectsWithIncidents = new Dictionary<Guid, HashSet<Guid>>();
            // Incidents are grouped by project so that each project's data context is opened once
            // and each distinct data point is checked once.
            foreach (NotificationsAlarmHistoryIncident incident in response.Incidents)
            {
                if (!projectsWithIncidents.ContainsKey(incident.ProjectId))
                    projectsWithIncidents.Add(incident.ProjectId, new HashSet<Guid>());

                projectsWithIncidents[incident.ProjectId].Add(incident.PointId);
            }

            List<Tuple<Guid, Guid>> projectsWithDisabledDps = new List<Tuple<Guid, Guid>>();
            foreach (KeyValuePair<Guid, HashSet<Guid>> projectDpsKV in projectsWithIncidents)
            {
                await serverEnvironment.DoOperationWithDataAsync(req.Credentials, projectDpsKV.Key, (dataOperationCtx) =>
                {
                    foreach (Guid dpId in projectDpsKV.Value)
                    {
                        DataPoint dp = dataOperationCtx.ProjectData[dpId];
                        bool dpOK = false;
                        if (dp == null)
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
                              string.Format("GetAlarmHistory: This DP not found: {0}", dpId));
                        else if (!dataOperationCtx.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem))
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
                              string.Format("GetAlarmHistory: User {0} has not permission to DP {1}", principalState.Principal.Identity.Name, dpId));
                        else
                            dpOK = true;

                        if (!dpOK)
                        {
                            // Pairs are recorded per project, because the same data point id can
                            // be allowed in one project and not in another.
                            projectsWithDisabledDps.Add(new Tuple<Guid, Guid>(projectDpsKV.Key, dpId));
                        }
                    }
                });
            }

            // Example: incidents (P1, D1), (P1, D2) and (P2, D1) with D2 not viewable in P1 leave
            // (P1, D1) and (P2, D1).
            response.Incidents.RemoveAll((inc) => projectsWithDisabledDps.Exists((dis) => (dis.Item1 == inc.ProjectId) && (dis.Item2 == inc.PointId)));

            return response;
        }
        #endregion

        #region invokeMethodsxxx
        private string CheckAndCreateUserFullName(IRalrovoIdentity identity)
        {
            return !string.IsNullOrEmpty(identity.Fullname) ? identity.Fullname : string.Format(@"{0}\{1}", identity.Domain, identity.Name);
        }

        private async Task<string> GetImpersonToken(IServerEnvironment serverEnvironment, NotificationsRequestBase_BackEnd request, string fullyQualifiedName)
        {
            // Any non-zero result code becomes an exception carrying the code, its text and its
            // description; otherwise the token in Data is returned.
            GlobalResponse<string> gr = await m_ModulesNotificationsRightsCache.GetImpersonUserToken(serverEnvironment, request, fullyQualifiedName);
            if (gr.Result.Code != 0) throw new Exception(
              string.Format("GetImpersonUserToken ERROR Result: {0}({1}) {2}", gr.Result.Code, gr.Result.CodeTxt, gr.Result.Desc));
            return gr.Data;
        }

        private async Task<IEnumerable<Guid>> GetSubscriptionProjects(ISSContext operationContext, Guid userId)
        {
            // The statistics operator wraps the whole read and is disposed when the method
            // returns.
            using (StoreStatisticsOperator storeStatsOperator = new StoreStatisticsOperator("GetSubscriptionProjects", this))
            {
                HashSet<Guid> result = new HashSet<Guid>();
                // Only ProjectId is projected, so column 0 of each row is the project id; rows are
                // filtered to the given user.
                SSReader reader = m_StructuredStorageClientFacade.Tables["Subscription"]
                  .SelectCreator().Projection(new string[] { "ProjectId" }).SetFilter(SSFilter.EQ("UserId", userId)).GetReader(operationContext);
                // Rows arrive in batches, and the HashSet collapses any repeated project ids.
                while (await reader.ReadAsync())
                {
                    foreach (SSRow row in reader.Rows)
                        result.Add(row.GetGuid(0));
                }

                return result;
            }
        }

        #endregion
    }
}
