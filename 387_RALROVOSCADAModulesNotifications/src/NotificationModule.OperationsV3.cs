/*
 * Serves the V3 form of three notification operations: reading subscriptions, changing
 * subscriptions and reading alarm history. Each one translates the V3 request into the older
 * request type and calls the shared internal operation. Every handler gives
 * TreatRequestUtilities.TreatRequestV3 a lambda along with the "format" query parameter, the
 * logging config and the logger. The lambda rejects a missing request body, builds the V2 request,
 * awaits the work and wraps the result in a ResponseV3. The two read operations page through
 * Segmentation: RequestState carries the next integer offset as text, and ServerState is passed
 * through unchanged in both directions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using RALROVO.Core.Access.Client;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core.RemoteAccess;
using RALROVO.SCADA.Modules.Notifications.Shared.Data;
using RALROVO.SCADA.Modules.Notifications.Shared.RemoteData;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.UserManagement;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

using GetAlarmHistoryRequest = RALROVO.SCADA.Modules.Notifications.Shared.RemoteData.GetAlarmHistoryRequest;

namespace RALROVO.SCADA.Modules.Notifications
{
    public partial class NotificationModule
    {
        /// <summary>
        /// Paging here maps directly onto the Offset and ServerState of the internal
        /// GetSubscription call.
        /// </summary>
        private async Task<ServerCredentials> GetSubscriptionV3(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            return await TreatRequestUtilities.TreatRequestV3<GetSubscriptionResponseV3, GetSubscriptionRequestV3>(context, string.Empty, requestStream, responseStream, WebServerUtilities.GetQueryParameter(context, "format"),
            async req =>
            {
                // A null wrapper or null payload ends the request with InputError before any
                // credentials are converted or any work is done.
                if (req == null || req.Request == null)
                    return new ResponseV3<GetSubscriptionResponseV3>(new ResultV3(V3BaseResultCode.InputError, "Request or data is emty"));

                int offset = 0;
                // A missing RequestState starts at offset 0. An unparsable one, such as "abc",
                // also yields 0, because TryParse resets the out value, and only a warning is
                // traced, so the client restarts from the first item.
                if (!string.IsNullOrEmpty(req.Segmentation?.RequestState))
                {
                    if (!int.TryParse(req.Segmentation.RequestState, out offset))
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, $"Offset is in bad format in property req.Segmentation.RequestState, value=" + req.Segmentation.RequestState);
                }

                var requestDataV2 = new GetSubscriptionRequest()
                {
                    Count = req.DataSpecification.Limits.Count,
                    Credentials = CredentialsUtilities.ConvertV3Credentils(req.CredentialsV3),
                    DpIds = req.Request.DpIds,
                    ProjectIds = req.Request.ProjectIds,
                    Offset = offset,
                    ServerState = req.Segmentation?.ServerState,
                };

                var notificationsResponseRaw = await GetSubscription(requestDataV2, serverEnvironment);
                var notificationsResponseRes = new ResultV3(V3BaseResultCode.Ok);
                // Count is the number of subscriptions in this page, not the total available.
                var notificationsResponse = new GetSubscriptionResponseV3()
                {
                    Count = notificationsResponseRaw.Subscriptions.Count,
                    Subscriptions = notificationsResponseRaw.Subscriptions,
                };

                var result = new ResponseV3<GetSubscriptionResponseV3>(notificationsResponseRes, notificationsResponse);
                if (result.Segmentation == null)
                    result.Segmentation = new RequestResponseSegmentation();

                // The next offset is returned as text so the client can send it back unchanged;
                // for example, NextOffset 40 becomes "40", which the next request parses back into
                // 40 at the TryParse above.
                result.Segmentation.RequestState = notificationsResponseRaw.NextOffset.ToString();
                result.Segmentation.ServerState = notificationsResponseRaw.ServerState;
                FixResponseSegmentation(result.Segmentation);

                return result;

            }
            , serverEnvironment.TreatRequestLoggingConfig, m_Logger, true);
        }

        /// <summary>
        /// Converts a subscription change into the V2 request and applies it through
        /// SetSubscription_InternalShared. There is no paging, and success returns Ok with an empty
        /// response object.
        /// </summary>
        private async Task<ServerCredentials> SetSubscriptionV3(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            return await TreatRequestUtilities.TreatRequestV3<SetSubscriptionResponseV3, SetSubscriptionRequestV3>(context, string.Empty, requestStream, responseStream, WebServerUtilities.GetQueryParameter(context, "format"),
            async req =>
            {
                if (req == null || req.Request == null)
                    return new ResponseV3<SetSubscriptionResponseV3>(new ResultV3(V3BaseResultCode.InputError, "Request or data is emty"));

                var requestDataV2 = new SetSubscriptionRequest()
                {
                    Credentials = CredentialsUtilities.ConvertV3Credentils(req.CredentialsV3),
                    Channels = req.Request.Channels,
                    DpsToAdd = req.Request.DpsToAdd,
                    DpsToRemove = req.Request.DpsToRemove,
                    ProjectId = req.Request.ProjectId,
                    SendOnTermination = req.Request.SendOnTermination,
                };

                // The operation context is passed to the shared code here, unlike the subscription
                // read, which receives only the environment.
                await SetSubscription_InternalShared(requestDataV2, context, serverEnvironment);
                var result = new ResponseV3<SetSubscriptionResponseV3>(new ResultV3(V3BaseResultCode.Ok), new SetSubscriptionResponseV3());
                return result;

            }
            , serverEnvironment.TreatRequestLoggingConfig, m_Logger, true);
        }

        /// <summary>
        /// Uses the same paging scheme as GetSubscriptionV3, but the work is done by
        /// GetAlarmHistory_InternalShared with a time range and per-project DP filters.
        /// </summary>
        private async Task<ServerCredentials> GetAlarmHistoryV3(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            return await TreatRequestUtilities.TreatRequestV3<GetAlarmHistoryResponseV3, GetAlarmHistoryRequestV3>(context, string.Empty, requestStream, responseStream, WebServerUtilities.GetQueryParameter(context, "format"),
            async req =>
            {
                if (req == null || req.Request == null)
                    return new ResponseV3<GetAlarmHistoryResponseV3>(new ResultV3(V3BaseResultCode.InputError, "Request or data is emty"));

                // Parsed the same way as in GetSubscriptionV3: absent or malformed state gives
                // offset 0.
                int offset = 0;
                if (!string.IsNullOrEmpty(req.Segmentation?.RequestState))
                {
                    if (!int.TryParse(req.Segmentation.RequestState, out offset))
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, $"Offset is in bad format in property req.Segmentation.RequestState, value=" + req.Segmentation.RequestState);
                }

                // A null ProjectFilter stays null through the null-conditional operators;
                // otherwise each V3 filter is copied field by field into a V2 filter.
                var requestDataV2 = new GetAlarmHistoryRequest()
                {
                    Count = req.DataSpecification.Limits.Count,
                    Credentials = CredentialsUtilities.ConvertV3Credentils(req.CredentialsV3),
                    ProjectFilter = req.Request.ProjectFilter?.Select(x => new GetAlarmHistoryRequestProjectFilter { DpIds = x.DpIds, ProjectId= x.ProjectId })?.ToArray(),
                    From = req.Request.From,
                    To = req.Request.To,
                    Offset = offset,
                    ServerState = req.Segmentation?.ServerState,
                };

                var notificationsResponseRaw = await GetAlarmHistory_InternalShared(requestDataV2, context, serverEnvironment);
                var notificationsResponseRes = new ResultV3(V3BaseResultCode.Ok);
                // Count totals data entries across all incidents rather than counting incidents:
                // two incidents holding 3 and 2 entries give 5. An incident with no data counts as
                // 0, and a null incident list leaves Count null.
                var notificationsResponse = new GetAlarmHistoryResponseV3()
                {
                    Count = notificationsResponseRaw.Incidents?.Sum(x => x.IncidentData?.Count() ?? 0),
                    Incidents = notificationsResponseRaw.Incidents,
                };

                var result = new ResponseV3<GetAlarmHistoryResponseV3>(notificationsResponseRes, notificationsResponse);
                if (result.Segmentation == null)
                    result.Segmentation = new RequestResponseSegmentation();

                // Written back for the next page exactly as in GetSubscriptionV3.
                result.Segmentation.RequestState = notificationsResponseRaw.NextOffset.ToString();
                result.Segmentation.ServerState = notificationsResponseRaw.ServerState;
                FixResponseSegmentation(result.Segmentation);

                return result;

            }
            , serverEnvironment.TreatRequestLoggingConfig, m_Logger, true);
        }
    }
}
