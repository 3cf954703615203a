/*
 * Declares the contracts through which graph actions are prepared and sent. An action resolves its
 * templates against the condition context, graph state and acknowledgement codes, then executes
 * through an action controller manager. The manager initializes, starts, stops and pings a set of
 * controllers and looks them up by key. Each typed controller sends message data for a graph. A
 * message resolver fills message text from context items and writes audit records once a message
 * is sent, and a template manager registers templates by id.
 */
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.CustomValue;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Store;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Shared.Action
{
    public interface IAction : Data.Persistence.IJsonType, IDataWithId
    {
        /// <summary>
        /// Takes the logger factory separately from the resolve and execute calls, since neither of
        /// them carries a logging parameter.
        /// </summary>
        void Init(ILoggerFactory loggerFactory);

        Guid GetId();
        string GetActionType();
        DateTime? GetExecutionTime();
        /// <summary>
        /// Resolve and execute take the same ConditionEvalCtx and GraphStateCtx, but only resolving
        /// receives the Domain2 client, its credentials and the acknowledgement code manager.
        /// </summary>
        Task<Result> ResolveTemplates(Domain2Client domain2Client, AuthRequest domain2Credentials, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager);
        Task<Result> Execute(IActionControllerManager ActionControllerManager, ConditionEvalCtx conditionEvalContext, Guid graphId, GraphStateCtx graphStateCtx);
        bool Validate(IActionMessageResolver actionMessageResolver, IEnumerable<ICustomValue> customValues, out string errorMessage);
        IAction Copy();
    }

    public interface IActionController
    {
        string GetKey();
        /// <summary>
        /// Every dependency a controller uses comes in this one call, including a callback that
        /// takes context items and a string and answers with a bool, the stores, and the
        /// acknowledgement code manager.
        /// </summary>
        void Initialize(ILoggerFactory loggerFactory, IAudit audit, double readMessageInterval, double storeSynchroInterval,
            NotificationGateClient notificationGateClient,
            Domain2Client domain2Client, AuthRequest domain2Credentials,
            Func<IEnumerable<IConditionEvalCtxDataItem>, string, Task<bool>> requestToChangeCtxDataStateCallback,
            IEnumerable<IStore_ActionController> store,
            Action<string, string, double> requestToActiveRateControllerData,
            IAckCodeManager ackCodeManager,
            ActionControllerInitializer actionControllerInitializer);
        Task<bool> Ping(bool pingToClientsInstantitedOutside);
        void Start();
        void Stop();
        void GroupCleared(ConditionEvalCtx conditionEvalContext);
        List<Tuple<string, double>> GetPassiveRateControllerData();
    }

    public interface IActionControllerManager
    {
        void Initialize(ILoggerFactory loggerFactory, IAudit audit, double readMessageInterval, double storeSynchroInterval,
            NotificationGateClient notificationGateClient,
            Domain2Client domain2Client, AuthRequest domain2Credentials,
            Func<IEnumerable<IConditionEvalCtxDataItem>, string, Task<bool>> requestToChangeCtxDataStateCallback, IEnumerable<IStore_ActionController> store,
            Action<string, string, double> requestToActiveRateControllerData, IAckCodeManager ackCodeManager,
            ActionControllerInitializer[] actionControllerInitializers);
        Task<bool> Ping(bool pingToClientsInstantitedOutside);
        void StartAllControllers();
        void StopAllControllers();
        void GroupClearedCallToAllControllers(ConditionEvalCtx conditionEvalContext);
        /// <summary>
        /// Unlike a single controller's pair of string and double, each entry here carries an extra
        /// string, which matches the three-argument requestToActiveRateControllerData callback.
        /// </summary>
        List<Tuple<string, string, double>> GetPassiveRateControllerDataCallToAllControllers();

        /// <summary>
        /// There are two lookups by key: one returns the typed controller whose SendMessage accepts
        /// T, the other the untyped base.
        /// </summary>
        IActionController<T> GetController<T>(string key);
        IActionController GetController(string key);
    }

    public interface IActionController<T> : IActionController
    {
        Task<Result> SendMessage(T messageData, Guid graphId, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx);
    }

    public interface IActionMessageResolver
    {
        /// <summary>
        /// Called with the loop's items before a loop starts and returns a string-to-string map;
        /// AfterLoopFinish is its counterpart once the loop ends.
        /// </summary>
        Dictionary<string, string> BeforeLoopStart(ConditionEvalCtx evalCtxData, IEnumerable<string> itemsInLoop);
        void AfterLoopFinish();
        string ResolveEvalCtxDataItem(string messageToResolve, ConditionEvalCtx evalCtxData, string itemIdToResolve);
        string GetConditionEvalCtxDataKey();
        bool ValidateMessageToResolve(string messageToResolveToValidate, out string errorText);
        Task WriteAuditWhenMessageSent(Type controllerType, string messageType, Result sendMessageResult, string recipients, string message, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx,
            IAudit auditInstance, LibraryCoreAuditCategory auditCategory);
    }

    public interface IMessageTemplateManager
    {
        void Initialize(ILoggerFactory loggerFactory, IAudit audit);
        Result RegisterTemplate(Guid id, string template, IActionMessageResolver actionMessageResolver);
        void DeregisterTemplate(Guid id);
        string GetTmpleate(Guid id);
    }
}
