/*
 * Gives typed access to an alarm server's REST endpoints and to an optional local store. Each Api_
 * method posts its GlobalRequest to a fixed relative path through the IClientAccess built in the
 * constructor and returns the server's GlobalResponse. Store_ methods read from the injected
 * IAlarmServer2Store and wrap the result as an OK response. StoreWithApi_ methods write to the
 * store first and then send the matching changed or removed notice to the server. Every
 * store-based method runs through DoItWithStore, which answers with an error response instead of
 * calling the store when none was supplied. Disposing the client disposes the HTTP access object
 * it owns.
 */
using RALROVO.AlarmServer2.Shared.Api;
using RALROVO.AlarmServer2.Shared.Data;
using RALROVO.AlarmServer2.Shared.RemoteData;
using RALROVO.Core.Rest.ClientAccess;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Shared.Prototype;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.AlarmServer2.ServerAccess
{
    public class AlarmServer2Client : IDisposable, IAlarmServer2Client
    {
        /// <summary>
        /// Created in the constructor and owned by this instance; Dispose(bool) disposes it, so it
        /// must not be shared with other owners.
        /// </summary>
        private IClientAccess m_ClientAccess;
        /// <summary>
        /// May be null, since the constructor does not check it; DoItWithStore guards every use.
        /// </summary>
        private IAlarmServer2Store m_AlarmServer2Store;

        /// <summary>
        /// The base URI is normalised by the HTTP client to end with one slash, so relative paths
        /// such as "api/ping" are appended below it; the default timeout of 30000 ms is 30 seconds
        /// per request.
        /// </summary>
        public AlarmServer2Client(Uri baseUri, IAlarmServer2Store alarmServer2Store, 
            bool throwExceptionIfServerDoesNotListen = true, int timeoutInMiliseconds = 30000)
        {
            m_AlarmServer2Store = alarmServer2Store;
            m_ClientAccess = new AlarmServer2HttpClientNewtonsoft(baseUri, timeoutInMiliseconds);
        }

        public async Task<GlobalResponse<AlarmGroupGetResponse>> Api_AlarmGroupGet(GlobalRequest<AlarmGroupGetRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<AlarmGroupGetResponse, AlarmGroupGetRequest>(request, "api/alarmGroup/get");
        }
        public async Task<GlobalResponse<AlarmGroupGetActualStateResponse>> Api_AlarmGroupGetActualState(GlobalRequest<AlarmGroupGetActualStateRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<AlarmGroupGetActualStateResponse, AlarmGroupGetActualStateRequest>(request, "api/alarmGroup/getActualState");
        }
        public async Task<GlobalResponse<AlarmGroupSetResponse>> Api_AlarmGroupSet(GlobalRequest<AlarmGroupSetRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<AlarmGroupSetResponse, AlarmGroupSetRequest>(request, "api/alarmGroup/set");
        }
        public async Task<GlobalResponse<AlarmGroupGraphSetResponse>> Api_AlarmGroupGraphSet(GlobalRequest<AlarmGroupGraphSetRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<AlarmGroupGraphSetResponse, AlarmGroupGraphSetRequest>(request, "api/alarmGroup/alarmGraph/set");
        }
        public async Task<GlobalResponse<AlarmGroupRemoveResponse>> Api_AlarmGroupRemove(GlobalRequest<AlarmGroupRemoveRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<AlarmGroupRemoveResponse, AlarmGroupRemoveRequest>(request, "api/alarmGroup/remove");
        }
        public async Task<GlobalResponse<AlarmGroupGraphRemoveResponse>> Api_AlarmGroupGraphRemove(GlobalRequest<AlarmGroupGraphRemoveRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<AlarmGroupGraphRemoveResponse, AlarmGroupGraphRemoveRequest>(request, "api/alarmGroup/alarmGraph/remove");
        }
        public async Task<GlobalResponse<PrototypeGraphGetResponse>> Api_PrototypeGraphGet(GlobalRequest<PrototypeGraphGetRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<PrototypeGraphGetResponse, PrototypeGraphGetRequest>(request, "api/prototype/graph/get");
        }
        public async Task<GlobalResponse<PrototypeGraphSetResponse>> Api_PrototypeGraphSet(GlobalRequest<PrototypeGraphSetRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<PrototypeGraphSetResponse, PrototypeGraphSetRequest>(request, "api/prototype/graph/set");
        }
        public async Task<GlobalResponse<PrototypeActionsGetResponse>> Api_PrototypeActionsGet(GlobalRequest<PrototypeActionsGetRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<PrototypeActionsGetResponse, PrototypeActionsGetRequest>(request, "api/prototype/actions/get");
        }
        public async Task<GlobalResponse<PrototypeActionsSetResponse>> Api_PrototypeActionsSet(GlobalRequest<PrototypeActionsSetRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<PrototypeActionsSetResponse, PrototypeActionsSetRequest>(request, "api/prototype/actions/set");
        }

        /// <summary>
        /// Notice that a group was stored or changed; StoreWithApi_InsertOrUpdateGroup sends it
        /// after the store write.
        /// </summary>
        public async Task<GlobalResponse<AlarmGroupChangedResponse>> Api_AlarmGroupChanged(GlobalRequest<AlarmGroupChangedRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<AlarmGroupChangedResponse, AlarmGroupChangedRequest>(request, "api/alarmGroup/changed");
        }
        /// <summary>
        /// Notice that a group was deleted; StoreWithApi_DeleteGroup sends it after the store
        /// delete.
        /// </summary>
        public async Task<GlobalResponse<AlarmGroupRemovedResponse>> Api_AlarmGroupRemoved(GlobalRequest<AlarmGroupRemovedRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<AlarmGroupRemovedResponse, AlarmGroupRemovedRequest>(request, "api/alarmGroup/removed");
        }
        public async Task<GlobalResponse<PrototypeRemoveResponse>> Api_PrototypeRemove(GlobalRequest<PrototypeRemoveRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<PrototypeRemoveResponse, PrototypeRemoveRequest>(request, "api/prototype/remove");
        }
        /// <summary>
        /// Shared by graph and actions prototypes; the PrototypeType field of the request tells the
        /// two kinds apart.
        /// </summary>
        public async Task<GlobalResponse<PrototypeChangedResponse>> Api_PrototypeChanged(GlobalRequest<PrototypeChangedRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<PrototypeChangedResponse, PrototypeChangedRequest>(request, "api/prototype/changed");
        }

        /// <summary>
        /// Sent by StoreWithApi_DeletePrototype after the store delete, carrying the
        /// caller-supplied prototype type.
        /// </summary>
        public async Task<GlobalResponse<PrototypeRemovedResponse>> Api_PrototypeRemoved(GlobalRequest<PrototypeRemovedRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<PrototypeRemovedResponse, PrototypeRemovedRequest>(request, "api/prototype/removed");
        }

        public async Task<GlobalResponse<MessageTemplateGetResponse>> Api_GetMessageTemplates(GlobalRequest<MessageTemplateGetRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<MessageTemplateGetResponse, MessageTemplateGetRequest>(request, "api/messageTemplate/get");
        }

        public async Task<GlobalResponse<MessageTemplateSetResponse>> Api_SetMessageTemplates(
            GlobalRequest<MessageTemplateSetRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<MessageTemplateSetResponse, MessageTemplateSetRequest>(request, "api/messageTemplate/set");
        }

        public async Task<GlobalResponse<MessageTemplateRemoveResponse>> Api_RemoveMessageTemplates(
            GlobalRequest<MessageTemplateRemoveRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<MessageTemplateRemoveResponse, MessageTemplateRemoveRequest>(request, "api/messageTemplate/remove");
        }
        /// <summary>
        /// Preview uses the "messagePreview" path, not the "messageTemplate" paths of the three
        /// methods above.
        /// </summary>
        public async Task<GlobalResponse<MessagePreviewResponse>> Api_MessagePreview(
            GlobalRequest<MessagePreviewRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<MessagePreviewResponse, MessagePreviewRequest>(request, "api/messagePreview/get");
        }
        public async Task<GlobalResponse<GetAlarmHistoryResponse>> Api_GetAlarmHistory(GlobalRequest<GetAlarmHistoryRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<GetAlarmHistoryResponse, GetAlarmHistoryRequest>(request, "api/alarmHistory/get");
        }


        public async Task<GlobalResponse<PingResponse>> Api_Ping(GlobalRequest<PingRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<PingResponse, PingRequest>(request, "api/ping");
        }


        public async Task<GlobalResponse<PublicConfigResponse>> Api_GetPublicConfig(GlobalRequest<PublicConfigRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<PublicConfigResponse, PublicConfigRequest>(request, "api/publicConfiguration/get");
        }

        public async Task<GlobalResponse<CheckMessageValidityResponse>> Api_CheckMessageValidity(GlobalRequest<CheckMessageValidityRequest> request)
        {
            return await m_ClientAccess.ExecuteRequestAsync<CheckMessageValidityResponse, CheckMessageValidityRequest>(request, "api/checkMessageValidity");
        }

        /// <summary>
        /// There is no finalizer, so resources are released only when Dispose is called; a second
        /// call disposes the HTTP access object again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_ClientAccess.Dispose();
            }
        }

        /// <summary>
        /// The nullable filters are passed to the store unchanged, so the store decides what a null
        /// filter means; exceptions from the store are not caught and reach the caller.
        /// </summary>
        public async Task<GlobalResponse<IEnumerable<AlarmGroup>>> Store_GetAlarmGroups(Guid? groupId, Guid? graphId, Guid? projectId, 
            Guid? graphPrototypeId, DateTime? lastChangeFrom, bool? enabled, string clientId)
        {
             
            return await DoItWithStore(async () => GlobalResultPredefined.OkWithData(await m_AlarmServer2Store.GetAlarmGroups(groupId, graphId, projectId, graphPrototypeId, lastChangeFrom, enabled, clientId)));
        }


        /// <summary>
        /// The notice carries only the group Id and the DoItImmediately flag, not the group data,
        /// so the store write is awaited first; if it throws, no notice is sent. processGraphs goes
        /// only to the store.
        /// </summary>
        public async Task<GlobalResponse<AlarmGroupChangedResponse>> StoreWithApi_InsertOrUpdateGroup(AlarmGroup alarmGroup, bool processGraphs, bool doItImmediately)
        {
             
            return await DoItWithStore(async () => { 
                await m_AlarmServer2Store.InsertOrUpdateGroup(alarmGroup, processGraphs);
                // The notice is sent with a default CommonRequest; its response becomes this
                // method's result.
                return await Api_AlarmGroupChanged(new GlobalRequest<AlarmGroupChangedRequest>(new CommonRequest(), new AlarmGroupChangedRequest { AlarmGroupId = alarmGroup.Id, DoItImmediately = doItImmediately }));
            });
        }
         
        /// <summary>
        /// Same order as insert: the delete is awaited first, and a failing delete sends no removed
        /// notice.
        /// </summary>
        public async Task<GlobalResponse<AlarmGroupRemovedResponse>> StoreWithApi_DeleteGroup(Guid groupId)
        {
             
            return await DoItWithStore(async () =>
            {
                await m_AlarmServer2Store.DeleteGroup(groupId);
                return await Api_AlarmGroupRemoved(new GlobalRequest<AlarmGroupRemovedRequest>(new CommonRequest(), new AlarmGroupRemovedRequest { AlarmGroupId = groupId }));
            });
        }

        /// <summary>
        /// Store call reading graph prototypes, filtered by optional id and change time; the result
        /// is wrapped as an OK response.
        /// </summary>
        public async Task<GlobalResponse<IEnumerable<PrototypeGraph>>> Store_GetGraphPrototypes(Guid? prototypeId, DateTime? lastChangeFrom)
        {
             
            return await DoItWithStore(async () => GlobalResultPredefined.OkWithData(await m_AlarmServer2Store.GetPrototypwelriRen(prototypeId, lastChangeFrom)));
        }
        /// <summary>
        /// Same as the graph variant but reads actions prototypes.
        /// </summary>
        public async Task<GlobalResponse<IEnumerable<PrototypeActions>>> Store_GetActionsPrototypes(Guid? prototypeId, DateTime? lastChangeFrom)
        {
             
            return await DoItWithStore(async () => GlobalResultPredefined.OkWithData(await m_AlarmServer2Store.GetPrototypesActions(prototypeId, lastChangeFrom)));
        }

        /// <summary>
        /// After the store write, the notice tags the prototype with the graph prototype type so
        /// the server can tell it from an actions prototype.
        /// </summary>
        public async Task<GlobalResponse<PrototypeChangedResponse>> StoreWithApi_InsertOrUpdateGraphPrototype(PrototypeGraph prototype, bool doItImmediately)
        {
             
            return await DoItWithStore(async () =>
            {
                await m_AlarmServer2Store.InsertOrUpdatePrototypeGraph(prototype);
                return await Api_PrototypeChanged(new GlobalRequest<PrototypeChangedRequest>(new CommonRequest(), new PrototypeChangedRequest { PrototypeId = prototype.PrototypeId, PrototypeType = NotificationLibrary.Shared.Data.Graph.PrototypeType, DoItImmediately = doItImmediately }));
            });
        }
        /// <summary>
        /// This notice sends the actions prototype type, so the server reloads an actions prototype.
        /// </summary>
        public async Task<GlobalResponse<PrototypeChangedResponse>> StoreWithApi_InsertOrUpdateActionsPrototype(PrototypeActions prototype, bool doItImmediately)
        {
             
            return await DoItWithStore(async () =>
            {
                await m_AlarmServer2Store.InsertOrUpdatePrototypeActions(prototype);
                return await Api_PrototypeChanged(new GlobalRequest<PrototypeChangedRequest>(new CommonRequest(), new PrototypeChangedRequest { PrototypeId = prototype.PrototypeId, PrototypeType = NotificationLibrary.Shared.Action.Actions.PrototypeType, DoItImmediately = doItImmediately }));
            });
        }

        /// <summary>
        /// The store delete takes only the id, so the caller must pass the prototype type, which is
        /// forwarded in the removed notice unchecked.
        /// </summary>
        public async Task<GlobalResponse<PrototypeRemovedResponse>> StoreWithApi_DeletePrototype(Guid prototypeId, string prototypeType)
        {
             
            return await DoItWithStore(async () =>
            {
                await m_AlarmServer2Store.DeletePrototype(prototypeId);
                return await Api_PrototypeRemoved(new GlobalRequest<PrototypeRemovedRequest>(new CommonRequest(), new PrototypeRemovedRequest { PrototypeId = prototypeId, PrototypeType = prototypeType}));
            });
        }

        /// <summary>
        /// fillData is forwarded to the store together with the filters; null filters are left for
        /// the store to interpret.
        /// </summary>
        public async Task<GlobalResponse<IEnumerable<AlarmHistoryIncident>>> Store_GetAlarmHistory(Guid? incidentId, AlarmHistoryIncidentState? incidentState, Guid? projectId, 
            Guid? pointId,  DateTime? changedFrom, bool fillData)
        {
            return await DoItWithStore(async () => GlobalResultPredefined.OkWithData(await m_AlarmServer2Store.GetIncidents(incidentId, incidentState, projectId, pointId, changedFrom, fillData)));
        }

        /// <summary>
        /// Runs a store-based operation only when a store exists. With a null store the delegate is
        /// never invoked, so neither the store nor the server is touched and an error response is
        /// returned instead of an exception. No try/catch is applied, so exceptions thrown inside
        /// the delegate propagate to the caller.
        /// </summary>
        public async Task<GlobalResponse<TResponse>> DoItWithStore<TResponse>(Func<Task<GlobalResponse<TResponse>>> methodWithStore)
        {
            if(m_AlarmServer2Store == null)
            {
                return GlobalResultPredefined.Error<TResponse>(new Exception("AlarmServer2Store is undefined"));
            }
            return await methodWithStore();
        }
    }
}
