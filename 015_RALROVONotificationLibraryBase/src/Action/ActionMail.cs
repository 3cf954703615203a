/*
 * Defines the mail action, which turns mail templates into a concrete message and hands it to the
 * controller registered under "mail". ResolveTemplates validates MailData and works on a copy held
 * in m_MailDataResolved. On that copy it fills in a referenced template, resolves subject and body
 * placeholders, and turns the recipient template into mail addresses. Execute sends that copy, so
 * it relies on ResolveTemplates having succeeded on the same instance first.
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
    public class ActionMail : ActionBase
    {
        public ActionMail() : this(Guid.Empty, null) {}

        public ActionMail(Guid id, ActionMailData mailData) : base(id)
        {
            MailData = mailData;
        }
        public override string GetActionType()
        {
            return "mail";
        }

        public override async Task<Result> ResolveTemplates(Domain2Client domain2Client, AuthRequest domain2Credentials, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager)
        {
            m_Logger.LogTrace($"ActionMail START: ResolveTemplates:{MailData.AddrToTemplate}");
            var result = Check(graphStateCtx.ActionMessageResolver);
            if (result.ResultCodeType == ResultCodeType.Ok)
            {
                // Each successful run overwrites m_MailDataResolved, so Execute sends the result
                // of the most recent resolution.
                m_MailDataResolved = MailData.Copy();

                CheckAndResolveMessageTemplateReference(m_MailDataResolved);

                // The boolean flag is passed as true for the subject and false for the body; the
                // push action uses the same split for title and body.
                m_MailDataResolved.SubjectTemplate = await ActionMessageResolverBase.ResolveBaseString(m_MailDataResolved.SubjectTemplate, conditionEvalContext, graphStateCtx, ackCodeManager, true);
                
                m_MailDataResolved.MessageTemplate = await ActionMessageResolverBase.ResolveBaseString(m_MailDataResolved.MessageTemplate, conditionEvalContext, graphStateCtx, ackCodeManager, false);

                // Recipients are resolved through ResolveDs2String with ';' as separator. Each
                // resolved user contributes UserInfoDetail.Mail, and a missing user or detail
                // yields null through the null-conditional chain.
                m_MailDataResolved.AddrToTemplate = await ActionMessageResolverBase.ResolveDs2String(domain2Client, domain2Credentials, m_MailDataResolved.AddrToTemplate, ';'.ToString(), (UserInfoBase user) => { return user?.UserInfoDetail?.Mail; } );

                // An empty recipient result is a hard failure: it throws instead of returning a
                // non-Ok Result, so callers must expect an exception here.
                if (string.IsNullOrEmpty(m_MailDataResolved.AddrToTemplate))
                {
                    throw new Exception($"Recipient's mail was not resolved");
                }
            }
            // A failed Check skips the whole block and its Result is returned unchanged, for
            // example NotInit before Init, or IncorrectContent with the Validate text.
            m_Logger.LogTrace($"ActionMail END: ResolveTemplates:{m_MailDataResolved?.AddrToTemplate}: {result.ToString()}");
            return result;
        }

        public override async Task<Result> Execute(IActionControllerManager actionControllerManager, ConditionEvalCtx conditionEvalContext, Guid graphId, GraphStateCtx graphStateCtx)
        {
            // Sends m_MailDataResolved from the last ResolveTemplates call; before any successful
            // call that field is still unset.
            return await actionControllerManager.GetController<ActionMailData>("mail").SendMessage(m_MailDataResolved, graphId, conditionEvalContext, graphStateCtx);
        }
        /// <summary>
        /// Reports every problem found, not just the first. errorMessage is the out target of each
        /// resolver check and only gets its final joined value at the end. A null MailData reaches
        /// the resolver as null template strings.
        /// </summary>
        public override bool Validate(IActionMessageResolver actionMessageResolver, out string errorMessage)
        {
            List<string> errMsgs = new List<string>();

            string validateBaseErrorMessage = null;
            bool result = true;

            if (!ValidateBase(MailData, out validateBaseErrorMessage))
            {
                errMsgs.Add(validateBaseErrorMessage);
                result = false;
            }

            // The address and the subject are mandatory. An empty body is caught by ValidateBase
            // unless a template reference is used.
            if (MailData == null || string.IsNullOrEmpty(MailData.AddrToTemplate) || string.IsNullOrEmpty(MailData.SubjectTemplate))
            {
                errMsgs.Add($"ActionMail: MailData is not in correct format. These properties have not to be empty: {nameof(MailData.AddrToTemplate)}, {nameof(MailData.SubjectTemplate)}.");
                result = false;
            }

            if (!actionMessageResolver.ValidateMessageToResolve(MailData?.AddrToTemplate, out errorMessage))
            {
                errMsgs.Add($"ActionMail: {nameof(MailData.AddrToTemplate)} error: " + errorMessage);
                result = false;
            }

            if (!actionMessageResolver.ValidateMessageToResolve(MailData?.MessageTemplate, out errorMessage))
            {
                errMsgs.Add($"ActionMail: {nameof(MailData.MessageTemplate)} error: " + errorMessage);
                result = false;
            }

            if (!actionMessageResolver.ValidateMessageToResolve(MailData?.SubjectTemplate, out errorMessage))
            {
                errMsgs.Add($"ActionMail: {nameof(MailData.SubjectTemplate)} error: " + errorMessage);
                result = false;
            }

            errorMessage = string.Join("; ", errMsgs);

            return result;
        }
        public ActionMailData MailData { get; set; }

        private ActionMailData m_MailDataResolved; 
    }
}
