using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RALROVO.AlarmServer2.Shared.Data;
using RALROVO.AlarmServer2.Shared.RemoteData;

namespace RALROVO.AlarmServer2.Shared.Api
{
    /// <summary>
    /// API interface for AlarmServer2.
    /// </summary>
    public interface IAlarmServer2 : IDisposable
    {

        /// <summary>
        /// Method returns AlarmGroups according request params.
        /// </summary>
        /// <param name="streamRequest">Stream with serialized request.</param>
        /// <returns>Stream with serialized response.</returns>
        Task<Stream> AlarmGroupGet(Stream streamRequest);

        /// <summary>
        /// Method returns AlarmGroups state according severity params.
        /// </summary>
        /// <param name="streamRequest">Stream with serialized request.</param>
        /// <returns>Stream with serialized response.</returns>
        Task<Stream> AlarmGroupGetActualState(Stream streamRequest);

        /// <summary>
        /// Set method (insert or update) for one AlarmGroup. By calling this method it will check if group changes will be rebooted immediately.
        /// </summary>
        /// <param name="streamRequest">Stream with serialized request.</param>
        /// <returns>Stream with serialized response.</returns>
        Task<Stream> AlarmGroupSet(Stream streamRequest);

        /// <summary>
        /// Set method (insert or update) for one AlarmGraph. By calling this method it will check if group changes will be rebooted immediately.
        /// </summary>
        /// <param name="streamRequest">Stream with serialized request.</param>
        /// <returns>Stream with serialized response.</returns>
        Task<Stream> AlarmGroupGraphSet(Stream streamRequest);

        /// <summary>
        /// Remove method for one group.
        /// </summary>
        /// <param name="alarmGroupId">AlarmGroup id to remove.</param>
        /// <returns>Returns nothing</returns>
        Task AlarmGroupRemove(Guid alarmGroupId);

        /// <summary>
        /// Remove method for one AlarmGroupGraph.
        /// </summary>
        /// <param name="alarmGroupId">AlarmGroup id 2 remove graph</param>
        /// <param name="alarmGraphId">AlarmGraph if to remove</param>
        /// <returns>Returns nothing</returns>
        Task AlarmGroupGraphRemove(Guid alarmGroupId, Guid alarmGraphId);

        /// <summary>
        /// Method will check in or more AlarmGroup by its ID.
        /// </summary>
        /// <param name="alarmGroupId">AlarmGroup ID</param>
        /// <param name="immediately">If true, AlarmLibrary will run process for sure right now. If false, AlarmLibrary will make execute process later.</param>
        /// <param name="timeSpanForSkippingActions">
        /// This values means when we need to leave this state until the status is stable enough so it is worth 
        /// calling actions - e.g. when mobile phone has weak signal, it is not effective to call it again and again; 
        /// the call may is plot twist in a few moments, so look forward a little bit
        /// </param>
        /// <returns>Returns nothing</returns>
        Task AlarmGroupChanged(Guid alarmGroupId, bool immediately, TimeSpan timeSpanForSkippingActions);

        /// <summary>
        /// Method will remove one or more AlarmGroups by its ID.
        /// </summary>
        /// <param name="alarmGroupId">AlarmGroup ID</param>
        /// <returns>Returns nothing</returns>
        Task AlarmGroupRemoved(Guid alarmGroupId);

        /// <summary>
        /// Method returns prototypes according request params.
        /// </summary>
        /// <param name="streamRequest">Stream with serialized request.</param>
        /// <returns>Stream with serialized response.</returns>
        Task<Stream> PrototypeGraphGet(Stream streamRequest);

        /// <summary>
        /// Set method (insert or update) for one Prototype graph. By calling this method it will check if group changes will be rebooted immediately.
        /// </summary>
        /// <param name="streamRequest">Stream with serialized request.</param>
        /// <returns>Stream with serialized response.</returns>
        Task<Stream> PrototypeGraphSet(Stream streamRequest);

