using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationGate.Shared.IncomingMessage;
using RALROVO.NotificationGate.Shared.OutcomingMessage;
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
    /// <summary>
    /// Controller responsible for settings/resetting controller, processiong requests and restariting controller when long time not processed requests.
    /// Requests are processed asynchronously. Return value only specifies whether request was successfullt pushed to process buffer. Not processed messages are stored in database store
    /// and they are enqueued for processing after restart of notification service. Service can be restarted because of checking statiscital module. Controller should be restarted when service
    /// cannot process requests. Maybe it is causing by credentials are not valid for sending. Store system is based on audit, mby better to use SQLLite.
    /// To reset controller Stop method of current controller is called and new instance is created by factory(providers).
    /// For each graph new controller is created. No controllers are disposed. Controllers are disposed when service is restarted.
    /// 
    /// External messages.
    /// ------------------
    /// Controller ObserverController Received CRITICAL MODULUS UHR1 ANY READING FOR DPC 1346 EXCEEDED SET LIMIT
    /// </summary>
    public interface IActionController 
    {
        /// <summary>
        /// Key under which the manager finds this controller.
        /// </summary>
        string GetKey();
        /// <summary>
        /// Controller does not create its own instance of logger factory. Instead it gets instance of logger factory as argument of this method.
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

        /// <summary>
        /// When the flag is true, clients created outside the controller are pinged as well.
        /// </summary>
        Task<bool> Ping(bool pingToClientsInstantitedOutside);
        
        /// <summary>
        /// Start and Stop are also used to reset a controller.
        /// </summary>
        void Start();
        /// <summary>
        /// After Stop, a new instance is created instead of this one being restarted.
        /// </summary>
        void Stop();
        /// <summary>
        /// Lets the controller drop any state it keeps for the cleared group's context.
        /// </summary>
        void GroupCleared(ConditionEvalCtx conditionEvalContext);

        /// <summary>
        /// Returns dictionary. Key is ActionController Key. Value is rate.
        /// </summary>
        List<Tuple<string, double>> GetPassiveRateControllerData();
    }
}
