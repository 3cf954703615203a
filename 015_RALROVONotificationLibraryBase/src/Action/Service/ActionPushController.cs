/*
 * Push-notification action controller, registered under "push". Initialize stores the logger, the
 * audit sink and category, the notification-gate client and the rate-report callback. The
 * lifecycle hooks are empty, and GetPassiveRateControllerData returns null. SendMessage expands
 * the semicolon-separated device list in ActionPushData into one SendPushRequest per target and
 * sends them all in a single SendPushBatch call. It then maps the gate response to a Result, logs
 * and audits it, and reports the elapsed milliseconds under ("push", "SendPush").
 */
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationGate.ServerAccess.ModuleRemoteData;
using RALROVO.NotificationLibrary.Base.Action.Data;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Store;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Base.Action.Service
{
    public class ActionPushController : IActionController<ActionPushData>
    {
        #region [Nope]
        /// <summary>
        /// Registry key that the manager uses to find this controller.
        /// </summary>
        public const string Key = "push";
        #endregion

        #region [Fileds]
        private ILogger m_Logger;
        private IAudit m_Audit;
        private string m_AuditCategory;
        private NotificationGateClient m_NotificationGateClient;
        /// <summary>
        /// Receives (controller key, operation name, elapsed milliseconds) once for each completed
        /// send.
        /// </summary>
        private Action<string, string, double> m_RrequestToActiveRateControllerData;
        #endregion

        public string GetKey () { return Key; }

        #region [IActionController methods]
        public void Initialize (ILoggerFactory loggerFactory, Tuple<IAudit, string> auditWithCategory, double readMessageInterval, double storeSynchroInterval,
            NotificationGateClient notificationGateClient, Domain2.ServerAccess.Domain2Client domain2Client, Domain2.Shared.RemoteData.AuthRequest domain2Credentials,
            Func<IEnumerable<IConditionEvalCtxDataItem>, string, Task<bool>> requestToChangeCtxDataStateCallback,
            IEnumerable<IStore_ActionController> store, Action<string, string, double> requestToActiveRateControllerData, IAckCodeManager ackCodeManager)
        {
            m_Logger = loggerFactory.CreateLogger<ActionPushController>();
            m_Audit = auditWithCategory.Item1;
            m_AuditCategory = auditWithCategory.Item2;
            m_NotificationGateClient = notificationGateClient;
            m_RrequestToActiveRateControllerData = requestToActiveRateControllerData;
        }

        /// <summary>
        /// With false, the result is true and the gate is not contacted. With true, the result
        /// requires a non-null response, Result and Data, code 0 and IsOk.
        /// </summary>
        public async Task<bool> Ping(bool pingToClientsInstantitedOutside)
        {
            bool result = true;

            if (pingToClientsInstantitedOutside)
            {
                var response = await m_NotificationGateClient.Ping(new Core.Rest.RemoteData.GlobalRequest<NotificationGate.Shared.RemoteData.PingRequest>(null, new NotificationGate.Shared.RemoteData.PingRequest()));
                result &= response != null && response.Result != null && response.Result.Code == 0 && response.Data != null && response.Data.IsOk;
            }

            return await Task.FromResult(result);
        }

        public void Start ()
        {
            //nothing
        }
        public void Stop ()
        {
            //nothing
        }
        public void GroupCleared (ConditionEvalCtx conditionEvalContext)
        {
            //nothing
        }
        /// <summary>
        /// Returning null means the manager's passive-rate aggregation adds nothing for "push".
        /// </summary>
        public List<Tuple<string, double>> GetPassiveRateControllerData ()
        {
            return null;
        }
        #endregion

        #region [Methods]
        /// <summary>
        /// graphStateCtx is accepted but not read. The returned Result is Ok only when the gate
        /// answers with code 0.
        /// </summary>
        public async Task<Result> SendMessage (ActionPushData messageData, Guid graphId, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx)
        {
            // Local start time for the duration passed to the rate callback on the last line.
            DateTime startTime = DateTime.Now;

            // Targets are split on ';' and empty pieces are dropped. For example, "d1;d2;" gives
            // the requests d1 and d2, while " " is kept as a target.
            string[] toDevices = messageData.ToTemplate.Split(';');
            List<SendPushRequest> reqs = new List<SendPushRequest>();
            foreach (var item in toDevices)
            {
                if (string.IsNullOrEmpty(item))
                    continue;
                // Every push field is copied from messageData unchanged apart from two renames,
                // TitleTemplate to Title and MessageTemplate to Body. Unlike the mail controller,
                // no field receives a default. Validity is UTC now plus messageData.Validity.
                reqs.Add(new SendPushRequest()
                {
                    To = item,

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
                    Validity = DateTime.UtcNow.Add(messageData.Validity)
                });
            }

            m_Logger.LogTrace(string.Format("PushActionController START: SendPush:{0}", messageData.ToTemplate));
            // One gate call carries every request, even an empty array. An exception here skips
            // the audit record and the rate report.
            var response = await m_NotificationGateClient.SendPushBatch(new Core.Rest.RemoteData.GlobalRequest<NotificationGate.ServerAccess.ModuleRemoteData.SendPushBatchRequest>(new Core.Rest.RemoteData.CommonRequest(), new NotificationGate.ServerAccess.ModuleRemoteData.SendPushBatchRequest() { Pushs = reqs.ToArray() }));
            
            #region [Check]
            Result result = null;
            // Without a Result there is no code to inspect, so the outcome is Unknown. The same
            // applies to any non-zero code.
            if (response == null || response.Result == null)
                result = new Result(ResultCodeType.Unknown, "Send push response return Result=null");
            else
                result = new Result(response.Result.Code == 0 ? ResultCodeType.Ok : ResultCodeType.Unknown, response.Result.ToString());
            #endregion

            m_Logger.LogTrace(string.Format("PushActionController END: SendPush:{0}: {1}", messageData.ToTemplate, result.ToString()));
            // The device list is written under the label AddrTo. conditionEvalContext is
            // dereferenced here, so it must not be null.
            m_Audit.WriteAudit(new AuditRecord(m_AuditCategory, string.Format("PushActionController SendPUSH done: Result={0}, AddrTo={1}, GroupId={2}, GraphId={3}", result, messageData.ToTemplate, conditionEvalContext.GroupId, graphId)));
            // Example: a send that took 80 ms calls the callback with ("push", "SendPush", 80).
            m_RrequestToActiveRateControllerData(GetKey(), "SendPush", (DateTime.Now - startTime).TotalMilliseconds);
            return result;
        }
        #endregion

    }
}
