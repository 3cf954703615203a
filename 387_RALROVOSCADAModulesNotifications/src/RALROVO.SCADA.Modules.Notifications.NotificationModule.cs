/*
 * Stores notification subscriptions in structured storage and handles V3 requests that register or
 * remove a device through the domain wrapper client. Each subscription is one Subscription row,
 * unique per project and user, plus child SubscriptionDp rows that point back to it through
 * SubscriptionId. GetSubscription reads the row and can also read its points. CreateSubscription
 * inserts the row first, then hands the points and the new Id to StoreStatisticsIds.
 * UpdateSubscription rewrites the row and applies each point's add and remove flags.
 * DeleteSubscription removes the children before the parent. Each storage call runs inside a
 * StoreStatisticsOperator scope named after the operation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.DomainWrapper.Client;
using RALROVO.SCADA.Modules.Notifications.Shared.Data;
using RALROVO.SCADA.Modules.Notifications.Shared.RemoteData;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.UserManagement;
using RALROVO.StatServer.Shared;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using static RALROVO.SCADA.Modules.Notifications.Shared.Data.Subscription;


namespace RALROVO.SCADA.Modules.Notifications
{
    public partial class NotificationModule : SystemModule, IAlarmHistoryProvider, IDisposable
    {
        /// <summary>
        /// Returns null when no row matches the project and user; otherwise returns the
        /// subscription, with its points loaded only when fillDps is true.
        /// </summary>
        private async Task<Subscription> GetSubscription(ISSContext operationContext, Guid projectId, Guid userId, bool fillDps)
        {
            using (new StoreStatisticsOperator("GetSubscription", this))
            {
                Subscription subscription = null;

                // The schema's unique index on ProjectId plus UserId allows at most one match, so
                // the code reads only the first row of the first batch.
                SSReader reader = m_StructuredStorageClientFacade.Tables["Subscription"].SelectCreator()
                    .Projection("Id", "UserFullName", "SendOnTermination", "Created", "LastUpdate",
                        "Version", "AlarmGroupId", "AlarmGroupVersion", "AlarmGroupGraphId", "AlarmGroupGraphVersion", "Channels")
                    .SetFilter(SSFilter.And(SSFilter.EQ("ProjectId", projectId), SSFilter.EQ("UserId", userId)))
                    .GetReader(operationContext);

                if (await reader.ReadAsync())
                {
                    SSRow row = reader.Rows[0];
                    // GetString and the other getters index by projection order, so 10 is Channels
                    // and 0 to 9 follow the column list above.
                    string channelsStr = row.GetString(10);
                    if (string.IsNullOrEmpty(channelsStr))
                    {
                        // A null or empty stored value becomes the name of Channel.None, so the
                        // subscription gets a one-element array holding Channel.None instead of an
                        // empty array.
                        channelsStr = Channel.None.ToString();
                    }
                    // Channels is split on every character of m_ChannelSeparator, and each piece
                    // is parsed by name. Two names joined by the separator give a two-element
                    // array. A piece that is not a Channel name makes Enum.Parse throw, which
                    // fails the whole read.
                    subscription = new Subscription
                    {
                        Id = row.GetInt32(0),
                        ProjectId = projectId,
                        UserId = userId,
                        UserFullName = row.GetString(1),
                        SendOnTermination = row.GetBool(2),
                        Created = row.GetDateTime(3),
                        LastUpdate = row.GetDateTime(4),
                        Version = row.GetInt32(5),
                        Channels = channelsStr.Split(m_ChannelSeparator.ToCharArray()).Select(c => (Channel)Enum.Parse(typeof(Channel), c)).ToArray(),
                        AlarmGroupId = row.GetGuid(6),
                        AlarmGroupVersion = row.GetInt32(7),
                        AlarmGroupGraphId = row.GetGuid(8),
                        AlarmGroupGraphVersion = row.GetInt32(9),
                    };
                }

                // Points are loaded only when a subscription was found, because the query filters
                // on its Id.
                if (subscription != null && fillDps)
                {
                    reader = m_StructuredStorageClientFacade.Tables["SubscriptionDp"].SelectCreator()
                        .Projection("Id", "DpId")
                        .SetFilter(SSFilter.EQ("SubscriptionId", subscription.Id))
                        .GetReader(operationContext);

                    // The reader can return rows in several batches, so the loop keeps calling
                    // ReadAsync and copies every row of each batch. The points that are added keep
                    // their flags at their defaults.
                    while (await reader.ReadAsync())
                    {
                        foreach (SSRow row in reader.Rows)
                        {
                            subscription.Dps.Add(new SubscriptionDp
                            {
                                Id = row.GetInt32(0),
                                DpId = row.GetGuid(1)
                            });
                        }
                    }
                }
                return subscription;
            }
        }

        /// <summary>
        /// Both checks run before any write, so invalid input leaves storage untouched. The
        /// generated Id is written back into the subscription object.
        /// </summary>
        private async Task CreateSubscription(ISSContext operationContext, Subscription subscription)
        {
            if (subscription.ProjectId == Guid.Empty || subscription.UserId == Guid.Empty || subscription.Dps.Count == 0)
            {
                throw new Exception("InsertOrUpdateSubscription: ProjectId, UserId and Dps have to be filled");
            }

            using (new StoreStatisticsOperator("CreateSubscription", this))
            {
                // Id is left out of the column list because storage generates it. The column list
                // and the Set calls below must name the same columns.
                StructuredStorageMethodClientResult<InsertResult> result = await m_StructuredStorageClientFacade.Tables["Subscription"].InsertCreator("ProjectId", "UserId",
                    "UserFullName", "SendOnTermination", "Created", "LastUpdate", "Version", "Channels",
                    "AlarmGroupId", "AlarmGroupVersion", "AlarmGroupGraphId", "AlarmGroupGraphVersion"
                    )
                    .AddRow((row) =>
                    {
                        row.Set("ProjectId", subscription.ProjectId)
                           .Set("UserId", subscription.UserId)
                           .Set("UserFullName", subscription.UserFullName)
                           .Set("SendOnTermination", subscription.SendOnTermination)
                           .Set("Created", subscription.Created)
                           .Set("LastUpdate", subscription.LastUpdate)
                           .Set("Version", subscription.Version)
                           .Set("Channels", string.Join(m_ChannelSeparator, subscription.Channels.Select(c => c.ToString())))
                           .Set("AlarmGroupId", subscription.AlarmGroupId)
                           .Set("AlarmGroupVersion", subscription.AlarmGroupVersion)
                           .Set("AlarmGroupGraphId", subscription.AlarmGroupGraphId)
                           .Set("AlarmGroupGraphVersion", subscription.AlarmGroupGraphVersion);

                    }).InsertAsync(operationContext);

                // Takes the auto-incremented value of the inserted row. A null result or missing
                // data becomes 0, which the next check rejects.
                subscription.Id = result?.Data?.GetAutoincrementedRowValueAsInt32(0) ?? 0;

                if (subscription.Id <= 0)
                {
                    throw new Exception("Subscription inserted ID is inconsistent");
                }

                // Points are written only after a valid parent Id exists, because each
                // SubscriptionDp row stores that Id.
                await StoreStatisticsIds(operationContext, subscription.Id, subscription.Dps);
            }
        }

        /// <summary>
        /// Rows are matched by subscription.Id, so the object must come from an earlier Get or
        /// Create. ProjectId, UserId and Created are never rewritten, and unlike Create an empty
        /// point list is accepted.
        /// </summary>
        private async Task UpdateSubscription(ISSContext operationContext, Subscription subscription)
        {
            if (subscription.ProjectId == Guid.Empty || subscription.UserId == Guid.Empty)
            {
                throw new Exception("InsertOrUpdateSubscription: ProjectId and UserId have to be filled");
            }

            using (new StoreStatisticsOperator("InsertOrUpdateSubscription", this))
            {
                await m_StructuredStorageClientFacade.Tables["Subscription"].UpdateCreator()
                    .SetColumnValue("UserFullName", subscription.UserFullName)
                    .SetColumnValue("SendOnTermination", subscription.SendOnTermination)
                    .SetColumnValue("LastUpdate", subscription.LastUpdate)
                    .SetColumnValue("Version", subscription.Version)
                    .SetColumnValue("Channels", string.Join(m_ChannelSeparator, subscription.Channels.Select(c => c.ToString())))
                    .SetColumnValue("AlarmGroupId", subscription.AlarmGroupId)
                    .SetColumnValue("AlarmGroupVersion", subscription.AlarmGroupVersion)
                    .SetColumnValue("AlarmGroupGraphId", subscription.AlarmGroupGraphId)
                    .SetColumnValue("AlarmGroupGraphVersion", subscription.AlarmGroupGraphVersion)
                    .SetFilter(SSFilter.EQ("Id", subscription.Id))
                    .UpdateAsync(operationContext);

                // A point flagged for both adding and removing is left out of the inserts and goes
                // only to the delete. Both queries are lazy over the same list, so they must be
                // fully used before the list is changed below.
                IEnumerable<SubscriptionDp> dpsToInsert = subscription.Dps.Where(dp => dp.DpToAddToStoreWhenUpdate && !dp.DpToRemFromStoreWhenUpdate);
                IEnumerable<SubscriptionDp> dpsToRem = subscription.Dps.Where(dp => dp.DpToRemFromStoreWhenUpdate);

                // The delete is skipped when nothing is flagged, so an Or with no terms is never
                // sent.
                if (dpsToRem.Count() > 0)
                {
                    // Rows are deleted by their own SubscriptionDp Id, not by DpId. This relies on
                    // removed points having been loaded from storage with their Ids.
                    await m_StructuredStorageClientFacade.Tables["SubscriptionDp"].DeleteCreator()
                        .SetFilter(SSFilter.Or(dpsToRem.Select(dp => SSFilter.EQ("Id", dp.Id)).ToArray()))
                        .DeleteAsync(operationContext);
                }

                // dpsToInsert is enumerated inside this awaited call, so it still sees the flags
                // before the RemoveAll below.
                if (dpsToInsert.Count() > 0)
                {
                    await StoreStatisticsIds(operationContext, subscription.Id, dpsToInsert);
                }

                // Brings the in-memory list into line with storage. Removed points are dropped,
                // and add flags are cleared so a later update does not insert the same points
                // again.
                subscription.Dps.RemoveAll(dp => dp.DpToRemFromStoreWhenUpdate);
                subscription.Dps.ForEach((dp) => dp.DpToAddToStoreWhenUpdate = false);
            }
        }

        /// <summary>
        /// Child rows are deleted first, so no SubscriptionDp row is left pointing at a deleted
        /// Subscription Id.
        /// </summary>
        private async Task DeleteSubscription(ISSContext operationContext, int subscriptionId)
        {
            using (new StoreStatisticsOperator("DeleteSubscription", this))
            {
                await m_StructuredStorageClientFacade.Tables["SubscriptionDp"].DeleteCreator()
                    .SetFilter(SSFilter.EQ("SubscriptionId", subscriptionId))
                    .DeleteAsync(operationContext);

                await m_StructuredStorageClientFacade.Tables["Subscription"].DeleteCreator()
                    .SetFilter(SSFilter.EQ("Id", subscriptionId))
                    .DeleteAsync(operationContext);
            }
        }

        #region IStatServerAccess implementation

        public StatServerClient StatServerClient { get; private set; }

        public string StatServerId { get; private set; }

        public ContextData[] StatServerContextData { get; private set; }

        public string DataSource { get; private set; }

        /// <summary>
        /// Stores the four values as given, without checks. The setters are private, so only this
        /// method changes them.
        /// </summary>
        public void SetStatServer(StatServerClient statServerClient,
            string statServerId,
            ContextData[] statServerContextData,
            string dataSource)
        {
            StatServerClient = statServerClient;
            StatServerId = statServerId;
            StatServerContextData = statServerContextData;
            DataSource = dataSource;
        }

        #endregion

        /// <summary>
        /// Builds the schema with a fixed identifier and version number covering four tables. The
        /// subscription tables are used in this file. The alarm history tables are only declared
        /// here.
        /// </summary>
        private SSSchemaDef CreateSchema()
        {
            const uint schemaVersion = 3;

            // The unique index on ProjectId plus UserId allows one subscription per user per
            // project, which GetSubscription relies on.
            SSTableDef tableSubscription = new SSTableDef("Subscription")
                .AddColumn("Id", SSColumnType.AutoIncrementedPrimaryKeyInt64)
                .AddColumn("ProjectId", SSColumnType.Guid)
                .AddColumn("UserId", SSColumnType.Guid)
                .AddColumn("UserFullName", SSColumnType.ShortString)
                .AddColumn("SendOnTermination", SSColumnType.Boolean)
                .AddColumn("Created", SSColumnType.DateTime)
                .AddColumn("LastUpdate", SSColumnType.DateTime)
                .AddColumn("Version", SSColumnType.Int32)
                .AddColumn("Channels", SSColumnType.ShortString)
                .AddColumn("AlarmGroupId", SSColumnType.Guid)
                .AddColumn("AlarmGroupVersion", SSColumnType.Int32)
                .AddColumn("AlarmGroupGraphId", SSColumnType.Guid)
                .AddColumn("AlarmGroupGraphVersion", SSColumnType.Int32)

                .AddIndex(true, "ProjectId", "UserId");

            // The non-unique SubscriptionId index serves the lookup in GetSubscription and the
            // bulk delete in DeleteSubscription.
            SSTableDef tableSubscriptionDp = new SSTableDef("SubscriptionDp")
                .AddColumn("Id", SSColumnType.AutoIncrementedPrimaryKeyInt64)
                .AddColumn("SubscriptionId", SSColumnType.Int32)
                .AddColumn("DpId", SSColumnType.Guid)

                .AddIndex(false, "SubscriptionId");

            // IncidentId is unique. State and ProjectId get non-unique indexes for filtering.
            SSTableDef tAlarmHistoryIncident = new SSTableDef("AlarmHistoryIncident")
                .AddColumn("Id", SSColumnType.AutoIncrementedPrimaryKeyInt64)
                .AddColumn("State", SSColumnType.Int32)
                .AddColumn("IncidentId", SSColumnType.Guid)
                .AddColumn("ProjectId", SSColumnType.Guid)
                .AddColumn("PointId", SSColumnType.Guid)
                .AddColumn("Start", SSColumnType.DateTime)
                .AddColumn("End", SSColumnType.DateTime)

                .AddIndex(false, "State")
                .AddIndex(false, "ProjectId")
                .AddIndex(true, "IncidentId");

            // The non-unique index on the Incident column groups many data rows under one incident
            // value.
            SSTableDef tAlarmHistoryIncidentData = new SSTableDef("AlarmHistoryIncidentData")
                .AddColumn("Id", SSColumnType.AutoIncrementedPrimaryKeyInt64)
                .AddColumn("Incident", SSColumnType.Int32)
                .AddColumn("PointState", SSColumnType.ShortString)
                .AddColumn("StoredTime", SSColumnType.DateTime)
                .AddColumn("PointStateSys", SSColumnType.Int32)
                .AddColumn("User", SSColumnType.ShortString)
                .AddColumn("Importance", SSColumnType.Int32)
                .AddColumn("OccurredTime", SSColumnType.DateTime)
                .AddColumn("AcknowledgedTime", SSColumnType.DateTime)
                .AddColumn("MemoryAppearedTime", SSColumnType.DateTime)
                .AddColumn("LogLine", SSColumnType.LongString)

                .AddIndex(false, "Incident");

            return new SSSchemaDef(SCHEMA, new Guid("34906886-7BDF-42F2-B799-7EEA69AA58A0"), schemaVersion, tableSubscription, tableSubscriptionDp, tAlarmHistoryIncident, tAlarmHistoryIncidentData);
        }

        /// <summary>
        /// A RequestState of "-1" becomes null. A null segmentation is ignored through the
        /// null-conditional check.
        /// </summary>
        private void FixResponseSegmentation(RequestResponseSegmentation segmentation)
        {
            if (segmentation?.RequestState == "-1")
            {
                segmentation.RequestState = null;
            }
        }

        /// <summary>
        /// The request stream, the response stream and the "format" query parameter are passed to
        /// TreatRequestV3, together with a handler that turns a parsed SetDeviceRequestV3 into a
        /// ResponseV3.
        /// </summary>
        private async Task<ServerCredentials> SetDeviceV3(System.IO.Stream requestStream, System.IO.Stream responseStream, System.ServiceModel.OperationContext context, IServerEnvironment serverEnvironment)
        {
            return await TreatRequestUtilities.TreatRequestV3<SetDeviceResponseV3, SetDeviceRequestV3>(context, string.Empty, requestStream, responseStream, WebServerUtilities.GetQueryParameter(context, "format"), async req =>
            {
                // Credentials are converted and the connected principal is resolved first. The
                // principal's identity name is then used in the error messages below.
                ServerCredentials serverCredentials = CredentialsUtilities.ConvertV3Credentils(req.CredentialsV3);
                ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(serverCredentials);

                // A missing Request payload returns InputError without calling the domain wrapper.
                if (req == null || req.Request == null)
                {
                    return new ResponseV3<SetDeviceResponseV3>(new ResultV3(V3BaseResultCode.InputError, "Request or data is emty"));
                }

                GlobalResponse<RALROVO.DomainWrapper.Client.DomainWrapperClient.Ds2SetDeviceResponse> ds2Response;

                // Only DeviceId, Platform and DeviceName from the request are sent, together with
                // the converted credentials.
                ds2Response = await serverEnvironment.DomainWrapperClient.Ds2SetDevice(
                    serverEnvironment.ConvertCredentials(serverCredentials),
                    req.Request.DeviceId,
                    req.Request.Platform,
                    req.Request.DeviceName
                );

                // A null response or a null result is treated as an internal error. It is logged
                // with the user's name and that message is returned to the caller.
                if (ds2Response == null || ds2Response.Result == null)
                {
                    string msg = $"SetDevice: DomainWrapperClient.Ds2SetDevice return emty response, user={principalState.Principal.Identity.Name}";
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, msg);
                    return new ResponseV3<SetDeviceResponseV3>(new ResultV3(V3BaseResultCode.InternalError, msg));
                }

                // This code is checked before the general non-OK test because it is also not OK.
                // It is the one case that maps to ChangePwdFirst and is logged only as a warning.
                if (ds2Response.Result.Code == (int)RALROVO.Domain2.Shared.Exception.DomainExceptionType.CHANGE_AFTER_1ST_LOGIN)
                {
                    string msg = $"SetDevice: Use has to change his password: {principalState.Principal.Identity.Name}";
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, msg);
                    return new ResponseV3<SetDeviceResponseV3>(new ResultV3(V3BaseResultCode.ChangePwdFirst));
                }

                // Every other non-OK domain code becomes InternalError, and the message includes
                // the domain result.
                if (ds2Response.Result.Code != (int)RALROVO.Domain2.Shared.Exception.DomainExceptionType.OK)
                {
                    string msg = $"SetDevice: Domain wrapper client return error code: {ds2Response.Result}";
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, msg);
                    return new ResponseV3<SetDeviceResponseV3>(new ResultV3(V3BaseResultCode.InternalError, msg));
                }

                return new ResponseV3<SetDeviceResponseV3>(new ResultV3(V3BaseResultCode.Ok));

            }, serverEnvironment.TreatRequestLoggingConfig, m_Logger, true);
        }

        /// <summary>
        /// Follows the same steps and result mapping as SetDeviceV3, but for a
        /// RemoveDeviceRequestV3.
        /// </summary>
        private async Task<ServerCredentials> RemoveDeviceV3(System.IO.Stream requestStream, System.IO.Stream responseStream, System.ServiceModel.OperationContext context, IServerEnvironment serverEnvironment)
        {
            return await TreatRequestUtilities.TreatRequestV3<RemoveDeviceResponseV3, RemoveDeviceRequestV3>(context, string.Empty, requestStream, responseStream, WebServerUtilities.GetQueryParameter(context, "format"), async req =>
            {
                ServerCredentials serverCredentials = CredentialsUtilities.ConvertV3Credentils(req.CredentialsV3);
                ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(serverCredentials);

                if (req == null || req.Request == null)
                {
                    return new ResponseV3<RemoveDeviceResponseV3>(new ResultV3(V3BaseResultCode.InputError, "Request or data is emty"));
                }

                GlobalResponse<RALROVO.DomainWrapper.Client.DomainWrapperClient.Ds2RemoveDeviceResponse> ds2Response;

                // Only DeviceId is sent for removal, together with the converted credentials.
                ds2Response = await serverEnvironment.DomainWrapperClient.Ds2RemoveDevice(
                    serverEnvironment.ConvertCredentials(serverCredentials),
                    req.Request.DeviceId
                );

                // As in SetDeviceV3, a null response or a null result becomes InternalError, and
                // the user's name is logged.
                if (ds2Response == null || ds2Response.Result == null)
                {
                    string msg = $"RemoveDevice: DomainWrapperClient.Ds2RemoveDevice return emty response, user={principalState.Principal.Identity.Name}";
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, msg);
                    return new ResponseV3<RemoveDeviceResponseV3>(new ResultV3(V3BaseResultCode.InternalError, msg));
                }

                // The password-change code is tested before the general non-OK check, so it
                // returns ChangePwdFirst and not InternalError.
                if (ds2Response.Result.Code == (int)RALROVO.Domain2.Shared.Exception.DomainExceptionType.CHANGE_AFTER_1ST_LOGIN)
                {
                    string msg = $"RemoveDevice: Use has to change his password: {principalState.Principal.Identity.Name}";
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, msg);
                    return new ResponseV3<RemoveDeviceResponseV3>(new ResultV3(V3BaseResultCode.ChangePwdFirst));
                }

                // Any other non-OK code becomes InternalError, with the domain result in the
                // message.
                if (ds2Response.Result.Code != (int)RALROVO.Domain2.Shared.Exception.DomainExceptionType.OK)
                {
                    string msg = $"RemoveDevice: Domain wrapper client return error code: {ds2Response.Result}";
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, msg);
                    return new ResponseV3<RemoveDeviceResponseV3>(new ResultV3(V3BaseResultCode.InternalError, msg));
                }

                return new ResponseV3<RemoveDeviceResponseV3>(new ResultV3(V3BaseResultCode.Ok));

            }, serverEnvironment.TreatRequestLoggingConfig, m_Logger, true);
        }
    }
}
