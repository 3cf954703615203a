/*
 * Defines the sms action, which resolves a message body and recipient phone numbers and hands the
 * result to the controller registered under "sms". ResolveTemplates runs Check and copies SmsData
 * into m_SmsDataResolved. It substitutes a referenced template, resolves body placeholders, and
 * maps recipients to phone numbers. There is no subject or title. Execute sends the resolved copy,
 * so ResolveTemplates must have succeeded on the same instance first.
 */
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationLibrary.Base.Action.Data;
using RALROVO.NotificationLibrary.Base.Action.Service;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Action
{
    public class ActionSms : ActionBase
    {
        public ActionSms() : this(Guid.Empty, null) {}

        public ActionSms(Guid id, ActionSmsData smsData) : base(id)
        {
            SmsData = smsData;
        }
        public override string GetActionType()
        {
            return "sms";
        }

        public override async Task<Result> ResolveTemplates(Domain2Client domain2Client, AuthRequest domain2Credentials, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager)
        {
            m_Logger.LogTrace($"ActionSms START: ResolveTemplates:{SmsData.PhoneNumberTemplate}");
            var result = Check(graphStateCtx.ActionMessageResolver);
            if (result.ResultCodeType == ResultCodeType.Ok)
            {
                // Each successful run replaces m_SmsDataResolved, which is the only data Execute
                // sends.
                m_SmsDataResolved = SmsData.Copy();

                CheckAndResolveMessageTemplateReference(m_SmsDataResolved);

                // Runs after the reference substitution above, so a referenced template's
                // placeholders are filled as well.
                m_SmsDataResolved.MessageTemplate = await ActionMessageResolverBase.ResolveBaseString(m_SmsDataResolved.MessageTemplate, conditionEvalContext, graphStateCtx, ackCodeManager, false);

                // Each resolved user contributes UserInfoDetail.Phone, joined with ';'. A missing
                // user or detail gives null.
                m_SmsDataResolved.PhoneNumberTemplate = await ActionMessageResolverBase.ResolveDs2String(domain2Client, domain2Credentials, m_SmsDataResolved.PhoneNumberTemplate, ';'.ToString(), (UserInfoBase user) => { return user?.UserInfoDetail?.Phone; } );

                // An empty phone result throws instead of returning a non-Ok Result.
                if (string.IsNullOrEmpty(m_SmsDataResolved.PhoneNumberTemplate))
                {
                    throw new Exception($"Recipient's phone number was not resolved");
                }
            }
            m_Logger.LogTrace($"ActionSms END: ResolveTemplates:{m_SmsDataResolved?.PhoneNumberTemplate}: {result.ToString()}");
            return result;
        }

        public override async Task<Result> Execute(IActionControllerManager actionControllerManager, ConditionEvalCtx conditionEvalContext, Guid graphId, GraphStateCtx graphStateCtx)
        {
            // Sends the copy prepared by the last ResolveTemplates call to the controller
            // registered as "sms".
            return await actionControllerManager.GetController<ActionSmsData>("sms").SendMessage(m_SmsDataResolved, graphId, conditionEvalContext, graphStateCtx);
        }
        /// <summary>
        /// Unlike push, a null SmsData does not stop validation; the resolver receives null
        /// templates through the null-conditional reads.
        /// </summary>
        public override bool Validate(IActionMessageResolver actionMessageResolver, out string errorMessage)
        {
            List<string> errMsgs = new List<string>();

            string validateBaseErrorMessage = null;
            bool result = true;

            if (!ValidateBase(SmsData, out validateBaseErrorMessage))
            {
                errMsgs.Add(validateBaseErrorMessage);
                result = false;
            }

            // Only the phone number template is required here. An empty message text is caught by
            // ValidateBase unless a template reference is used.
            if (SmsData == null || string.IsNullOrEmpty(SmsData.PhoneNumberTemplate))
            {
                errMsgs.Add($"ActionSms: SmsData is not in correct format. These properties have not to be empty: {nameof(SmsData.PhoneNumberTemplate)}.");
                result = false;
            }

            if (!actionMessageResolver.ValidateMessageToResolve(SmsData?.PhoneNumberTemplate, out errorMessage))
            {
                errMsgs.Add($"ActionSms: {nameof(SmsData.PhoneNumberTemplate)} error: " + errorMessage);
                result = false;
            }

            if (!actionMessageResolver.ValidateMessageToResolve(SmsData?.MessageTemplate, out errorMessage))
            {
                // The message template error is reported under the label TextTemplate.
                errMsgs.Add($"ActionSms: TextTemplate error: " + errorMessage);
                result = false;
            }

            errorMessage = string.Join("; ", errMsgs);

            return result;
        }
        public ActionSmsData SmsData { get; set; }

        private ActionSmsData m_SmsDataResolved; 
    }
}
