/*
 * Defines the push action, which resolves title and body templates and sends them through the
 * controller registered under "push". ResolveTemplates follows the same order as the mail action:
 * Check, copy, reference substitution, then placeholder resolution. The recipient template is
 * turned into device identifiers rather than user fields. Execute sends the resolved copy kept in
 * m_PushDataResolved, so ResolveTemplates must succeed first on the same instance.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.ServerAccess;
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
using System.Linq;

namespace RALROVO.NotificationLibrary.Base.Action
{
    public class ActionPush : ActionBase
    {
        public ActionPush() : this(Guid.Empty, null) {}

        public ActionPush(Guid id, ActionPushData pushData) : base(id)
        {
            PushData = pushData;
        }
        public override string GetActionType()
        {
            return "push";
        }

        public override async Task<Result> ResolveTemplates(Domain2Client domain2Client, AuthRequest domain2Credentials, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager)
        {
            m_Logger.LogTrace($"ActionPush START: ResolveTemplates:{PushData.ToTemplate}");
            var result = Check(graphStateCtx.ActionMessageResolver);
            if (result.ResultCodeType == ResultCodeType.Ok)
            {
                // Each successful run overwrites m_PushDataResolved, so Execute always sends the
                // result of the most recent resolution.
                m_PushDataResolved = PushData.Copy();

                CheckAndResolveMessageTemplateReference(m_PushDataResolved);

                m_PushDataResolved.TitleTemplate = await ActionMessageResolverBase.ResolveBaseString(m_PushDataResolved.TitleTemplate, conditionEvalContext, graphStateCtx, ackCodeManager, true);

                m_PushDataResolved.MessageTemplate = await ActionMessageResolverBase.ResolveBaseString(m_PushDataResolved.MessageTemplate, conditionEvalContext, graphStateCtx, ackCodeManager, false);

                // Unlike mail and sms, the request asks for device info, because the selector
                // reads user.DeviceInfo rather than user detail fields.
                m_PushDataResolved.ToTemplate = await ActionMessageResolverBase.ResolveDs2String(domain2Client, domain2Credentials, m_PushDataResolved.ToTemplate, ';'.ToString(), new UserInfoFullForResolvingRequestParams { IncludingDeviceInfo = true }, (user) => 
                {   if (user != null && user.DeviceInfo != null && user.DeviceInfo.Count > 0)
                        {
                            // Only enabled devices with a non-empty identifier and Application
                            // equal to "scada" count, and their identifiers are joined with ';'.
                            // Example: a user with one enabled scada device and one disabled one
                            // contributes only the first identifier.
                            return string.Join(';'.ToString(), user.DeviceInfo
                                .Where((d) => { return d.Enable == true && !String.IsNullOrEmpty(d.DeviceIdentifier) && d.Application == "scada"; })
                                .Select((d) => { return d.DeviceIdentifier; }));
                        }
                        // A user with no device list yields null. A user whose devices are all
                        // filtered out yields an empty string from Join instead.
                        return null;
                } );

                // Throws rather than returning a Result when the resolved recipient text is empty.
                if (string.IsNullOrEmpty(m_PushDataResolved.ToTemplate))
                {
                    throw new Exception($"Recipient's push was not resolved");
                }
            }
            // If Check failed, m_PushDataResolved may still be unset (or from an earlier run), so this
            // log line tolerates a null copy.
            m_Logger.LogTrace($"ActionPUSH END: ResolveTemplates:{m_PushDataResolved?.ToTemplate}: {result.ToString()}");
            return result;
        }

        public override async Task<Result> Execute(IActionControllerManager actionControllerManager, ConditionEvalCtx conditionEvalContext, Guid graphId, GraphStateCtx graphStateCtx)
        {
            // Dispatches the copy prepared by ResolveTemplates to the controller registered as
            // "push".
            return await actionControllerManager.GetController<ActionPushData>("push").SendMessage(m_PushDataResolved, graphId, conditionEvalContext, graphStateCtx);
        }
        /// <summary>
        /// Uses the same aggregation as the mail action, but returns early on a null PushData
        /// instead of passing null templates to the resolver.
        /// </summary>
        public override bool Validate(IActionMessageResolver actionMessageResolver, out string errorMessage)
        {
            List<string> errMsgs = new List<string>();

            string validateBaseErrorMessage = null;
            bool result = true;

            if (!ValidateBase(PushData, out validateBaseErrorMessage))
            {
                errMsgs.Add(validateBaseErrorMessage);
                result = false;
            }

            // A null PushData is reported here, and the following checks, which read
            // PushData.ToTemplate, are then skipped.
            if (PushData == null || string.IsNullOrEmpty(PushData.ToTemplate) || string.IsNullOrEmpty(PushData.TitleTemplate))
            {
                errMsgs.Add($"ActionPush: PushData is not in correct format. These properties have not to be empty: {nameof(PushData.ToTemplate)}, {nameof(PushData.TitleTemplate)}");
                result = false;
            }

            if (PushData == null)
            {
                errorMessage = string.Join("; ", errMsgs);
                return false;
            }

            if (!actionMessageResolver.ValidateMessageToResolve(PushData.ToTemplate, out errorMessage))
            {
                errMsgs.Add($"ActionPush: {nameof(PushData.ToTemplate)} error: " + errorMessage);
                result = false;
            }

            if (!actionMessageResolver.ValidateMessageToResolve(PushData.MessageTemplate, out errorMessage))
            {
                // The body template error is labelled BodyTemplate in the message text, not by its
                // property name MessageTemplate.
                errMsgs.Add($"ActionPush: BodyTemplate error: " + errorMessage);
                result = false;
            }

            if (!actionMessageResolver.ValidateMessageToResolve(PushData.TitleTemplate, out errorMessage))
            {
                errMsgs.Add($"ActionPush: {nameof(PushData.TitleTemplate)} error: " + errorMessage);
                result = false;
            }

            errorMessage = string.Join("; ", errMsgs);

            return result;
        }
        public ActionPushData PushData { get; set; }

        private ActionPushData m_PushDataResolved; 
    }
}
