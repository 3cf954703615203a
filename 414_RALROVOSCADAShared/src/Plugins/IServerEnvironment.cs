/*
 * Server services for plugin code. It inherits the Guid-based history reads of IServerDataAccess
 * and adds storage, configuration, logging, diagnostics and registers for REST APIs, history
 * providers, alarm history, event systems, data filters and background tasks. The REST executor
 * delegates receive this interface, so a handler can reach all of it for each request. Credentials
 * arrive as ServerCredentials and can be converted for the domain wrapper client.
 */
using RALROVO.Core.Access.Client;
using RALROVO.DomainWrapper.Client;
using RALROVO.Service.Shared;
using RALROVO.SCADA.Orchestrator.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Notifications;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace RALROVO.SCADA.Shared.Plugins
{
    public interface IServerEnvironment : IServerDataAccess
    {
        ScadaStorage Storage { get; }
        VolatileStorage VolatileStorage { get; }
        /// <summary>
        /// The result type is the one that GetDataCallContexts takes as its first argument.
        /// </summary>
        Task<ScadaConnectedPrincipalState> GetConnectedPrincipalStateAsync(ServerCredentials credentials);
        void SetUpProjectCall(ProjectCallParams callParams);
        /// <summary>
        /// Builds contexts for the given project ids; the callback has the
        /// CheckProjectRightsCallback shape, gets a Project and its rights table and returns a
        /// bool.
        /// </summary>
        List<DataOperationContext> GetDataCallContexts(ScadaConnectedPrincipalState principalState, CheckProjectRightsCallback projectAccessGrantedCalledFromKernelDataLock,
                                                       Guid[] projectIds);

        Guid KernelId { get; }

        INotificationServices NotificationServices { get; }
        IRestApiRegister RestApiRegister { get; }

        INotificationAccessor NotificationAccessor { get; }
        IValuePropertyHistoryRegister ValuePropertyHistoryRegister { get; }
        IAlarmHistoryRegister AlarmHistoryRegister { get; }
        IEventSystemRegister EventSystemRegister { get; }
        IDataFilterRegister DataFilterRegister { get; }
        IBackgroundTaskRegister BackgroundTaskRegister { get; }

        DiagScada DiagScada { get; }
        GlobalConfig GlobalConfig { get; }
        ScadaConfig ScadaConfig { get; }
        DomainWrapperClient DomainWrapperClient { get; }
        /// <summary>
        /// Callers have to handle a null value here.
        /// </summary>
        string FileSystemBaseDirOrNull { get; }

        IStatisticsService StatisticsService { get; }

        /// <summary>
        /// Maps ServerCredentials to the credential type nested in DomainWrapperClient, for calls
        /// made through the DomainWrapperClient property.
        /// </summary>
        DomainWrapperClient.Credentials ConvertCredentials(ServerCredentials request);
        ILoggerFactory LoggerFactory { get; }
        /// <summary>
        /// Cancellation token to pass to work that has to end when the application finishes.
        /// </summary>
        System.Threading.CancellationToken ApplicationFinishCancellationToken { get; }

        /// <summary>
        /// Returns a lookup that takes a project id and applies projectProjection to that project;
        /// for example, a projection that returns a string yields a Func&lt;Guid, string&gt;.
        /// </summary>
        Func<Guid, T> CreateProjectGetter<T>(Func<Project, T> projectProjection);
        /// <summary>
        /// Same as above, but the project id is bound now, so the returned Func&lt;T&gt; takes no
        /// argument.
        /// </summary>
        Func<T> CreateProjectGetter<T>(Guid projectId, Func<Project, T> projectProjection);

        TreatRequestLoggingConfig TreatRequestLoggingConfig { get; }

        IConfiguration ConfigurationRootSection { get; }

    }

}