        /// <summary>
        /// Method returns prototypes according request params.
        /// </summary>
        /// <param name="streamRequest">Stream with serialized request.</param>
        /// <returns>Stream with serialized response.</returns>
        Task<Stream> PrototypeActionsGet(Stream streamRequest);

        /// <summary>
        /// Set method (insert or update) for one Prototype actions. By calling this method it will check if group changes will be rebooted immediately.
        /// </summary>
        /// <param name="streamRequest">Stream with serialized request.</param>
        /// <returns>Stream with serialized response.</returns>
        Task<Stream> PrototypeActionsSet(Stream streamRequest);

        /// <summary>
        /// Remove method for one prototype.
        /// </summary>
        /// <param name="prototypeId">Prototype id to remove.</param>
        /// <param name="prototypeType">Prototype Type to remove.</param>
        /// <returns>Returns nothing</returns>
        Task PrototypeRemove(Guid prototypeId, String prototypeType);
        
        /// <summary>
        /// Method will check in or more AlarmGroup by its ID.
        /// </summary>
        /// <param name="prototypeId">Prototype ID</param>
        /// <param name="prototypeType">Prototype Type</param>
        /// <param name="immediately">If true, AlarmLibrary will run process for sure right now. If false, AlarmLibrary will make execute process later.</param>
        /// <param name="timeSpanForSkippingActions">
        /// This values means when we need to leave this state until the status is stable enough so it is worth 
        /// calling actions - e.g. when mobile phone has weak signal, it is not effective to call it again and again; 
        /// the call may is plot twist in a few moments, so look forward a little bit
        /// </param>
        /// <returns>Returns nothing</returns>
        Task PrototypeChanged(Guid prototypeId, String prototypeType, bool immediately, TimeSpan timeSpanForSkippingActions);

        /// <summary>
        /// Method will remove one or more AlarmGroups by its ID.
        /// </summary>
        /// <param name="prototypeId">Prototype ID</param>
        /// <param name="prototypeType">Prototype Type</param>
        /// <returns>Returns nothing</returns>
        Task PrototypeRemoved(Guid prototypeId, String prototypeType);

        /// <summary>
        /// Method returns history according request params.
        /// </summary>
        /// <param name="incidentId">Find for incidentId. If null find all incidents.</param>
        /// <param name="incidentState">Find for incidentState.</param>
        /// <param name="projectId">Find for projectId.</param>
        /// <param name="pointId">Find for pointId.</param>
        /// <param name="changedFrom">Find for incidentId from some time.</param>
        /// <param name="fillData">If true, incident data are filled too.</param>
        /// <returns>AlarmHistoryIncidents found to completed conditions.</returns>
        Task<IEnumerable<AlarmHistoryIncident>> GetAlarmHistory(Guid? incidentId, AlarmHistoryIncidentState? incidentState, Guid? projectId, Guid? pointId, DateTime? changedFrom, bool fillData);

        /// <summary>
        /// A null templateId returns all templates, limited by changedFrom when set.
        /// </summary>
        Task<IEnumerable<MessageTemplate>> GetMessageTemplates(Guid? templateId, DateTime? changedFrom);

        Task InsertOrUpdateMessageTemplate(MessageTemplate messageTemplate);

        Task DeleteMessageTemplate(Guid templateId);

        /// <summary>
        /// Renders a message for preview against an optional group or graph.
        /// </summary>
        Task<string> MessagePreview(string message, Guid? groupId, Guid? graphId);
        /// <summary>
        /// Returns the typed response directly, unlike the stream-based methods.
        /// </summary>
        Task<PublicConfigResponse> GetPublicConfig();
        /// <summary>
        /// Takes a serialized CheckMessageValidityRequest and returns a serialized
        /// CheckMessageValidityResponse.
        /// </summary>
        Task<Stream> CheckMessageValidity(Stream streamRequest);
		/// <summary>
		/// Check if the server is running.
		/// </summary>
		/// <returns>True if all ok.</returns>
		Task<bool> Ping();
	}
}
