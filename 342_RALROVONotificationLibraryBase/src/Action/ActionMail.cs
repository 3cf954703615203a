/*
 * Implements the mail action: it validates the configured mail data, resolves its templates into a
 * private resolved copy, and hands that copy to the controller registered under "mail" for
 * sending. ResolveTemplates has to run before Execute, because Execute sends m_MailDataResolved,
 * which stays null until a resolve passes Check. Resolved subject, body and recipient values are
 * assigned to the copy, not to MailData.
 */
namespace RALROVO.NotificationLibrary.Base.Action
{
    using RALROVO.Domain2.Shared.DataModel;
    using RALROVO.Domain2.ServerAccess;
    using RALROVO.Domain2.Shared.RemoteData;
    using RALROVO.NotificationLibrary.Base.Action.Data;
    using RALROVO.NotificationLibrary.Shared.Action;
    using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
    using RALROVO.NotificationLibrary.Shared.Condition;
    using RALROVO.NotificationLibrary.Shared.Data;
    using RALROVO.NotificationLibrary.Shared.Data.Persistence;
    using RALROVO.NotificationLibrary.Shared.CustomValue;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class ActionMail : ActionBase
    {
        /// <summary>
        /// The mail data.
        /// </summary>
        public ActionMailData MailData { get; set; }

        /// <summary>
        /// Resolved mail data.
        /// </summary>
        private ActionMailData m_MailDataResolved;

        public ActionMail() : this(Guid.Empty, null)
        {
        }

        public ActionMail(Guid id, ActionMailData mailData) : base(id)
        {
            this.MailData = mailData;
        }

        public override string GetActionType()
        {
            return "mail";
        }

        public override async Task<Result> ResolveTemplates(Domain2Client domain2Client, AuthRequest domain2Credentials , ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager)
        {
            m_Logger.LogTrace($"ActionMail START: ResolveTemplates:{MailData.AddrToTemplate}");

            // Check needs Init to have run and then runs Validate against the graph's base custom
            // values. A non-Ok result skips resolution and is returned unchanged, leaving
            // m_MailDataResolved at its previous value.
            Result res = Check(graphStateCtx.ActionMessageResolver, graphStateCtx.GraphStateCtxCustomValues.GetCustomValuesBaseSet());

            if (ResultCodeType.Ok == res.ResultCodeType)
            {
                // Resolution writes into the object returned by MailData.Copy; the resolved values
                // below are assigned to that copy rather than to MailData.
                m_MailDataResolved = MailData.Copy();
                // Swaps a template reference for its text before the body is resolved below, so
                // the looked-up template is what gets resolved.
                CheckAndResolveMessageTemplateReference(m_MailDataResolved);

                m_MailDataResolved.SubjectTemplate = await ActionMessageResolverBase.ResolveBaseString(m_MailDataResolved.SubjectTemplate, conditionEvalContext, graphStateCtx, ackCodeManager, true, false);
                m_MailDataResolved.MessageTemplate = await ActionMessageResolverBase.ResolveBaseString(m_MailDataResolved.MessageTemplate, conditionEvalContext, graphStateCtx, ackCodeManager, false, false);
                // Recipients are resolved through the directory client with ";" passed as the
                // separator. Each user found contributes its mail address, and the selector
                // returns null for a user lacking user info or mail.
                m_MailDataResolved.AddrToTemplate = await ActionMessageResolverBase.ResolveDs2String(domain2Client, domain2Credentials, m_MailDataResolved.AddrToTemplate, ';'.ToString(), (user)=>{
                    return user?.UserInfoDetail?.Mail;
                });

                if (string.IsNullOrEmpty(m_MailDataResolved.AddrToTemplate))
                {// nothing to send throw
                    // An unresolved recipient list is raised as an exception rather than returned
                    // as a Result, so callers see a throw in this case.
                    throw new Exception("Recipient's mail was not resolved");
                }
            }

            m_Logger.LogTrace($"ActionMail END: ResolveTemplates:{m_MailDataResolved?.AddrToTemplate}: {res.ToString()}");

            return res;
        }

        public override async Task<Result> Execute(IActionControllerManager actionControllerManager, ConditionEvalCtx conditionEvalContext, Guid graphId, GraphStateCtx graphStateCtx)
        {
            // Sends the resolved copy, not MailData; before a successful ResolveTemplates that
            // copy is null.
            Result res = await actionControllerManager.GetController<ActionMailData>("mail").SendMessage(m_MailDataResolved, graphId, conditionEvalContext, graphStateCtx);
            return res;
        }

        public override bool Validate(IActionMessageResolver actionMessageResolver, IEnumerable<ICustomValue> customValues , out string errorMessage)
        {
            string baseParamValidRes = null;
            List<string> errorMessages = new List<string>();

            bool isValid = true;

            // Base rules, the required recipient and subject, and resolver checks on each of the
            // three templates are all evaluated, so every failure ends up in the joined message.
            if (!ValidateBase(this.MailData, out baseParamValidRes))
            {
                errorMessages.Add(baseParamValidRes);
                isValid = false;
            }

            if (null == this.MailData || String.IsNullOrEmpty(this.MailData.AddrToTemplate) || String.IsNullOrEmpty(this.MailData.SubjectTemplate))
            {
                errorMessages.Add("ActionMail: MailData is not in correct format. These properties have not to be empty: AddrToTemplate, SubjectTemplate.");
                isValid = false;
            }

            // The out parameter is reused as scratch space by each resolver check and is finally
            // overwritten by the joined list. With MailData null, null is passed to the resolver.
            if (!actionMessageResolver.ValidateMessageToResolve(this.MailData?.AddrToTemplate, out errorMessage))
            {
                errorMessages.Add("ActionMail: AddrToTemplate error: " + errorMessage);
                isValid = false;
            }

            if (!actionMessageResolver.ValidateMessageToResolve(this.MailData?.MessageTemplate, out errorMessage))
            {
                errorMessages.Add("ActionMail: MessageTemplate error: " + errorMessage);
                isValid = false;
            }

            if (!actionMessageResolver.ValidateMessageToResolve(this.MailData?.SubjectTemplate, out errorMessage))
            {
                errorMessages.Add("ActionMail: SubjectTemplate error: " + errorMessage);
                isValid = false;
            }

            errorMessage = string.Join("; ", errorMessages);

            return isValid;
        }
    }
}
