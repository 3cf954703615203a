/*
 * Sends mail actions through the notification gate. Initialize stores the gate client, the audit
 * sink and the rate callback, and picks a default SMTP channel. SendMessage turns one mail action
 * into a single batch with one request per recipient, then writes an audit entry and reports the
 * elapsed time to the rate callback, whether the gate accepted the batch or not. Start, Stop and
 * GroupCleared do nothing, and no passive rate data is reported.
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
using MailContentType = RALROVO.NotificationGate.ServerAccess.ModuleRemoteData.MailContentType;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Base.Action.Service
{
    public class ActionMailController : IActionController<ActionMailData>
    {
        public const string Key = "mail";

        private ILogger m_Logger;
        private IAudit m_Audit;

        private NotificationGateClient m_NotificationGateClient;
        /// <summary>
        /// Called after each send with this controller's key, the operation name SendMail and the
        /// elapsed milliseconds.
        /// </summary>
        private Action<string, string, double> m_RrequestToActiveRateControllerData;


        /// <summary>
        /// Used for every request whose message has a null or empty SmtpConfigId.
        /// </summary>
        private string m_DefaultChannel;
        public string GetKey()
        {
            return Key;
        }
        public void Initialize(ILoggerFactory loggerFactory, IAudit audit, double readMessageInterval, double storeSynchroInterval, NotificationGateClient notificationGateClient, Domain2Client domain2Client, AuthRequest domain2Credentials, Func<IEnumerable<IConditionEvalCtxDataItem>, string, Task<bool>> requestToChangeCtxDataStateCallback, IEnumerable<IStore_ActionController> store, Action<string, string, double> requestToActiveRateControllerData, IAckCodeManager ackCodeManager, ActionControllerInitializer actionControllerInitializer)
        {
            m_Logger = loggerFactory.CreateLogger<ActionMailController>();

            m_Audit = audit;
            m_NotificationGateClient = notificationGateClient;
            m_RrequestToActiveRateControllerData = requestToActiveRateControllerData;

            // The initializer is null when the manager found no entry for this type. In that case,
            // or when its DefaultChannel is empty, the built-in channel name is used.
            if (string.IsNullOrEmpty(actionControllerInitializer?.DefaultChannel))
            {
                m_DefaultChannel = "smtp1"; // Aktuální domovský kanál
            }
            else
            {
                m_DefaultChannel = actionControllerInitializer.DefaultChannel;
            }
        }
        /// <summary>
        /// With the flag false, nothing is contacted and the result is true. With it true, success
        /// needs a response whose Result has code 0 and whose Data reports IsOk; any other outcome
        /// logs the code and description, which may be empty.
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
        /// Returning null tells the manager to skip this controller when it collects passive rate
        /// data.
        /// </summary>
        public List<Tuple<string, double>> GetPassiveRateControllerData()
        {
            return null;
        }

        public async Task<Result> SendMessage(ActionMailData messageData, Guid graphId, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx)
        {
            var startTime = DateTime.Now;

            // The message type is matched to MailContentType by its name. A name with no matching
            // member falls back to plain text.
            if (!Enum.TryParse(messageData.MessageType.ToString(), out MailContentType mct))
            {
                mct = MailContentType.PlainText;
            }

            // Recipients are separated by semicolons and empty entries are dropped, so "a@x;;b@x;"
            // gives two requests. If no entries are left, the batch is still sent with an empty
            // array.
            string[] addrTos = messageData.AddrToTemplate.Split(';');
            List<SendMailRequest> reqs = new List<SendMailRequest>();
            foreach (var addrTo in addrTos)
            {
                if (string.IsNullOrEmpty(addrTo))
                {
                    continue;
                }
                // Each recipient gets the same subject, body, metadata and channel. Validity is
                // the current UTC time plus the message's Validity span, so a one-hour span
                // expires an hour after the request is built.
                reqs.Add(
                    new SendMailRequest
                    {
                        AddrTo = addrTo,
                        Message = messageData.MessageTemplate,
                        MessageType = mct,
                        Metadata = messageData.Metadata,
                        SmtpConfigId = string.IsNullOrEmpty(messageData.SmtpConfigId) ? m_DefaultChannel : messageData.SmtpConfigId,
                        Subject = messageData.SubjectTemplate,
                        Validity = DateTime.UtcNow.Add(messageData.Validity)
                    }
                );
            }

            m_Logger.LogTrace(string.Format("MailActionController START: SendMail:{0}", messageData.AddrToTemplate));
            var sre = await m_NotificationGateClient.SendMailBatch
                (
                    new GlobalRequest<SendMailBatchRequest>
                    (
                        new CommonRequest { },
                        new SendMailBatchRequest
                        {
                            Mails = reqs.ToArray()
                        }
                    )
                );

            Result result;
            // A missing response or Result counts as an error. Otherwise only code 0 counts as Ok,
            // and the gate's result text becomes the description.
            if (sre == null || sre.Result == null)    
            {
                result = new Result(ResultCodeType.Error, "Send mail response return Result=null");
            }
            else
            {
                result = new Result(sre.Result.Code == 0 ? ResultCodeType.Ok : ResultCodeType.Error, sre.Result.ToString());
            }

            string s = string.Format("MailActionController END: SendMail:{0}: {1}", messageData.AddrToTemplate, result.ToString());
            if (result.ResultCodeType == ResultCodeType.Error)
            {
                m_Logger.LogError(s);
            }
            else
            {
                m_Logger.LogTrace(s);    //  RC-172
            }

            // Audit and rate reporting run for both outcomes. The reported duration covers
            // building the requests, the gate call and the audit write, and is measured with local
            // time.
            await graphStateCtx.ActionMessageResolver.WriteAuditWhenMessageSent(GetType(), Key, result, messageData.AddrToTemplate, messageData.MessageTemplate, conditionEvalContext, graphStateCtx, m_Audit, LibraryCoreAuditCategory.CoreRuntime_Mail);
            m_RrequestToActiveRateControllerData.Invoke(GetKey(), "SendMail", (DateTime.Now - startTime).TotalMilliseconds);
            return result;
        }
    }
}
