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
    public interface IActionController<T>: IActionController
    {
        /// <summary>
        /// Returning Ok only means the message was queued; it does not mean the message was sent.
        /// </summary>
        Task<Result> SendMessage(T messageData, Guid graphId,ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx);
        
    }
}
