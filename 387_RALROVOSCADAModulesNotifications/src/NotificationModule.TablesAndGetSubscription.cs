/*
 * Serves paged subscription queries and stores subscription datapoint rows for the notification
 * module, using table and column names declared as constants. GetSubscription resolves the
 * caller's principal and takes the project list from the request or from the principal's stored
 * subscriptions. It then walks those projects in order, loading each subscription inside its own
 * storage operation on the Subscription and SubscriptionDp tables. Datapoints are paged by one
 * offset and count that run across all projects, and only datapoints the caller may read are
 * returned. StoreStatisticsIds bulk-inserts the datapoint links of one subscription and writes the
 * generated row IDs back onto the objects passed in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Core.Extensions;
using RALROVO.SCADA.Modules.Notifications.Shared.Data;
using RALROVO.SCADA.Modules.Notifications.Shared.RemoteData;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.StructuredStorage.Shared;

#pragma warning disable 1591

namespace RALROVO.SCADA.Modules.Notifications
{
    public partial class NotificationModule : SystemModule, IAlarmHistoryProvider, IDisposable
    {
        #region Constants, Enums

        /// <summary>
        /// Table and column names used as keys into the structured storage facade; the Subscription
        /// and SubscriptionDp names are the tables named when each GetSubscription storage
        /// operation begins.
        /// </summary>
        public static class TABLE_Subscription
        {
            public const string Name = "Subscription";
            public const string COLUMN_Id = "Id";
            public const string COLUMN_ProjectId = "ProjectId";
            public const string COLUMN_UserId = "UserId";
            public const string COLUMN_UserFullName = "UserFullName";
            public const string COLUMN_SendOnTermination = "SendOnTermination";
            public const string COLUMN_Created = "Created";
            public const string COLUMN_LastUpdate = "LastUpdate";
            public const string COLUMN_Version = "Version";
            public const string COLUMN_Channels = "Channels";
            public const string COLUMN_AlarmGroupId = "AlarmGroupId";
            public const string COLUMN_AlarmGroupVersion = "AlarmGroupVersion";
            public const string COLUMN_AlarmGroupGraphId = "AlarmGroupGraphId";
            public const string COLUMN_AlarmGroupGraphVersion = "AlarmGroupGraphVersion";
        }

        /// <summary>
        /// Rows linking a subscription ID to one datapoint ID; StoreStatisticsIds fills the
        /// SubscriptionId and DpId columns and takes Id from the storage's autoincremented values.
        /// </summary>
        public static class TABLE_SubscriptionDp
        {
            public const string Name = "SubscriptionDp";
            public const string COLUMN_Id = "Id";
            public const string COLUMN_SubscriptionId = "SubscriptionId";
            public const string COLUMN_DpId = "DpId";
        }

        public static class TABLE_AlarmHistoryIncident
        {
            public const string Name = "AlarmHistoryIncident";
            public const string COLUMN_Id = "Id";
            public const string COLUMN_State = "State";
            public const string COLUMN_IncidentId = "IncidentId";
            public const string COLUMN_ProjectId = "ProjectId";
            public const string COLUMN_PointId = "PointId";
            public const string COLUMN_Start = "Start";
            public const string COLUMN_End = "End";
        }

        public static class TABLE_AlarmHistoryIncidentData
        {
            public const string Name = "AlarmHistoryIncidentData";
            public const string COLUMN_Id = "Id";
            public const string COLUMN_Incident = "Incident";
            public const string COLUMN_PointState = "PointState";
            public const string COLUMN_StoredTime = "StoredTime";
            public const string COLUMN_PointStateSys = "PointStateSys";
            public const string COLUMN_User = "User";
            public const string COLUMN_Importance = "Importance";
            public const string COLUMN_OccurredTime = "OccurredTime";
            public const string COLUMN_AcknowledgedTime = "AcknowledgedTime";
            public const string COLUMN_MemoryAppearedTime = "MemoryAppearedTime";
            public const string COLUMN_LogLine = "LogLine";
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns one response item per project subscription, paging datapoints by req.Offset and
        /// req.Count counted across the projects in order. NextOffset stays -1 unless the loop
        /// stops early. ServerState is echoed from the request and ServerTime is the UTC time of
        /// the call.
        /// </summary>
        public async Task<GetSubscriptionResponse> GetSubscription(GetSubscriptionRequest req, IServerEnvironment serverEnvironment)
        {
            try
            {
                var principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(req.Credentials);

                IEnumerable<Guid> projects;
                // With no explicit project list, only projects where the principal has a
                // subscription are queried; that lookup uses its own short storage operation,
                // ended in finally even if the query throws.
                if (req.ProjectIds == null)
                {
                    var ctx = (await m_StructuredStorageClientFacade.BeginOperationForCentralStorageAsync(new[] { TABLE_Subscription.Name, TABLE_SubscriptionDp.Name }, null, cancellationToken: m_CancellationToken)).Data;
                    try
                    {
                        // Gets only projects that principal has at least one subscription
                        projects = await GetSubscriptionProjects(ctx, principalState.Principal.Id);
                    }
                    finally
                    {
                        await ctx.EndOperation();
                    }
                }
                else
                {
                    projects = req.ProjectIds;
                }

                var outResponse = new GetSubscriptionResponse()
                {
                    NextOffset = -1,
                    ServerState = req.ServerState,
                    ServerTime = DateTime.UtcNow,
                };

                // loadedDpCount counts datapoints returned so far. loadedProjectCount counts
                // datapoints passed over while consuming the offset, and once a subscription is
                // emitted it equals req.Offset, so later subscriptions skip nothing.
                var loadedDpCount = 0;
                var loadedProjectCount = 0;

                for (int i = 0; i < projects.Count(); i++)
                {
                    var pid = projects.ElementAt(i);
                    // Stops before opening storage once the requested count is met, e.g. Count 10
                    // with 10 datapoints loaded leaves 0 remaining.
                    var countRemaining = req.Count - loadedDpCount;
                    if (countRemaining <= 0)
                    {
                        break;
                    }

                    // Each project gets a separate storage operation, ended in finally so it is
                    // released even if loading or the permission check throws.
                    var ctx = (await m_StructuredStorageClientFacade.BeginOperationForCentralStorageAsync(new[] { TABLE_Subscription.Name, TABLE_SubscriptionDp.Name }, null, cancellationToken: m_CancellationToken)).Data;
                    try
                    {
                        // Main logic we load one Subscription as whole
                        var sub = await GetSubscription(ctx, pid, principalState.Principal.Id, true);
                        if (sub != null)
                        {
                            GetSubscriptionResponseItem subsItem = null;

                            // Decides whether the offset falls inside this subscription's
                            // datapoints. Example with Offset 5: a first subscription with 3
                            // datapoints fails 5 < 0 + 3 and only raises loadedProjectCount to 3.
                            // A second subscription with 4 datapoints passes 5 < 3 + 4 and skips 5
                            // - 3 = 2 of them.
                            if (req.Offset < loadedProjectCount + sub.Dps.Count)
                            {
                                // Second - we need to filter the content of dps of Subscription with permissions
                                var dps = sub.Dps
                                    .Skip(req.Offset - loadedProjectCount)
                                    .Where(dp => { return true; })
                                    .Select(dp => { return dp.DpId; });

                                // Filled inside the data operation callback. The dps query is
                                // deferred, so the skip is applied when the callback enumerates
                                // it, and the set drops duplicate IDs.
                                var dpsWithPermission = new HashSet<Guid>();

                                await serverEnvironment.DoOperationWithDataAsync(req.Credentials, pid,
                                    ctx2 =>
                                    {
                                        foreach (var dp in dps)
                                        {
                                            if (dp.IsBaseSubObject())
                                            {
                                                // For notification orders sub object dp is accessible
                                                dpsWithPermission.Add(dp);
                                            }
                                            else
                                            {
                                                // Other datapoints are kept only if the project's
                                                // access service resolves them and marks them
                                                // readable; the accessor's Id is stored, not the
                                                // requested ID.
                                                if (ctx2.DatapointAccessService.TryGet(dp, out var dpAccessor))
                                                {
                                                    if (dpAccessor.IsReadable)
                                                    {
                                                        dpsWithPermission.Add(dpAccessor.Id);
                                                    }
                                                }
                                            }
                                        }
                                    });

                                // Version is the tick count of LastUpdate as a string, so it
                                // changes whenever LastUpdate does; each channel key is that
                                // channel's ToString value.
                                subsItem = new GetSubscriptionResponseItem()
                                {
                                    Created = sub.Created,
                                    LastUpdate = sub.LastUpdate,
                                    ProjectId = pid,
                                    SendOnTermination = sub.SendOnTermination,
                                    Channels = sub.Channels.Select(c => new SubscriptionChannel() { Key = c.ToString() }).ToArray(),
                                    DpIds = dpsWithPermission.ToList(),
                                    Version = sub.LastUpdate.Ticks.ToString(),
                                };

                                outResponse.Subscriptions.Add(subsItem);
                                // Counted before any trimming below, so it can exceed req.Count;
                                // trimming always breaks out of the loop, so the larger value is
                                // never used again.
                                loadedDpCount += subsItem.DpIds.Count;
                                loadedProjectCount += req.Offset - loadedProjectCount;
                            }
                            else
                            {
                                loadedProjectCount += sub.Dps.Count;
                            }

                            if (subsItem != null)
                            {
                                // Example: Count 10 with 7 already loaded gives countRemaining 3.
                                // A subscription yielding 5 readable datapoints is cut to 3, and
                                // NextOffset becomes Offset + 10.
                                if (subsItem.DpIds.Count > countRemaining)
                                {
                                    // Some records will remain, so we need to recount the ones we would get
                                    subsItem.DpIds = subsItem.DpIds.Take(countRemaining).ToList();

                                    // Never mind that content of projects is perhaps other than  the next project in projects[]
                                    outResponse.NextOffset = req.Offset + req.Count;

                                    // We have enough of dps, no need to read rest of projects
                                    break;
                                }
                                else if (loadedDpCount == req.Count && projects.Count() != i + 1)
                                {
                                    // or we have exactly count and it was not last competent project
                                    outResponse.NextOffset = req.Offset + loadedDpCount;
                                    // NextOffset is set here only when the count is met exactly
                                    // before the last project; meeting it on the last project
                                    // leaves NextOffset at -1.
                                    break;
                                }
                            }
                        }
                    }
                    finally
                    {
                        await ctx.EndOperation();
                    }
                }

                return outResponse;
            }
            catch (Exception ex)
            {
                // The full exception text is traced as an error before the exception is rethrown
                // to the caller.
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Bulk-inserts one SubscriptionDp row per datapoint for subscriptionId within the caller's
        /// operation context and sets each dp.Id to its generated key; an empty sequence does
        /// nothing. dps is enumerated several times and IDs are written by position, so it must
        /// yield the same objects in the same order each time.
        /// </summary>
        private async Task StoreStatisticsIds(ISSContext operationContext, int subscriptionId, IEnumerable<SubscriptionDp> dps)
        {
            if (dps.Count() > 0)
            {
                // The insert runs inside a StoreStatisticsOperator named InsertSubscriptionDps,
                // which is disposed when the block exits, including on exceptions.
                using (var so = new StoreStatisticsOperator("InsertSubscriptionDps", this))
                {
                    var inserter = m_StructuredStorageClientFacade.Tables[TABLE_SubscriptionDp.Name].InsertCreator(new[] { TABLE_SubscriptionDp.COLUMN_SubscriptionId, TABLE_SubscriptionDp.COLUMN_DpId });
                    foreach (var dp in dps)
                    {
                        inserter.AddRow(row =>
                        {
                            row.Set(TABLE_SubscriptionDp.COLUMN_SubscriptionId, subscriptionId)
                                .Set(TABLE_SubscriptionDp.COLUMN_DpId, dp.DpId);
                        });
                    }
                    var insertRes = await inserter.InsertAsync(operationContext);
                    // A missing result, or a generated-ID count that differs from the number of
                    // datapoints, throws, because IDs are then mapped back by position.
                    if (insertRes.Data?.AutoincrementedRowCount != dps.Count())
                    {
                        throw new Exception($"Subscription dps inserter returned different number ({insertRes.Data?.AutoincrementedRowCount}) of IDs then expected ({dps.Count()})");
                    }
                    for (int i = 0; i < dps.Count(); i++)
                    {
                        // A missing result becomes 0 and, like any non-positive ID, throws.
                        // Otherwise the i-th generated key goes to the i-th datapoint, e.g. the
                        // third key to the third datapoint.
                        var id = insertRes.Data?.GetAutoincrementedRowValueAsInt32(i) ?? 0;
                        if (id <= 0)
                        {
                            throw new Exception("Subscription dps inserted ID is inconsistent");
                        }

                        dps.ElementAt(i).Id = id;
                    }
                }
            }
        }

        #endregion
    }
}
