/*
 * Mail action controller, registered under "mail". Initialize keeps the logger, the audit sink and
 * category, the notification-gate client and the rate-report callback. Start, Stop and
 * GroupCleared do nothing, and it reports no passive rate data. SendMessage turns one
 * ActionMailData into a batch of per-recipient requests, sends them in a single gate call, and
 * converts the response into a Result. It then writes a log entry, an audit record and an
 * elapsed-time report, in that order.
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
    public class ActionMailController : IActionController<ActionMailData>
    {
        #region [Nope]
        /// <summary>
        /// Key under which ActionControllerManager registers this controller.
        /// </summary>
        public const string Key = "mail";
        #endregion

        #region [Fileds]
        private ILogger m_Logger;
        private IAudit m_Audit;
        private string m_AuditCategory;
        private NotificationGateClient m_NotificationGateClient;
        /// <summary>
        /// Callback invoked with (controller key, operation name, elapsed milliseconds) after each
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
            m_Logger = loggerFactory.CreateLogger<ActionMailController>();
            m_Audit = auditWithCategory.Item1;
            m_AuditCategory = auditWithCategory.Item2;
            m_NotificationGateClient = notificationGateClient;
            m_RrequestToActiveRateControllerData = requestToActiveRateControllerData;
        }

        /// <summary>
        /// Passing false returns true without any network call. Passing true is healthy only when
        /// the response, its Result and its Data are all present, the code is 0 and IsOk is set.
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
        /// Null tells the manager to add no entries for this controller.
        /// </summary>
        public List<Tuple<string, double>> GetPassiveRateControllerData ()
        {
            return null;
        }
        #endregion

        #region [Methods]
        public async Task<Result> SendMessage (ActionMailData messageData, Guid graphId, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx)
        {
            // Start time for the elapsed-milliseconds value reported at the end, which covers
            // building the requests and the gate round trip.
            DateTime startTime = DateTime.Now;

            MailContentType contentType;
            // Converts MessageType to MailContentType by member name. A name that MailContentType
            // does not define falls back to Text.
            if(!Enum.TryParse(messageData.MessageType.ToString(), out contentType))
                contentType = MailContentType.Text;

            // Recipients are separated by semicolons, and empty entries are skipped. For example,
            // "a@x;;b@x;" splits into four entries and produces two requests. Whitespace-only
            // entries are not empty, so each of them still becomes a request.
            string[] addrTo = messageData.AddrToTemplate.Split(';');
            List<SendMailRequest> reqs = new List<SendMailRequest>();
            foreach (var item in addrTo)
            {
                if(string.IsNullOrEmpty(item))
                    continue;
                // Template strings are copied as they are. A missing SmtpConfigId defaults to
                // "smtp1". Validity is the current UTC time plus the data's TimeSpan, computed
                // separately for each request.
                reqs.Add(new SendMailRequest()
                {
                    AddrTo = item,
                    Message = messageData.MessageTemplate,
                    MessageType = contentType,
                    Metadata = messageData.Metadata,
                    SmtpConfigId = string.IsNullOrEmpty(messageData.SmtpConfigId) ? "smtp1" : messageData.SmtpConfigId,
                    Subject = messageData.SubjectTemplate,
                    Validity = DateTime.UtcNow.Add(messageData.Validity)
                });
            }

            m_Logger.LogTrace(string.Format("MailActionController START: SendMail:{0}", messageData.AddrToTemplate));
            // All recipients go in one batch call, which is still made with an empty array when no
            // address survives the split. If this call throws, the exception propagates, and no
            // audit record or rate report is written.
            var response = await m_NotificationGateClient.SendMailBatch(new Core.Rest.RemoteData.GlobalRequest<SendMailBatchRequest>(new Core.Rest.RemoteData.CommonRequest(), new SendMailBatchRequest() { Mails = reqs.ToArray() }));
            
            #region [Check]
            Result result = null;
            // A missing response or Result maps to Unknown. A non-zero code also maps to Unknown
            // and can be told apart only by the message text.
            if (response == null || response.Result == null)
                result = new Result(ResultCodeType.Unknown, "Send mail response return Result=null");
            else
                result = new Result(response.Result.Code == 0 ? ResultCodeType.Ok : ResultCodeType.Unknown, response.Result.ToString());
            #endregion

            m_Logger.LogTrace(string.Format("MailActionController END: SendMail:{0}: {1}", messageData.AddrToTemplate, result.ToString()));
            // Dereferences conditionEvalContext, so that argument must not be null.
            m_Audit.WriteAudit(new AuditRecord(m_AuditCategory, string.Format("MailActionController SendMAIL done: Result={0}, AddrTo={1}, GroupId={2}, GraphId={3}", result, messageData.AddrToTemplate, conditionEvalContext.GroupId, graphId)));
            // A send that took 250 ms reports ("mail", "SendMail", 250).
            m_RrequestToActiveRateControllerData(GetKey(), "SendMail", (DateTime.Now - startTime).TotalMilliseconds);
            return result;
        }
        #endregion

    }
}
