using System;
using System.Collections.Generic;
using System.Threading;
using RALROVO.NotificationLibrary.Shared.Data;
using System.Threading.Tasks;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.StatServer.Shared;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Store;
using Microsoft.Extensions.Logging;
using RALROVO.NotificationLibrary.Shared.Prototype;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;

namespace RALROVO.NotificationLibrary.Shared
{
    /// <summary>
    /// Tells IConditionEvalCtxData.ChangeContextDataCustomInLock how to merge the passed items into
    /// the existing data.
    /// </summary>
    public enum ChangeContextDataType
    {
        /// <summary>
        /// Add new data to existing passed in parameter data. All already existing data are aded again! 
        /// </summary>
        AddNewData,
        /// <summary>
        /// Replace data in existing passed in parameter data.
        /// </summary>
        ReplaceData,
        /// <summary>
        /// Add overwrite new data. Add to passed in parameter data or replace already existing data.
        /// </summary>
        AddOrReaplaceData,
        /// <summary>
        /// Remove data from existing passed in parameter data. Removed is already removed.
        /// </summary>
        RemoveData

    }
    /// <summary>
    /// Process change of data to Actions with notices to specific group
    /// </summary>
    public interface INotificationLibrary : IDisposable
    {
        /// <summary>
        /// Ping to somebody else. For exanple to NotificationAcatarController
        /// </summary>
        /// <param name="pingToClientsInstantitedOutside"></param>
        Task<bool> Ping(bool pingToClientsInstantitedOutside);

        /// <summary>
        /// Sets up every dependency before Start. The interval parameters are doubles; their unit
        /// is decided by the implementation.
        /// </summary>
        void Initialize<TItem,TItemPath>
            (
            Domain2.ServerAccess.Domain2Client domain2Client,
            Domain2.Shared.RemoteData.AuthRequest domain2Credentials,

            NotificationGateClient notificationGateClient,
            ILoggerFactory loggerFactory,
            IAudit audit,
            double refreshControllerInterval,
            double readMessageInterval,
            double storeSynchroInterval,
            Func<IEnumerable<TItem>, string, Task<bool>> requestToChangeCtxDataStateCallback,
            Func<IEnumerable<TItemPath>, Task<IEnumerable<TItem>>> resolverItemPathToItems,
            StoreInitializer[] storeInitializers,
            StatServerClient statServerClient,
            string statServerId,
            ContextData[] statServerContextData,
            double statServerPassiveDataInterval,
            bool statServerStoreExtraStats,
            CancellationToken applicationStoppingToken,
            TimeSpan ackCodeValidTo_WhenCreateNew)
            where TItem: IConditionEvalCtxDataItem where TItemPath: IConditionEvalCtxDataItemPaths;


        /// <summary>
        /// Type name of this library implementation.
        /// </summary>
        String GetLibraryType();
        /// <summary>
        /// Audit category used for records written by this library.
        /// </summary>
        string GetAuditCategory();

        /// <summary>
        /// Method GetMessagaTemplate of this manager must be always called with actionMessageResolver null, because it should not have access to any instance associated with ctxData context
        /// </summary>
        IMessageTemplateManager GetMessageTemplateManager();

        /// <summary>
        /// Evalutes all groups..
        /// </summary>
        Task<Data.Result> Start();

        /// <summary>
        /// Counterpart of Start.
        /// </summary>
        Task<Data.Result> Stop();

        /// <summary>
        /// Actions will be started after call of AddOrReplaceGroup immediatelly.
        /// </summary>
        Task<Data.Result> AddOrReplaceGroup(Group group, bool doItImmediately);
        /// <summary>
        /// Removes a group and its graphs.
        /// </summary>
        Data.Result RemoveGroup(Guid groupId);
        /// <summary>
        /// T must be the data type registered in the group's ConditionEvalCtx under the same key.
        /// </summary>
        Result ChangeContextDataCustom<T>(Guid groupId, T data, ChangeContextDataType changeType) where T : IConditionEvalCtxData;
        /// <summary>
        /// Reloads the group's context data from its item paths.
        /// </summary>
        Task<Result> RefreshContextDataFromPaths(Guid groupId);

        /// <summary>
        /// Graphed will be started after call of AddOrReplaceGroup immediatelly.
        /// </summary>
        Task<Data.Result> AddOrReplaceGraph(Guid groupId,Graph graph,bool doItImmediately);
        /// <summary>
        /// Removes one graph from the given group.
        /// </summary>
        Data.Result RemoveGraph(Guid groupId, Guid graphId);
        /// <summary>
        /// False also when the group or graph is unknown.
        /// </summary>
        bool IsGraphActive(Guid groupId, Guid graphId);
        /// <summary>
        /// Evaluates all graphs of all groups.
        /// </summary>
        Task<Data.Result> ProcessAllGraphs();
        /// <summary>
        /// Restarts one graph of the given group.
        /// </summary>
        Task<Result> RestartGraph(Guid groupId, Guid graphId);
        /// <summary>
        /// evaluateImmediately controls whether instances using these prototypes are updated right
        /// away.
        /// </summary>
        Task<Result> AddOrReplacePrototypes<T>(IEnumerable<PrototypeDefinition<T>> prototypes, bool evaluateImmediately) where T : IPrototypeImpl;
        /// <summary>
        /// prototypeType matches the static PrototypeType values, such as "Actions".
        /// </summary>
        Result RemovePrototype(string prototypeType,Guid prototypeId);

    }
}
