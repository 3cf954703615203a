using RALROVO.AlarmServer2.Shared;
using RALROVO.AlarmServer2.Shared.Data;
using RALROVO.AlarmServer2.Shared.RemoteData;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Shared.Prototype;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.AlarmServer2.ServerAccess
{
	/// <summary>
	/// Rozhraní API klienta alarm serveru.
	/// </summary>
	public interface IAlarmServer2Client
	{
		#region Groups

		/// <summary>
		/// Vrací definici skupin, včetně jejich posledního pozorovaného stavu.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<AlarmGroupGetResponse>> Api_AlarmGroupGet(GlobalRequest<AlarmGroupGetRequest> request);

		#endregion

		#region ActualState

		/// <summary>
		/// Vrací pouze stav skupin.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<AlarmGroupGetActualStateResponse>> Api_AlarmGroupGetActualState(GlobalRequest<AlarmGroupGetActualStateRequest> request);

		#endregion

		#region AlarmGroupSet

		/// <summary>
		/// Odesílá definice skupin určených k zapsání do serveru.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<AlarmGroupSetResponse>> Api_AlarmGroupSet(GlobalRequest<AlarmGroupSetRequest> request);

		#endregion

		#region AlarmGroupRemove

		/// <summary>
		/// Odesílá požadavek na smazání skupiny.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<AlarmGroupRemoveResponse>> Api_AlarmGroupRemove(GlobalRequest<AlarmGroupRemoveRequest> request);

		#endregion

		#region Prototypes

		#region PrototypeGraph

		/// <summary>
		/// Odesílá požadavek na získání prototypů logických uzlů.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<PrototypeGraphGetResponse>> Api_PrototypeGraphGet(GlobalRequest<PrototypeGraphGetRequest> request);

		/// <summary>
		/// Odesílá prototypy logických uzlů určených do serveru.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<PrototypeGraphSetResponse>> Api_PrototypeGraphSet(GlobalRequest<PrototypeGraphSetRequest> request);

		#endregion

		#region PrototypeActions

		/// <summary>
		/// Odesílá požadavek na získání prototypů akcí.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<PrototypeActionsGetResponse>> Api_PrototypeActionsGet(GlobalRequest<PrototypeActionsGetRequest> request);

		/// <summary>
		/// Odesílá prototypy akcí určených do serveru.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<PrototypeActionsSetResponse>> Api_PrototypeActionsSet(GlobalRequest<PrototypeActionsSetRequest> request);

		#endregion

		#endregion

		#region Changed

		/// <summary>
		/// Odesílá informaci o změně v definici skupin.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<AlarmGroupChangedResponse>> Api_AlarmGroupChanged(GlobalRequest<AlarmGroupChangedRequest> request);

		/// <summary>
		/// Odesílá informaci o odstranění skupiny.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<AlarmGroupRemovedResponse>> Api_AlarmGroupRemoved(GlobalRequest<AlarmGroupRemovedRequest> request);

		/// <summary>
		/// Odesílá požadavek na odstranění prototypů.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<PrototypeRemoveResponse>> Api_PrototypeRemove(GlobalRequest<PrototypeRemoveRequest> request);

		/// <summary>
		/// Odesílá informaci o změně prototypů.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<PrototypeChangedResponse>> Api_PrototypeChanged(GlobalRequest<PrototypeChangedRequest> request);

		/// <summary>
		/// Odesílá informaci o odstranění prototypů.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<PrototypeRemovedResponse>> Api_PrototypeRemoved(GlobalRequest<PrototypeRemovedRequest> request);

		#endregion

		#region AlarmHistory

		/// <summary>
		/// Odesílá dotaz na historii incidentů alarmů.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi s výsledkem.</returns>
		Task<GlobalResponse<GetAlarmHistoryResponse>> Api_GetAlarmHistory(GlobalRequest<GetAlarmHistoryRequest> request);

		#endregion

		#region Ping

		/// <summary>
		/// Testovací příkaz pro ověření funkčnosti spojení.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<PingResponse>> Api_Ping(GlobalRequest<PingRequest> request);

		#endregion

		#region PublicConfig

		/// <summary>
		/// Vrací veřejnou konfiguraci serveru.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<PublicConfigResponse>> Api_GetPublicConfig(GlobalRequest<PublicConfigRequest> request);

		#endregion

		#region State

		/// <summary>
		/// Odesílá dotaz na ověření aktuální platnosti ID zprávy.
		/// </summary>
		/// <param name="request">Struktura dat požadavku.</param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<CheckMessageValidityResponse>> Api_CheckMessageValidity(GlobalRequest<CheckMessageValidityRequest> request);

		#endregion

		#region Store

		#region AlarmGroup

		/// <summary>
		/// Vrátí skupiny a jejich stavy.
		/// </summary>
		/// <param name="groupId">Filtr na konkrétní skupinu.</param>
		/// <param name="graphId">Filtr na skupiny vztahující se k určitému prototypu</param>
		/// <param name="projectId">Filtr na projekty</param>
		/// <param name="graphPrototypeId">Filtr na definice prototypů logických uzlů, ze kterých vychazí skupiny</param>
		/// <param name="lastChangeFrom">Filtr na časy posledních změn.</param>
		/// <param name="enabled">Filtr na povolení skupin</param>
		/// <param name="clientId">ID klienta</param>
		/// <returns>Alarm skupiny.</returns>
		Task<GlobalResponse<IEnumerable<AlarmGroup>>> Store_GetAlarmGroups(Guid? groupId = null, Guid? graphId = null, Guid? projectId = null, Guid? graphPrototypeId = null, DateTime? lastChangeFrom = null, bool? enabled = null, string clientId = null);

		/// <summary>
		/// Vloží nebo aktualizuje do StoreWithApi skupinu.
		/// </summary>
		/// <param name="alarmGroup">Definice skupiny.</param>
		/// <param name="processGraphs">Hodnota určující zda v případě zápisu grafů spustit jejich zpracování ihned.</param>
		/// <param name="doItImmediately">Příznak určující zda po vložení nebo aktualizaci provést inicializace skupin.</param>
		/// <returns>Informace o změně.</returns>
		Task<GlobalResponse<AlarmGroupChangedResponse>> StoreWithApi_InsertOrUpdateGroup(AlarmGroup alarmGroup, bool processGraphs, bool doItImmediately);

		/// <summary>
		/// Odstraní skupinu ze StoreWithApi podle jejího ID.
		/// </summary>
		/// <remarks>
		/// Metoda se pokusí dle nastavení ve <see cref="AlarmServer2.Shared.PublicConfigDef"/> najít zapnuto konfigurační nastavení
		/// <see cref="PublicConfigDef.Graph_AutoStorageProjectId_Enabled"/>, ID serverového projektu
		/// pro StoreWithApi získá z <see cref="PublicConfigDef.Graph_AutoStorageProjectId"/>. Pokud není nastaven, tak metoda předpokládá, že
		/// v definici skupiny je ID serverového projektu na kterém chce pracovat.
		/// Pokud StoreWithApi pro skupinu neexistuje, tak nic nesmaže.
		/// </remarks>
		/// <param name="groupId">ID skupiny, kterou chce vymazat.</param>
		/// <returns>Informace o odstranění.</returns>
		Task<GlobalResponse<AlarmGroupRemovedResponse>> StoreWithApi_DeleteGroup(Guid groupId);

		#endregion

		#region Prototypes

		#region PrototypeGraph

		/// <summary>
		/// Vrátí prototypy logických uzlů.
		/// </summary>
		/// <param name="prototypeId">Filtr na konkrétní prototyp.</param>
		/// <param name="lastChangeFrom">Filtr na časy posledních změn.</param>
		/// <returns>Prototypy logických uzlů.</returns>
		Task<GlobalResponse<IEnumerable<PrototypeGraph>>> Store_GetGraphPrototypes(Guid? prototypeId = null, DateTime? lastChangeFrom = null);

		#endregion

		#region PrototypeActions

		/// <summary>
		/// Vrátí prototypy akcí.
		/// </summary>
		/// <param name="prototypeId">Filtr na konkrétní prototyp.</param>
		/// <param name="lastChangeFrom">Filtr na časy posledních změn.</param>
		/// <returns>Prototypy akcí.</returns>
		Task<GlobalResponse<IEnumerable<PrototypeActions>>> Store_GetActionsPrototypes(Guid? prototypeId = null, DateTime? lastChangeFrom = null);

		#endregion

		#region InsertUpdateDelete

		/// <summary>
		/// Vloží nebo aktualizuje do StoreWithApi prototyp logického uzlu.
		/// </summary>
		/// <param name="prototype">Definice prototypu.</param>
		/// <param name="doItImmediately">Příznak určující zda po vložení nebo aktualizaci provést inicializace skupin.</param>
		/// <returns>Informace o změně prototypu.</returns>
		Task<GlobalResponse<PrototypeChangedResponse>> StoreWithApi_InsertOrUpdateGraphPrototype(PrototypeGraph prototype, bool doItImmediately);

		/// <summary>
		/// Vloží nebo aktualizuje do StoreWithApi prototyp akcí.
		/// </summary>
		/// <param name="prototype">Definice prototypu.</param>
		/// <param name="doItImmediately">Příznak určující zda po vložení nebo aktualizaci provést inicializace skupin.</param>
		/// <returns>Informace o změně prototypu.</returns>
		Task<GlobalResponse<PrototypeChangedResponse>> StoreWithApi_InsertOrUpdateActionsPrototype(PrototypeActions prototype, bool doItImmediately);

		/// <summary>
		/// Odstraní prototyp ze StoreWithApi podle jeho ID.
		/// </summary>
		/// <remarks>
		/// Metoda se pokusí dle nastavení ve <see cref="AlarmServer2.Shared.PublicConfigDef"/> najít zapnuto konfigurační nastavení
		/// <see cref="PublicConfigDef.Graph_AutoStorageProjectId_Enabled"/>, ID serverového projektu
		/// pro StoreWithApi získá z <see cref="PublicConfigDef.Graph_AutoStorageProjectId"/>. Pokud není nastaven, tak metoda předpokládá, že
		/// v definici skupiny je ID serverového projektu na kterém chce pracovat.
		/// Pokud StoreWithApi pro skupinu neexistuje, tak nic nesmaže.
		/// </remarks>
		/// <param name="prototypeId">ID prototypu, kterou chce vymazat.</param>
		/// <param name="prototypeType">Typ prototypu, kterou chce vymazat.</param>
		/// <returns>Informace o odstranění.</returns>
		Task<GlobalResponse<PrototypeRemovedResponse>> StoreWithApi_DeletePrototype(Guid prototypeId, String prototypeType);

		#endregion

		#endregion

		#region AlarmHistory

		/// <summary>
		/// Dotaz na historii incidentů alarmů ze StoreWithApi.
		/// </summary>
		/// <param name="incidentId">Filtr na konkrétní incident.</param>
		/// <param name="incidentState">Filtr na stavy incidentů.</param>
		/// <param name="projectId">Filtr na projekty.</param>
		/// <param name="pointId">Filtr na graph centra</param>
		/// <param name="changedFrom">Filtr na časy posledních změn.</param>
		/// <returns>Incidenty alarmů.</returns>
		Task<GlobalResponse<IEnumerable<AlarmHistoryIncident>>> Store_GetAlarmHistory(Guid? incidentId = null, AlarmHistoryIncidentState? incidentState = null, Guid? projectId = null, Guid? pointId = null, DateTime? changedFrom = null, Boolean fillData = false);

		#endregion

		#region DoItWithStore

		/// <summary>
		/// Obtaluje metodu, která používá komunikaci s Store tak, aby se načetli potřebné informace.
		/// </summary>
		/// <typeparam name="TResponse">Typ odpovědi.</typeparam>
		/// <param name="methodWithStore">
		/// Metoda, která používá komunikaci s Store tak, aby se načetli potřebné informace. Předpokládá se, že je definován
		/// GlobalContent.AlarmServer2ClientEndPoint, v opačném případě se neprovede.
		/// </param>
		/// <returns>Struktura dat odpovědi.</returns>
		Task<GlobalResponse<TResponse>> DoItWithStore<TResponse>(Func<Task<GlobalResponse<TResponse>>> methodWithStore);

		#endregion

		#endregion
	}
}
