/*
 * Extends the data-access contract into the whole environment a plugin host gets. This covers
 * storage, configuration, the registers for REST APIs, history, events, data filters and
 * background tasks, notification and statistics services, logging and the kernel id. Most members
 * are read-only properties. The few calls resolve principal state, per-project data contexts and
 * credentials. A single cancellation token is tied to application finish.
 */
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Orchestrator.Shared;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Notifications;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.StatServer.Shared;
using RALROVO.DomainWrapper.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Plugins
{
	/// <summary>
	/// For Plugins container
	/// </summary>
	public interface IServerEnvironment : IServerDataAccess
	{
		Task<ScadaConnectedPrincipalState> GetConnectedPrincipalStateAsync(ServerCredentials credentials);
		void SetUpProjectCall(ProjectCallParams callParams);
		ScadaStorage Storage { get; }
		VolatileStorage VolatileStorage { get; }
		/// <summary>
		/// Takes the principal state, a rights-check callback that the parameter name marks as
		/// called from within the kernel data lock, and the project ids, and returns a list of
		/// data-operation contexts.
		/// </summary>
		List<DataOperationContext> GetDataCallContexts(ScadaConnectedPrincipalState principalState, Kernel.Rights.CheckProjectRightsCallback projectAccessGrantedCalledFromKernelDataLock, Guid[] projectIds);
		Guid KernelId { get; }
		INotificationServices NotificationServices { get; }
		Modules.IRestApiRegister RestApiRegister { get; }
		INotificationAccessor NotificationAccessor { get; }
		IValuePropertyHistoryRegister ValuePropertyHistoryRegister { get; }
		Alarms.IAlarmHistoryRegister AlarmHistoryRegister { get; }
		IEventSystemRegister EventSystemRegister { get; }
		IDataFilterRegister DataFilterRegister { get; }
		Runtime.IBackgroundTaskRegister BackgroundTaskRegister { get; }
		GlobalConfig GlobalConfig { get; }
		ScadaConfig ScadaConfig { get; }
		DomainWrapperClient DomainWrapperClient { get; }
		string FileSystemBaseDirOrNull { get; }
		IStatisticsService StatisticsService { get; }
		Diagnostics.DiagScada DiagScada { get; }
		/// <summary>
		/// Maps server credentials onto the credential type of DomainWrapperClient.
		/// </summary>
		DomainWrapperClient.Credentials ConvertCredentials(ServerCredentials request);
		Microsoft.Extensions.Logging.ILoggerFactory LoggerFactory { get; }
		System.Threading.CancellationToken ApplicationFinishCancellationToken { get; }
	}
}
