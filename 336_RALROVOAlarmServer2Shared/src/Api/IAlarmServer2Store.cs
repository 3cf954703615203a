/*
 * Declares the persistence contract behind the server for alarm groups with their graphs,
 * prototype graphs and actions, incident history and message templates. Lookups take nullable
 * filters and writes are insert-or-update. Everything is asynchronous except attaching the stat
 * server client. It extends IDisposable, so the owner must dispose the store when done.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.AlarmServer2.Shared.Data;
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Shared.Prototype;
using RALROVO.StatServer.Shared;

namespace RALROVO.AlarmServer2.Shared.Api
{
    public interface IAlarmServer2Store : IDisposable
    {
        void SetStatServer(StatServerClient StatServerClient, string StatServerId, ContextData[] statServerContextData, string dataSource);
        Task<IEnumerable<AlarmGroup>> GetAlarmGroups(Guid? groupId, Guid? graphId, Guid? projectId, Guid? graphPrototypeId, DateTime? lastChangeFrom, bool? enabled, string clientId);

        /// <summary>
        /// Groups and single graphs have separate writers; processGraphs is passed with the group
        /// so the store can tell whether the group's graphs go with it.
        /// </summary>
        Task InsertOrUpdateGroup(AlarmGroup alarmGroup, bool processGraphs);
        Task InsertOrUpdateGroupsGraph(Guid alarmGroupId, AlarmGraph alarmGraph);

        Task DeleteGroup(Guid groupId);
        Task DeleteGroupsGraph(Guid groupId, Guid graphId);

        Task<IEnumerable<PrototypeGraph>> GetPrototypwelriRen(Guid? prototypeId, DateTime? lastChangeFrom);
        Task<IEnumerable<PrototypeActions>> GetPrototypesActions(Guid? prototypeId, DateTime? lastChangeFrom);

        Task InsertOrUpdatePrototypeGraph(PrototypeGraph prototype);
        Task InsertOrUpdatePrototypeActions(PrototypeActions prototype);

        /// <summary>
        /// Takes only an id, while the API's PrototypeRemove also passes a prototype type.
        /// </summary>
        Task DeletePrototype(Guid prototypeId);

        /// <summary>
        /// Incidents are looked up by their Guid IncidentId but changed through the uint Id, so
        /// callers of the two update methods must hold the numeric Id carried in
        /// AlarmHistoryIncident.Id.
        /// </summary>
        Task<IEnumerable<AlarmHistoryIncident>> GetIncidents(Guid? incidentId, AlarmHistoryIncidentState? incidentState, Guid? projectId, Guid? pointId, DateTime? changedFrom, bool fillData);
        Task<AlarmHistoryIncident> GetLastIncidentForProjectAndPoint(Guid projectId, Guid pointId);
        Task SetNewIncident(AlarmHistoryIncident incident);
        Task UpdateIncidentState(uint incidentId, AlarmHistoryIncidentState incidentState);
        Task SetNewIncidentData(uint incidentId, AlarmHistoryIncidentData incidentData);

        Task<IEnumerable<MessageTemplate>> GetMessageTemplates(Guid? templateId, DateTime? changedFrom);

        Task InsertOrUpdateMessageTemplate(MessageTemplate messageTemplate);

        Task DeleteMessageTemplate(Guid templateId);

		/// <summary>
		/// Check if the server is running.
		/// </summary>
		/// <returns>True if all ok.</returns>
		Task<bool> Ping();
    }
}
