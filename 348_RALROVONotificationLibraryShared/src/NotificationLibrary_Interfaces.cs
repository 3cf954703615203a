/*
 * Declares the top-level contract of the notification library and the kinds of change that can be
 * made to custom context data. A caller supplies clients, logging, audit, intervals, callbacks,
 * stores, statistics settings and controller initializers through Initialize, then starts and
 * stops the library. Groups, graphs and prototypes are added, replaced or removed by id. Context
 * data is changed or refreshed, graphs are processed or restarted, and message previews resolve a
 * message for a group.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.ServerAccess;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationLibrary.Shared.Prototype;
using RALROVO.Domain2.Shared.RemoteData;

namespace RALROVO.NotificationLibrary.Shared
{
    using RALROVO.StatServer.Shared;
    using RALROVO.NotificationLibrary.Shared.Action;
    using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
    using RALROVO.NotificationLibrary.Shared.Condition;
    using RALROVO.NotificationLibrary.Shared.Data;
    using RALROVO.NotificationLibrary.Shared.Event;
    using RALROVO.NotificationLibrary.Shared.Store;
    using System.Threading;

    public enum ChangeContextDataType
    {
        AddNewData, ReplaceData, AddOrReaplaceData, RemoveData
    }

    public interface INotificationLibrary : IDisposable
    {
        Task<bool> Ping(bool pingToClientsInstantitedOutside);
        /// <summary>
        /// The type parameters fix the item and item-path types: resolverItemPathToItems turns
        /// paths into items, and requestToChangeCtxDataStateCallback receives items of that same
        /// type with a string. processGraphsEnabled defaults to true.
        /// </summary>
        void Initialize<TItem, TItemPath>(
            Domain2Client domain2Client, AuthRequest domain2Credentials, NotificationGateClient notificationGateClient, ILoggerFactory loggerFactory, IAudit audit,
            double refreshControllerInterval, double readMessageInterval, double storeSynchroInterval,
            Func<IEnumerable<TItem>, string, Task<bool>> requestToChangeCtxDataStateCallback,
            Func<IEnumerable<TItemPath>, Task<IEnumerable<TItem>>> resolverItemPathToItems,
            StoreInitializer[] storeInitializers, bool storesWriteStatesHistory,
            StatServerClient statServerClient, string statServerId, ContextData[] statServerContextData, double statServerPassiveDataInterval, bool statServerStoreExtraStats, string statServerDataSource,
            CancellationToken applicationStoppingToken,
            TimeSpan ackCodeValidTo_WhenCreateNew,
            ActionControllerInitializer[] actionControllerInitializers, bool processGraphsEnabled = true
            )
            where TItem : IConditionEvalCtxDataItem
            where TItemPath : IConditionEvalCtxDataItemPaths;
        string GetLibraryType();
        IMessageTemplateManager GetMessageTemplateManager();
        Task<Result> Start();
        Task<Result> Stop();
        /// <summary>
        /// doItImmediately and utcTimeBorderForSkippingActions are shared with AddOrReplaceGraph,
        /// and appear as evaluateImmediately in AddOrReplacePrototypes. The adds are asynchronous,
        /// while the removals return a Result directly.
        /// </summary>
        Task<Result> AddOrReplaceGroup(Group group, bool doItImmediately, DateTime utcTimeBorderForSkippingActions);
        Result RemoveGroup(Guid groupId);
        /// <summary>
        /// The constraint admits any IConditionEvalCtxData, and changeType picks add, replace,
        /// add-or-replace or remove.
        /// </summary>
        Result ChangeContextDataCustom<T>(Guid groupId, T data, ChangeContextDataType changeType) where T : IConditionEvalCtxData;
        Task<Result> RefreshContextDataFromPaths(Guid groupId);
        Task<Result> RefreshContextDataFromPaths(Group group); // Для выполнения графа без групп
        Task<Result> AddOrReplaceGraph(Guid groupId, Graph graph, bool doItImmediately, DateTime utcTimeBorderForSkippingActions);
        Result RemoveGraph(Guid groupId, Guid graphId);
        bool IsGraphActive(Guid groupId, Guid graphId);
        Task<Result> ProcessAllGraphs();

        /// <summary>
        /// Вызывать после добавлени в группу новых правил данного графа AddOrReplaceGraph
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="graphId"></param>
        /// <returns></returns>
        Task<Result> RestartGraph(Guid groupId, Guid graphId);
        Task<Result> AddOrReplacePrototypes<T>(IEnumerable<PrototypeDefinition<T>> prototypes, bool evaluateImmediately, DateTime utcTimeBorderForSkippingActions) where T : IPrototypeImpl;
        Result RemovePrototype(string prototypeType, Guid prototypeId);
        bool IsProcessGraphsEnabled();

        Task<string> MessagePreview(string message, Guid groupId);
        Task<string> MessagePreview(string message, Group group);
    }
}
