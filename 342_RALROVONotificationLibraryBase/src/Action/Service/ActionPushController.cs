/*
 * Sends push notifications through the notification gate. Initialize keeps the gate client, the
 * audit sink and the rate callback. SendMessage builds one push request per recipient and sends
 * them all in a single batch, then audits the outcome and reports the elapsed time. The lifecycle
 * methods and GroupCleared are empty, and no passive rate data is kept, so the manager only calls
 * this controller to send, ping or look it up by key.
 */
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationGate.ServerAccess.ModuleRemoteData;
using RALROVO.NotificationGate.Shared.RemoteData;
using RALROVO.NotificationLibrary.Base.Action.Data;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Store;
using Result = RALROVO.NotificationLibrary.Shared.Data.Result;
using PingRequest = RALROVO.NotificationGate.Shared.RemoteData.PingRequest;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Base.Action.Service
{
    public class ActionPushController : IActionController<ActionPushData>
    {
        public const string Key = "push";

        ILogger m_Logger;
        IAudit m_Audit;

        NotificationGateClient m_NotificationGateClient;
        /// <summary>
        /// Receives this controller's key, the operation name SendPush and the send duration in
        /// milliseconds after every call to SendMessage.
        /// </summary>
        Action<string, string, double> m_RrequestToActiveRateControllerData;

        public string GetKey()
        {
            return Key;
        }
        public void Initialize(ILoggerFactory loggerFactory, IAudit audit, double readMessageInterval, double storeSynchroInterval, NotificationGateClient notificationGateClient, Domain2Client domain2Client, AuthRequest domain2Credentials, Func<IEnumerable<IConditionEvalCtxDataItem>, string, Task<bool>> requestToChangeCtxDataStateCallback, IEnumerable<IStore_ActionController> store, Action<string, string, double> requestToActiveRateControllerData, IAckCodeManager ackCodeManager, ActionControllerInitializer actionControllerInitializer)
        {
            m_Logger = loggerFactory.CreateLogger<ActionPushController>();

            m_Audit = audit;

            m_NotificationGateClient = notificationGateClient;

            m_RrequestToActiveRateControllerData = requestToActiveRateControllerData;
        }
        /// <summary>
        /// The gate is contacted only when the flag is true; otherwise the result is true. A reply
        /// counts as healthy only with a non-null Result of code 0 and Data reporting IsOk;
        /// anything else is logged with whatever code and description it carried.
        /// </summary>
        public async Task<bool> Ping(bool pingToClientsInstantitedOutside)
        {
            bool result = true;
            if (pingToClientsInstantitedOutside)
            {
                var resultNotificationGatePing = await m_NotificationGateClient.Ping(new GlobalRequest<PingRequest>((CommonRequest)null, new PingRequest { }));
                bool a = resultNotificationGatePing != null && resultNotificationGatePing.Result != null && resultNotificationGatePing.Result.Code == 0 && resultNotificationGatePing.Data != null && resultNotificationGatePing.Data.IsOk;
                result &= a;
                if (!a)
                {
                    m_Logger.LogError(string.Format("m_NotificationGateClient.Ping ERROR: {0} ({1})", resultNotificationGatePing?.Result?.Code, resultNotificationGatePing?.Result?.Desc));
                }
            }
            return await Task.FromResult(result);
        }

        public void Start()
        {
        }
        public void Stop()
        {
        }

        public void GroupCleared(ConditionEvalCtx conditionEvalContext)
        {
        }

        /// <summary>
        /// A null list makes the manager's collection loop skip this controller.
        /// </summary>
        public List<Tuple<string, double>> GetPassiveRateControllerData()
        {
            return null;
        }

        public async Task<Result> SendMessage(ActionPushData messageData, Guid graphId, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx)
        {
            var startTime = DateTime.Now;

            // Target entries are split on semicolons, and empty ones are skipped, so "t1;;t2;"
            // yields two requests. When nothing is left, an empty batch is still sent to the gate.
            string[] toTemplates = messageData.ToTemplate.Split(';');
            List<SendPushRequest> reqs = new List<SendPushRequest>();
            foreach (var toTemplate in toTemplates)
            {
                if (string.IsNullOrEmpty(toTemplate))
                {
                    continue;
                }
                // Only To differs between requests. Title comes from TitleTemplate, Body from
                // MessageTemplate, and every other field is copied unchanged from the action data.
                // Validity is the current UTC time plus the message's Validity span.
                reqs.Add(
                    new SendPushRequest
                    {
                        Badge = messageData.Badge,
                        Body = messageData.MessageTemplate,
                        ClickAction = messageData.ClickAction,
                        CollapseKey = messageData.CollapseKey,
                        Color = messageData.Color,
                        Condition = messageData.Condition,
                        ContentAvailable = messageData.ContentAvailable,
                        Data = messageData.Data,
                        Icon = messageData.Icon,
                        Metadata = messageData.Metadata,
                        Priority = messageData.Priority,
                        RestrictedPackageName = messageData.RestrictedPackageName,
                        Sound = messageData.Sound,
                        Subtitle = messageData.Subtitle,
                        Tag = messageData.Tag,
                        TimeToLive = messageData.TimeToLive,
                        Title = messageData.TitleTemplate,
                        To = toTemplate,
                        Validity = DateTime.UtcNow.Add(messageData.Validity)
                    }
                );
            }

            m_Logger.LogTrace(string.Format("PushActionController START: SendPush:{0}", messageData.ToTemplate));
            var sre = await m_NotificationGateClient.SendPushBatch
                (
                    new GlobalRequest<SendPushBatchRequest>
                    (
                        new CommonRequest { },
                        new SendPushBatchRequest
                        {
                            Pushs = reqs.ToArray()
                        }
                    )
                );

            Result result;
            // No response, or a response without a Result, becomes an error. A Result with code 0
            // becomes Ok, any other code becomes an error, and the gate's result text is kept as
            // the description.
            if (sre == null || sre.Result == null)
            {
                result = new Result(ResultCodeType.Error, "Send push response return Result=null");
            }
            else
            {
                result = new Result(sre.Result.Code == 0 ? ResultCodeType.Ok : ResultCodeType.Error, sre.Result.ToString());
            }

            // Failures are logged as errors and successes only at trace level, using the same
            // message text.
            string s = string.Format("PushActionController END: SendPush:{0}: {1}", messageData.ToTemplate, result.ToString());
            if (result.ResultCodeType == ResultCodeType.Error)
            {
                m_Logger.LogError(s);
            }
            else
            {
                m_Logger.LogTrace(s);    //  RC-172
            }

            // The audit entry and the timing report follow every send, whether it succeeded or
            // failed. The timing starts before the requests are built and ends after the audit
            // write.
            await graphStateCtx.ActionMessageResolver.WriteAuditWhenMessageSent(GetType(), Key, result, messageData.ToTemplate, messageData.MessageTemplate, conditionEvalContext, graphStateCtx, m_Audit, LibraryCoreAuditCategory.CoreRuntime_Push);
            m_RrequestToActiveRateControllerData.Invoke(GetKey(), "SendPush", (DateTime.Now - startTime).TotalMilliseconds);
            return result;
        }
    }
}
