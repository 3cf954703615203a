/*
 * Handles the notification module's remote operations and builds per-subscription alarm groups.
 * Each stream-based handler passes its streams, operation context and server environment to
 * TreatRequest with a lambda that turns a typed request into a typed response. The handlers
 * convert between the module's request contracts and the shared SCADA remote-access types, then
 * forward the call to serverEnvironment.NotificationAccessor, DomainWrapperClient or shared
 * helpers. CreateAlarmGroup works apart from the handlers: it turns one user subscription into an
 * alarm group, using m_Config message templates and AlarmGraphLastUpdate. The group's notification
 * graph sends mail, push or SMS when a point enters alarm and, optionally, when it leaves alarm.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.NotificationLibrary.Alarm.Condition;
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Base.Action;
using RALROVO.NotificationLibrary.Base.Action.Data;
using RALROVO.NotificationLibrary.Base.Condition;
using RALROVO.NotificationLibrary.Shared;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.SCADA.Modules.Notifications.Data;
using RALROVO.SCADA.Modules.Notifications.Shared;
using RALROVO.SCADA.Modules.Notifications.Shared.Data;
using RALROVO.SCADA.Modules.Notifications.Shared.RemoteData;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.Service.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using RALROVOAlmCond = RALROVO.NotificationLibrary.Alarm.Condition;
using System.Threading.Tasks;
using RALROVO.SCADA.Shared;
using System.Security.Principal;
using RALROVO.SCADA.Shared.Notifications;

using Ist = RALROVO.SCADA.Shared.RemoteAccess;
using GetAlarmHistoryRequest = RALROVO.SCADA.Modules.Notifications.Shared.RemoteData.GetAlarmHistoryRequest;
using GetAlarmHistoryResponse = RALROVO.SCADA.Modules.Notifications.Shared.RemoteData.GetAlarmHistoryResponse;
using SetRequestToChangeAlarmStateRequest = RALROVO.SCADA.Modules.Notifications.Shared.RemoteData.SetRequestToChangeAlarmStateRequest;
using UploadAlarmsToHistoryRequest = RALROVO.SCADA.Modules.Notifications.Shared.RemoteData.UploadAlarmsToHistoryRequest;



namespace RALROVO.SCADA.Modules.Notifications
{
    public partial class NotificationModule : SystemModule, SCADA.Shared.Alarms.IAlarmHistoryProvider, IDisposable
    {
        /// <summary>
        /// Returns null when the subscription has no data points. Otherwise it builds one
        /// AlarmGroup that holds an AlarmPoints context list and one AlarmGraph. The graph's boot
        /// transitions hold the enter-alarm branch and, if SendOnTermination is set, the
        /// leave-alarm branch. Both branches use the same channel selection and the same user
        /// placeholder.
        /// </summary>
        private RALROVO.NotificationLibrary.Alarm.Data.AlarmGroup CreateAlarmGroup(RALROVO.SCADA.Modules.Notifications.Shared.Data.Subscription subscription, DataPointsCollection dpsFromDataOperationCtx, NotificationModule.DpsTree dpsTree)
        {
            // Stays null unless the subscription lists at least one data point, so callers must
            // handle a null group.
            RALROVO.NotificationLibrary.Alarm.Data.AlarmGroup alarmGroup = null;

            // A null Dps list and an empty one are treated the same: no graph or group is built.
            if (subscription.Dps != null && subscription.Dps.Count > 0)
            {
                RALROVO.NotificationLibrary.Alarm.Data.AlarmPoints alarmPointsList = new RALROVO.NotificationLibrary.Alarm.Data.AlarmPoints();
                // AddRange enumerates the lazy Select straight away, so every lookup runs here.
                // The Where drops data points the context could not resolve. If none resolve, the
                // group is still built, with an empty point list.
                alarmPointsList.AlarmPointCustomLst.AddRange(subscription.Dps.Select(
                    sDp =>
                    {
                        // Looks up the subscribed point by DpId in the data-operation context. A
                        // null result means the point is unknown in that context, and the point is
                        // skipped.
                        SCADA.Shared.Data.DataPoint dataPoint = dpsFromDataOperationCtx[sDp.DpId];

                        if (dataPoint != null)
                        {
                            // The project group name is the point's path in dpsTree, and the time
                            // zone comes from the parent project's time-zone helper. The parent
                            // project must therefore be set for every resolved point.
                            return new RALROVO.NotificationLibrary.Alarm.Data.AlarmPoint
                            {
                                PointId = dataPoint.Id,
                                PointName = dataPoint.Name,
                                ProjectId = dataPoint.ParentProject.Id,
                                ProjectName = dataPoint.ParentProject.Name,
                                ProjectGroupName = dpsTree.GetPathOfDp(dataPoint),
                                ProjectTimeZoneId = dataPoint.ParentProject.TimeZoneHelper.TimeZoneId,
                            };
                        }

                        return null;
                    }).Where(ap => ap != null));

                // The graph's id and version come from the subscription, with the version turned
                // into a string. It is enabled and has no practical action-loop limit
                // (Int32.MaxValue). It is flagged as having an internal loop because each item
                // later points back to the boot transitions. Its global condition is a
                // ConditionTrue with a fixed id, so it never blocks a transition.
                RALROVO.NotificationLibrary.Alarm.Data.AlarmGraph alarmGraph = new RALROVO.NotificationLibrary.Alarm.Data.AlarmGraph(subscription.AlarmGroupGraphId, subscription.AlarmGroupGraphVersion.ToString())
                {
                    LastUpdate = AlarmGraphLastUpdate,
                    Enabled = true,
                    ActionLoopLimit = Int32.MaxValue,
                    GraphContainsInternalLoop = true,
                    GlobalCondition = new ConditionTrue(new Guid(@"20E27512-D968-42F6-B042-50397487BF77"), true)
                };

                // pointFromAlarm stays null unless SendOnTermination is set; the later null check
                // depends on that.
                RALROVO.NotificationLibrary.Shared.Data.Transition pointToAlarm = null;
                RALROVO.NotificationLibrary.Shared.Data.Transition pointFromAlarm = null;

                // All Guids in this method are literals, so every subscription and every rebuild
                // produces actions, transitions and items with the same ids.
                RALROVO.NotificationLibrary.Shared.Action.Actions pointToAlarmActionList = new RALROVO.NotificationLibrary.Shared.Action.Actions(new Guid(@"0F9AAC66-D030-49D6-90E6-CD712801B31B"));
                // Adds a mail action only when the Mail channel is subscribed. string.Format turns
                // the doubled braces into single ones, so UserId 42 gives the recipient template
                // "{DS.User@Id=#42#}". The content type is Html or PlainText, depending on the
                // config flag.
                if (subscription.Channels.Contains(SCADA.Modules.Notifications.Shared.Data.Subscription.Channel.Mail))
                {
                    pointToAlarmActionList.ActionList.Add(new ActionMail(new Guid(@"522AD2FE-F97A-415C-A7A0-F7B09C6039C1"),
                                      new ActionMailData
                                      {
                                          AddrToTemplate = string.Format(@"{{DS.User@Id=#{0}#}}", subscription.UserId),
                                          MessageTemplate = this.m_Config.SubscriptionMessageTemplate,
                                          MessageType = (this.m_Config.SubscriptionIsMessageTemplateHtml ? MailContentType.Html : MailContentType.PlainText),
                                          SubjectTemplate = this.m_Config.SubscriptionMessageSubject,
                                          Validity = this.m_Config.SubscriptionMessageValidity
                                      }));
                }
                // The push action uses the same user placeholder as its target, with the
                // push-specific message and title templates and the shared validity.
                if (subscription.Channels.Contains(SCADA.Modules.Notifications.Shared.Data.Subscription.Channel.Push))
                {
                    pointToAlarmActionList.ActionList.Add(new ActionPush(new Guid(@"2AA323FF-71C8-4FDD-ABC0-D2840CC6CF21"),
                                      new ActionPushData
                                      {
                                          ToTemplate = string.Format(@"{{DS.User@Id=#{0}#}}", subscription.UserId),
                                          MessageTemplate = this.m_Config.SubscriptionPushMessageTemplate,
                                          TitleTemplate = this.m_Config.SubscriptionPushMessageSubject,
                                          Validity = this.m_Config.SubscriptionMessageValidity
                                    }));
                }
                // The SMS action puts the user placeholder in the phone-number template and has no
                // subject. If no channel is subscribed, the action list stays empty, but the
                // transition is still created.
                if (subscription.Channels.Contains(SCADA.Modules.Notifications.Shared.Data.Subscription.Channel.Sms))
                {
                    pointToAlarmActionList.ActionList.Add(new ActionSms(new Guid(@"80D66FEA-78CC-4CEF-95B7-19FF6C8A856F"),
                                      new ActionSmsData
                                      {
                                          PhoneNumberTemplate = string.Format(@"{{DS.User@Id=#{0}#}}", subscription.UserId),
                                          MessageTemplate = this.m_Config.SubscriptionSmsMessageTemplate,
                                          Validity = this.m_Config.SubscriptionMessageValidity
                                      }));
                }

                // The enter-alarm transition uses an AlarmPointChangeToAlarmCondition filtered by
                // an (Active, Acknowledged) state mask. Its target is a Middle graph item that
                // carries the enter-alarm action list.
                pointToAlarm = new RALROVO.NotificationLibrary.Shared.Data.Transition(new Guid(@"BE89CA52-3D67-4543-B415-066FF3C866BC"),
                    new RALROVOAlmCond.AlarmPointChangeToAlarmCondition(new Guid(@"0EF4A3A2-C010-4D02-80EC-0449DBD0FAB8"), false,
                        new RALROVO.NotificationLibrary.Alarm.Data.AlarmStateTransitionFilter(null,
                            new RALROVO.NotificationLibrary.Alarm.Data.AlarmStateFilterMask(RALROVO.NotificationLibrary.Alarm.Data.AlarmState.Active, RALROVO.NotificationLibrary.Alarm.Data.AlarmState.Acknowledged)), true),
                    new RALROVO.NotificationLibrary.Shared.Data.GraphItem(new Guid(@"90F66ADE-0870-4CA4-AB80-BD4DB04457A6"), RALROVO.NotificationLibrary.Shared.Data.GraphItemType.Middle)
                    {
                        Action = pointToAlarmActionList 
                    });

                // Registered as a boot transition, so it is one of the graph's starting
                // transitions.
                alarmGraph.BootTransitions.Add(pointToAlarm);

                // With SendOnTermination, a second branch is built the same way for the change out
                // of alarm. It uses its own fixed Guids but the same templates and channel checks.
                if (subscription.SendOnTermination)
                {
                    RALROVO.NotificationLibrary.Shared.Action.Actions pointFromAlarmActionList = new RALROVO.NotificationLibrary.Shared.Action.Actions(new Guid(@"E05B6381-028E-40B5-820C-13FB4FFE770E"));
                    if (subscription.Channels.Contains(SCADA.Modules.Notifications.Shared.Data.Subscription.Channel.Mail))
                    {
                        pointFromAlarmActionList.ActionList.Add(new ActionMail(new Guid(@"13F08A5E-0A1E-4923-9D72-8ED3C41FF143"),
                                          new ActionMailData
                                          {
                                              AddrToTemplate = string.Format(@"{{DS.User@Id=#{0}#}}", subscription.UserId),
                                              MessageTemplate = this.m_Config.SubscriptionMessageTemplate,
                                              MessageType = (this.m_Config.SubscriptionIsMessageTemplateHtml ? MailContentType.Html : MailContentType.PlainText),
                                              SubjectTemplate = this.m_Config.SubscriptionMessageSubject,
                                              Validity = this.m_Config.SubscriptionMessageValidity
                                          }));
                    }
                    if (subscription.Channels.Contains(SCADA.Modules.Notifications.Shared.Data.Subscription.Channel.Push))
                    {
                        pointFromAlarmActionList.ActionList.Add(new ActionPush(new Guid(@"6F86FEB0-82F4-4CB5-9029-B0697000C378"),
                                          new ActionPushData
                                          {
                                              ToTemplate = string.Format(@"{{DS.User@Id=#{0}#}}", subscription.UserId),
                                              MessageTemplate = this.m_Config.SubscriptionPushMessageTemplate,
                                              TitleTemplate = this.m_Config.SubscriptionPushMessageSubject,
                                              Validity = this.m_Config.SubscriptionMessageValidity
                                          }));
                    }
                    if (subscription.Channels.Contains(SCADA.Modules.Notifications.Shared.Data.Subscription.Channel.Sms))
                    {
                        pointFromAlarmActionList.ActionList.Add(new ActionSms(new Guid(@"0CD26BF2-D6D3-42B1-9D66-F850EF588447"),
                                          new ActionSmsData
                                          {
                                              PhoneNumberTemplate = string.Format(@"{{DS.User@Id=#{0}#}}", subscription.UserId),
                                              MessageTemplate = this.m_Config.SubscriptionSmsMessageTemplate,
                                              Validity = this.m_Config.SubscriptionMessageValidity
                                          }));
                    }

                    // Uses AlarmPointChangeFromAlarmCondition with the same (Active, Acknowledged)
                    // mask, so entry and exit are judged on the same state pair.
                    pointFromAlarm = new RALROVO.NotificationLibrary.Shared.Data.Transition(new Guid(@"8842CAFC-7673-49FD-AD89-12C8965BD733"),
                        new RALROVOAlmCond.AlarmPointChangeFromAlarmCondition(new Guid(@"993A7DA2-601E-4C8E-AFFD-F4355E4B5C49"),
                            new RALROVO.NotificationLibrary.Alarm.Data.AlarmStateTransitionFilter(null,
                                new RALROVO.NotificationLibrary.Alarm.Data.AlarmStateFilterMask(RALROVO.NotificationLibrary.Alarm.Data.AlarmState.Active, RALROVO.NotificationLibrary.Alarm.Data.AlarmState.Acknowledged)), true),
                        new RALROVO.NotificationLibrary.Shared.Data.GraphItem(new Guid(@"4BE7238A-B343-4403-84CB-041B7163A7E9"), RALROVO.NotificationLibrary.Shared.Data.GraphItemType.Middle)
                        {
                            Action = pointFromAlarmActionList,
                        });

                    // Must be added before the loop-back step below, or the leave-alarm transition
                    // would be missing from the items' follow-up transitions.
                    alarmGraph.BootTransitions.Add(pointFromAlarm);
                }

                // Copies the current boot transitions into the item's own transitions. After an
                // action runs, the graph waits for the next entry, or exit, again. This loop is
                // why GraphContainsInternalLoop is set.
                pointToAlarm.Item.Transitions.AddRange(alarmGraph.BootTransitions);
                // The leave-alarm item exists only when SendOnTermination built it, hence the null
                // guard.
                if (pointFromAlarm != null) { pointFromAlarm.Item.Transitions.AddRange(alarmGraph.BootTransitions); }

                // The group takes its id and version from the subscription. Its name has the form
                // "SubscriptionAlarmGroup:p={ProjectId};u={UserFullName}", for example
                // "SubscriptionAlarmGroup:p=<project guid>;u=Jane Doe". The ContextData and
                // NotificationGraphs initializers add to the existing collections rather than
                // replacing them.
                alarmGroup = new RALROVO.NotificationLibrary.Alarm.Data.AlarmGroup(subscription.AlarmGroupId, subscription.AlarmGroupVersion.ToString(), 
                    string.Format("SubscriptionAlarmGroup:p={0};u={1}", subscription.ProjectId, subscription.UserFullName), AlarmGroupType.Simple)
                {
                    LastUpdate = subscription.LastUpdate,
                    ContextData = 
                    {
                        alarmPointsList
                    },
                    NotificationGraphs =
                    {
                        alarmGraph
                    },
                    ClientId = "Scada",
                    Enabled = true
                };
            }

            // Null here means the subscription had no data points.
            return (alarmGroup);
        }

        /// <summary>
        /// Reads changed alarms through NotificationAccessor.GetChangedAlarms and regroups them by
        /// project. Each project item carries its data version and its alarms, in the module's own
        /// contract types.
        /// </summary>
        private async Task<RALROVO.Core.Access.Client.ServerCredentials> GetAlarms(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            return
                await TreatRequest<GetNotificationsAlarmsRequest, GetNotificationsAlarmsResponse>(requestStream, responseStream, context, serverEnvironment,
                    async (req, woc) =>
                {
                    // Copies the paging and filter fields (Count, From, Offset, PendingOnly,
                    // ProjectIds) into the shared request, with ServerCredentials.Empty as its
                    // credentials.
                    var alarmsRequest = new RALROVO.SCADA.Shared.RemoteAccess.GetAlarmsRequest
                    {
                        Count = req.Count,
                        Credentials = RALROVO.Core.Access.Client.ServerCredentials.Empty,
                        From = req.From,
                        Offset = req.Offset,
                        PendingOnly = req.PendingOnly,
                        ProjectIds = req.ProjectIds
                    };

                    // Both dictionaries are keyed by project id. The data version kept for a
                    // project is the one that came with that project's first alarm item; later
                    // versions for the same project are ignored.
                    Dictionary<Guid, string> projectDataVersions = new Dictionary<Guid, string>();
                    Dictionary<Guid, List<CurrentAlarmItem>> projectAlarms = new Dictionary<Guid, List<CurrentAlarmItem>>();
                    // The callback runs once per alarm item. The dictionaries are read right after
                    // this call returns, so the grouping relies on the callbacks having run by
                    // then.
                    var alarms = serverEnvironment.NotificationAccessor.GetChangedAlarms(alarmsRequest, (currentAlarmItem, projDataVersion) =>
                    {
                        // The first item of a project creates both entries. For example, items for
                        // P1, P2, P1 give two projects: P1 with two alarms and the version from
                        // its first item, and P2 with one alarm.
                        if (!projectDataVersions.ContainsKey(currentAlarmItem.ProjectId))
                        {
                            projectDataVersions.Add(currentAlarmItem.ProjectId, projDataVersion);
                            projectAlarms.Add(currentAlarmItem.ProjectId, new List<CurrentAlarmItem>());
                        }

                        projectAlarms[currentAlarmItem.ProjectId].Add(currentAlarmItem);
                    });

                    // NextOffset and ServerTime are passed through so the client can ask for the
                    // next page from where this one ended.
                    var response = new GetNotificationsAlarmsResponse { NextOffset = alarms.NextOffset, ServerTime = alarms.ServerTime };

                    // One project item is built per dictionary entry, so the order of projects
                    // follows the dictionary's enumeration order.
                    foreach(var pda in projectDataVersions)
                    {
                        CurrentNotificationsAlarmProjectItem alarmsDps = new CurrentNotificationsAlarmProjectItem 
                        { 
                            ProjectId = pda.Key, 
                            ProjectDataVersion = pda.Value, 
                            Alarms = projectAlarms[pda.Key].Select(ia =>
                            {
                                // Copies each alarm field by field. Each user reference becomes an
                                // ItemIdentifier only when it is set, and stays null otherwise.
                                // The source's NormalTimeStamp is exposed as
                                // ReturnToNormalTimeStamp.
                                return new CurrentNotificationsAlarmDpItem
                                {
                                    DpId = ia.DpId,
                                    DpName = ia.DpName,
                                    AlarmLogId = ia.AlarmLogId,
                                    IsInhibitionActive = ia.IsInhibitionActive,
                                    TimeZone = ia.TimeZone,
                                    Message = ia.Message,
                                    Priority = ia.Priority,
                                    DpChangeTimeStamp = ia.DpChangeTimeStamp,
                                    DpChangeValue = ia.DpChangeValue,
                                    AlarmState = ia.AlarmState,
                                    CauseTimeStamp = ia.CauseTimeStamp,
                                    CauseValue = ia.CauseValue,
                                    AlarmTimeStamp = ia.AlarmTimeStamp,
                                    AckTimeStamp = ia.AckTimeStamp,
                                    AckUser = ia.AckUser == null ? null : new ItemIdentifier { Id = ia.AckUser.Id, Name = ia.AckUser.Name },
                                    MaskTimeStamp = ia.MaskTimeStamp,
                                    MaskUser = ia.MaskUser == null ? null : new ItemIdentifier { Id = ia.MaskUser.Id, Name = ia.MaskUser.Name },
                                    UnmaskTimeStamp = ia.UnmaskTimeStamp,
                                    UnmaskUser = ia.UnmaskUser == null ? null : new ItemIdentifier { Id = ia.UnmaskUser.Id, Name = ia.UnmaskUser.Name },
                                    BlockTimeStamp = ia.BlockTimeStamp,
                                    UnblockTimeStamp = ia.UnblockTimeStamp,
                                    ShelveTimeStamp = ia.ShelveTimeStamp,
                                    ShelveUser = ia.ShelveUser == null ? null : new ItemIdentifier { Id = ia.ShelveUser.Id, Name = ia.ShelveUser.Name },
                                    UnshelveTimeStamp = ia.UnshelveTimeStamp,
                                    UnshelveUser = ia.UnshelveUser == null ? null : new ItemIdentifier { Id = ia.UnshelveUser.Id, Name = ia.UnshelveUser.Name },
                                    BlockUser = ia.BlockUser == null ? null : new ItemIdentifier { Id = ia.BlockUser.Id, Name = ia.BlockUser.Name },
                                    UnblockUser = ia.UnblockUser == null ? null : new ItemIdentifier { Id = ia.UnblockUser.Id, Name = ia.UnblockUser.Name },
                                    ReturnToNormalTimeStamp = ia.NormalTimeStamp,
                                    AlarmInstructions = ia.AlarmInstructions,
                                };
                            }).ToList()
                        };

                        response.Projects.Add(alarmsDps);
                    }

                    // The response is already complete; Task.FromResult only wraps it to fit the
                    // async lambda.
                    return await Task.FromResult(response);
                });
        }

        /// <summary>
        /// Asks NotificationAccessor to change one data point's alarm state for the calling
        /// principal. It traces who asked, then returns the accessor's boolean outcome as Result.
        /// </summary>
        private async Task<RALROVO.Core.Access.Client.ServerCredentials> SetRequestToChangeAlarmState(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            return 
                await TreatRequest<SetRequestToChangeAlarmStateRequest, SetRequestToChangeAlarmStateResponse>(requestStream, responseStream, context, serverEnvironment, async (req, woc) =>
                {
                    // Resolves the caller's connection state from the request credentials. That
                    // state is used both for the forwarded credentials and for the identity in the
                    // trace.
                    RALROVO.SCADA.Shared.RemoteAccess.ScadaConnectedPrincipalState scadaConnectionPrincipal = await serverEnvironment.GetConnectedPrincipalStateAsync(req.Credentials);

                    // The forwarded request takes its credentials from the resolved principal
                    // state, not from req.Credentials; project, data point, queue state and text
                    // are copied as given.
                    RALROVO.SCADA.Shared.RemoteAccess.SetRequestToChangeAlarmStateRequest request = new RALROVO.SCADA.Shared.RemoteAccess.SetRequestToChangeAlarmStateRequest
                    {
                        Credentials = (scadaConnectionPrincipal as RALROVO.SCADA.Shared.RemoteAccess.ScadaConnectedPrincipalState).ConvertToClientCredentialsForRequest(),
                        ProjectId = req.ProjectId,
                        DpId = req.DpId,
                        QueueState = req.QueueState,
                        Text = req.Text,
                    };

                    // Type patterns choose the trace message: users are logged by identity name,
                    // and subscription devices also by device name. Any other identity is logged
                    // as unauthenticated. All three cases only trace, and none of them stops the
                    // request.
                    switch (scadaConnectionPrincipal.Principal.Identity)
                    {
                        case GaldeTia.Data.Domain.Definition.Entities.IUser _:
                            RALROVO.SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("User {0} asked to change alarm for dp '{1}'", scadaConnectionPrincipal.Principal.Identity.Name, req.DpId));
                            break;
                        case GaldeTia.Data.Domain.Definition.Entities.ISubscriptionDevice _:
                            GaldeTia.Data.Domain.Definition.Entities.ISubscriptionDevice device = scadaConnectionPrincipal.Principal.Identity as GaldeTia.Data.Domain.Definition.Entities.ISubscriptionDevice;
                            RALROVO.SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("Device {0} (device name '{1}') asked to change alarm for dp '{2}'", scadaConnectionPrincipal.Principal.Identity.Name, device.Name, req.DpId));
                            break;
                        default:
                            RALROVO.SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("Unauthentified request to change alarm for dp '{0}'", req.DpId));
                            break;
                    }

                    // The accessor's boolean result becomes the response's Result unchanged.
                    bool alarmState = await serverEnvironment.NotificationAccessor.SetAlarmStateAsync(request);

                    return (new SetRequestToChangeAlarmStateResponse() { Result = alarmState });
                });
        }

        /// <summary>
        /// Resolves the caller's principal and loads the cached data-point tree for it. The
        /// response is then filled with the resolved project paths of the alarm points.
        /// </summary>
        private async Task<RALROVO.Core.Access.Client.ServerCredentials> GetResolveProjectPathsToAlarmDps(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {

            return 
                await TreatRequest<ResolveProjectPathsToAlarmDpsRequest, ResolveProjectPathsToAlarmDpsResponse>(requestStream, responseStream, context, serverEnvironment, async (req, woc) =>
                {
                    var ctxIstScadaConn = await serverEnvironment.GetConnectedPrincipalStateAsync(req.Credentials) as Ist.ScadaConnectedPrincipalState;

                    NotificationModule.DpsTree.DpsTreeCacheItem cachedDps = await NotificationModule.DpsTree.GetDps1TreeAsync(serverEnvironment, ctxIstScadaConn);
                    // A missing cache item, or one without a data-point collection, ends the
                    // request with an ApplicationException that reaches TreatRequest.
                    if (cachedDps == null || cachedDps.DpsFromDataOperationCtx == null) { throw new ApplicationException(@"Dps tree not found"); }

                    var response = new ResolveProjectPathsToAlarmDpsResponse();

                    if (cachedDps?.DpsFromDataOperationCtx != null)
                    {
                        // Fills the response in place, using both the cached data-point collection
                        // and its data context.
                        NotificationModule.DpsTree.GetDpsResolvedPathOfAlarmPoints(response, cachedDps.DpsFromDataOperationCtx, cachedDps.DataCtx);
                    }

                    return (response);
                }
                );
        }

        /// <summary>
        /// Reads a subscription by handing the request to the GetSubscription overload that takes
        /// the request and the environment.
        /// </summary>
        private async Task<RALROVO.Core.Access.Client.ServerCredentials> GetSubscription(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            return 
                await TreatRequest<GetSubscriptionRequest, GetSubscriptionResponse>(requestStream, responseStream, context, serverEnvironment, async (req, oc) =>
                {
                    return (await GetSubscription(req, serverEnvironment));
                });
        }

        /// <summary>
        /// Stores a subscription through SetSubscription_InternalShared, which also receives the
        /// operation context.
        /// </summary>
        private async Task<RALROVO.Core.Access.Client.ServerCredentials> SetSubscription(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            return
                await TreatRequest<SetSubscriptionRequest, SetSubscriptionResponse>(requestStream, responseStream, context, serverEnvironment, async (req, oc) =>
                {
                    return (await SetSubscription_InternalShared(req, oc, serverEnvironment));
                });
        }

        /// <summary>
        /// Returns alarm history through GetAlarmHistory_InternalShared, passing the operation
        /// context along.
        /// </summary>
        private async Task<RALROVO.Core.Access.Client.ServerCredentials> GetAlarmHistory(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            return 
                await TreatRequest<GetAlarmHistoryRequest, GetAlarmHistoryResponse>(requestStream, responseStream, context, serverEnvironment, async (req, oc) =>
                {
                    return (await GetAlarmHistory_InternalShared(req, oc, serverEnvironment));
                });
        }

        /// <summary>
        /// Uploads alarms into the alarm history. It maps each uploaded alarm back to a shared
        /// CurrentAlarmItem, reversing the mapping in GetAlarms, and sends the batch to
        /// NotificationAccessor.UploadAlarms.
        /// </summary>
        private async Task<RALROVO.Core.Access.Client.ServerCredentials> SetAlarmsToHistory(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            return await TreatRequest<UploadAlarmsToHistoryRequest, UploadAlarmsToHistoryResponse>(requestStream, responseStream, context, serverEnvironment, async (req, woc) =>
                {
                    // Credentials are passed through unchanged. req.Alarms must not be null,
                    // because Select on null throws ArgumentNullException.
                    var reqScadaAlarmHistory = new SCADA.Shared.RemoteAccess.UploadAlarmsToHistoryRequest
                    {
                        Credentials = req.Credentials,
                        Alarms = req.Alarms.Select(a => new SCADA.Shared.Alarms.CurrentAlarmItem()
                        {
                            AlarmLogId = new LogId(a.AlarmLogId.Source, a.AlarmLogId.Id),
                            DpId = a.DpId,
                            Message = a.Message,
                            Priority = a.Priority,
                            DpChangeTimeStamp = a.DpChangeTimeStamp,
                            DpChangeValue = a.DpChangeValue,
                            AlarmState = a.AlarmState,
                            CauseTimeStamp = a.CauseTimeStamp,
                            CauseValue = a.CauseValue,
                            AlarmTimeStamp = a.AlarmTimeStamp,
                            AckTimeStamp = a.AckTimeStamp,
                            AckUser = a.AckUser == null ? null : SCADA.Shared.RemoteAccess.ItemIdentifier.BuildItemIdentifierMsg(a.AckUser.Id, a.AckUser.Name),
                            MaskTimeStamp = a.MaskTimeStamp,
                            MaskUser = a.MaskUser == null ? null : SCADA.Shared.RemoteAccess.ItemIdentifier.BuildItemIdentifierMsg(a.MaskUser.Id, a.MaskUser.Name),
                            UnmaskTimeStamp = a.UnmaskTimeStamp,
                            UnmaskUser = a.UnmaskUser == null ? null : SCADA.Shared.RemoteAccess.ItemIdentifier.BuildItemIdentifierMsg(a.UnmaskUser.Id, a.UnmaskUser.Name),
                            BlockTimeStamp = a.BlockTimeStamp,
                            UnblockTimeStamp = a.UnblockTimeStamp,
                            ShelveTimeStamp = a.ShelveTimeStamp,
                            ShelveUser = a.ShelveUser == null ? null : SCADA.Shared.RemoteAccess.ItemIdentifier.BuildItemIdentifierMsg(a.ShelveUser.Id, a.ShelveUser.Name),
                            UnshelveTimeStamp = a.UnshelveTimeStamp,
                            UnshelveUser = a.UnshelveUser == null ? null : SCADA.Shared.RemoteAccess.ItemIdentifier.BuildItemIdentifierMsg(a.UnshelveUser.Id, a.UnshelveUser.Name),
                            BlockUser = a.BlockUser == null ? null : SCADA.Shared.RemoteAccess.ItemIdentifier.BuildItemIdentifierMsg(a.BlockUser.Id, a.BlockUser.Name),
                            UnblockUser = a.UnblockUser == null ? null : SCADA.Shared.RemoteAccess.ItemIdentifier.BuildItemIdentifierMsg(a.UnblockUser.Id, a.UnblockUser.Name),
                            NormalTimeStamp = a.ReturnToNormalTimeStamp,
                            AlarmInstructions = a.AlarmInstructions
                        }).ToList()
                    };

                    var result = await serverEnvironment.NotificationAccessor.UploadAlarms(reqScadaAlarmHistory);

                    return (new UploadAlarmsToHistoryResponse());
                });
        }

        /// <summary>
        /// Registers or updates a device for the caller through DomainWrapperClient.Ds2SetDevice. A
        /// null reply or a non-OK result code becomes an exception, and CHANGE_AFTER_1ST_LOGIN
        /// counts as success.
        /// </summary>
        private async Task<RALROVO.Core.Access.Client.ServerCredentials> SetDevice(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            return 
                await TreatRequest<SetDeviceRequest, SetDeviceResponse>(requestStream, responseStream, context, serverEnvironment, async (req, woc) =>
                {
                    // The principal state is used here only for its identity name in the trace and
                    // error messages.
                    RALROVO.SCADA.Shared.RemoteAccess.ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(req.Credentials);

                    // The request credentials are converted for the domain client and sent with
                    // the device id, platform and device name.
                    var ds2Response = await serverEnvironment.DomainWrapperClient.Ds2SetDevice(serverEnvironment.ConvertCredentials(req.Credentials), req.DeviceId, req.Platform, req.DeviceName);

                    SetDeviceResponse response = new SetDeviceResponse();

                    // A null reply or a null Result makes the request fail with a message naming
                    // the identity and device id.
                    if (ds2Response == null || ds2Response.Result == null)
                    {
                        Exception ex = new Exception(string.Format(@"SetDevice: Internal error: domain wrapper client return NULL result for request {0}/{1}", principalState.Principal.Identity.Name, req.DeviceId));
                        throw ex;
                    }
                    else
                    {
                        // A pending first-login password change is traced as a warning but still
                        // returns an empty success response.
                        if (ds2Response.Result.Code == (int)RALROVO.Domain2.Shared.Exception.DomainExceptionType.CHANGE_AFTER_1ST_LOGIN)
                        {
                            RALROVO.SCADA.Shared.ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, string.Format(@"SetDevice: Use has to change his password: {0}", principalState.Principal.Identity.Name));
                        }
                        else if (ds2Response.Result.Code != (int)RALROVO.Domain2.Shared.Exception.DomainExceptionType.OK)
                        {
                            // Any other non-OK code fails the request, with the Result object
                            // formatted into the message.
                            Exception ex = new Exception(string.Format(@"SetDevice: Domain wrapper client return error code: {0}", ds2Response.Result));
                            throw ex;
                        }
                    }

                    return (response);
                });
        }
    }
}
