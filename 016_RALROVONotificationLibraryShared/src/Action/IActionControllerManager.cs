/*
 * Contract for driving a set of action controllers as a whole. One Initialize call hands over the
 * shared logging, audit, timing, client, store, callback and acknowledgement-code dependencies.
 * After that, controllers can be started, stopped, pinged, told that a group was cleared, or asked
 * for their passive rate data. Actions.Execute passes this manager to each action so the action
 * can reach its controller.
 */
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Store;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Shared.Action
{
    public interface IActionControllerManager
    {
        /// <summary>
        /// The parameter list matches IActionController.Initialize one for one.
        /// </summary>
        void Initialize(
            ILoggerFactory loggerFactory,
            Tuple<IAudit,string> auditWithCategory,
            double readMessageInterval,
            double storeSynchroInterval,
            NotificationGateClient notificationGateClient,
            Domain2Client domain2Client,
            AuthRequest domain2Credentials,
            Func<IEnumerable<IConditionEvalCtxDataItem>, string, Task<bool>> requestToChangeCtxDataStateCallback,
            IEnumerable<IStore_ActionController> store,
            Action<string, string, double> requestToActiveRateControllerData,
            IAckCodeManager ackCodeManager);
        Task<bool> Ping(bool pingToClientsInstantitedOutside);
        void StartAllControllers();
        void StopAllControllers();

        void GroupClearedCallToAllControllers(ConditionEvalCtx conditionEvalContext);

        /// <summary>
        /// Returns dictionary. Key is concatenation of ActionController type and key. Value is rate.
        /// </summary>
        List<Tuple<string, string, double>> GetPassiveRateControllerDataCallToAllControllers();

        /// <summary>
        /// The generic overload returns a controller typed for message data T, whose SendMessage
        /// takes T; the other overload returns the untyped base interface.
        /// </summary>
        IActionController<T> GetController<T>(string key);
        IActionController GetController(string key);

    }

}
